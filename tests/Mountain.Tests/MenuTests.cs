/*
 * Drives the menu and thoughts through key presses and input events, then checks menu state,
 * focus, settings and the thoughts logged. Start begins a game in the test's directory, finds the
 * menu and generation objects, and subscribes to that game's EventManager so menu events and
 * thoughts land in the shared lists. A later Start in the same directory adds listeners to the
 * resumed game, but the lists are never cleared by Start. Keys sends each key as its own input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The pause menu, the screenshot sequence and the thoughts, each from the start of a new mountain.
public class MenuTests {
	MenuMain m_menu;
	MountainGeneration m_generation;
	List<string> m_events = new List<string>();
	List<ThoughtType> m_thoughts = new List<ThoughtType>();

	// A new mountain played past its intro, or a resumed one played until loaded.
	void Start(string dir, float seconds) {
		Game.Start(dir, 1);
		m_menu = UnityEngine.Object.FindObjectOfType<MenuMain>();
		m_generation = UnityEngine.Object.FindObjectOfType<MountainGeneration>();
		var events = EventManager.instance;
		events.AddListener<MainMenuOpened>(e => m_events.Add("opened"));
		events.AddListener<MainMenuClosed>(e => m_events.Add("closed"));
		events.AddListener<ScreenshotCaptured>(e => m_events.Add("captured"));
		events.AddListener<HadAThought>(e => m_thoughts.Add(e.type));
		Game.Run(seconds);
	}

	static void Keys(params string[] keys) {
		foreach (string key in keys) Game.Input("key " + key);
	}

	static Button focused { get { return MenuController.focusedItem.button; } }

	[Fact]
	public void EscapeOpensMenuSlowsTimeArrowsMoveFocusEscapeClosesIt() {
		Play.In(dir => {
			Start(dir, 14);
			Keys("escape");
			Game.Run(1);
			Assert.Equal(MenuState.Open, m_menu.state);
			Assert.False(MenuMain.IsClosed);
			Assert.Equal(0.01f, Time.timeScale, 4);
			Assert.Equal(new[] { "opened" }, m_events);

			// Focus starts on the audio toggle. From there left, down, right, down, down, up and
			// right visit the buttons below, and the last right leaves focus on the quality
			// button.
			Assert.Same(m_menu.AudioToggle, focused);
			var path = new List<Button>();
			foreach (string key in new[] { "left", "down", "right", "down", "down", "up", "right" }) {
				Keys(key);
				path.Add(focused);
			}
			Assert.Equal(new Button[] { m_menu.SaveButton, m_menu.ThoughtsToggle, m_menu.DawnToggle, m_menu.QualityButton,
				m_menu.ResolutionButton, m_menu.QualityButton, m_menu.QualityButton }, path);

			Keys("escape");
			// Escape starts closing at once; a second later the menu is closed and time runs at
			// full speed.
			Assert.Equal(MenuState.Closing, m_menu.state);
			Game.Run(1);
			Assert.Equal(MenuState.Closed, m_menu.state);
			Assert.True(MenuMain.IsClosed);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(new[] { "opened", "closed" }, m_events);
			// Closed, the arrows move nothing; losing focus opens the menu.
			Keys("down");
			Assert.Same(m_menu.QualityButton, focused);
			m_generation.SendMessage("OnApplicationFocus", false);
			Assert.Equal(MenuState.Opening, m_menu.state);
		});
	}

	[Fact]
	public void PressesFlipTogglesStepPresetsResolutionAndQualityLevels() {
		Play.In(dir => {
			Start(dir, 14);
			bool ambience = MountainSound.instance.ambience;
			Keys("escape", "down", "return");
			Assert.Equal(!ambience, MountainSound.instance.ambience);

			// Three left presses step the preset down to One, which brings flora to Low; the next
			// row's right press raises the resolution by one.
			Keys("down", "down", "left", "left", "left");
			Assert.Equal(QualityPreset.One, Quality.preset);
			Assert.Equal(QualityLevel.Low, Quality.flora);
			var resolution = SaveGame.Resolution;
			Keys("down", "right");
			Assert.Equal(resolution + 1, SaveGame.Resolution);

			// The quality page: a level or a toggle changed by hand makes the preset Custom.
			Keys("up", "return");
			Assert.Same(m_menu.QualityBackButton, focused);
			Keys("down", "right");
			Assert.Equal(QualityLevel.Medium, Quality.flora);
			Assert.Equal(QualityPreset.Custom, Quality.preset);
			bool tint = Quality.colorCorrect;
			Keys("down", "down", "down", "down", "return");
			Assert.Equal(!tint, Quality.colorCorrect);
			// Five presses up reach the back button; return leaves the page.
			Keys("up", "up", "up", "up", "up", "return");
			Assert.Same(m_menu.QualityButton, focused);
			Assert.Equal(QualityPreset.Custom, m_menu.QualityButton.preset);
		});
	}

	[Fact]
	public void SaveButtonSavesAndResumeGreetsWhileGreetingsLast() {
		Play.In(dir => {
			Start(dir, 14);
			string save = Path.Combine(dir, "sdfuguio.sav");
			Assert.False(File.Exists(save));
			Keys("escape", "left", "return");
			// The save button turns bold once pressed, and is back to normal a second after the
			// file appears.
			Assert.Same(m_menu.BoldFont, m_menu.SaveButton.font);
			Keys("escape");
			Play.Until(() => File.Exists(save), 5);
			Game.Run(1);
			Assert.Same(m_menu.NormalFont, m_menu.SaveButton.font);

			m_thoughts.Clear();
			Start(dir, 15);
			Assert.Equal(new[] { ThoughtType.Greeting }, m_thoughts);
			// With no greeting left, a resume goes on to timed thoughts.
			while (Thoughts.HaveOne(ThoughtType.Greeting) != null) {}
			SaveGame.Save();
			m_thoughts.Clear();
			Start(dir, 15);
			Assert.Empty(m_thoughts);
			Assert.Equal(MountainGeneration.State.Done, m_generation.m_state);
		});
	}

	[Fact]
	public void CaptureScreenshotSlidesMenuShutThenWritesScreenshot() {
		Play.In(dir => {
			Start(dir, 14);
			Keys("escape");
			Game.Run(1);
			Game.Input("event CaptureScreenshot");
			Game.Run(EngineHost.step);
			// The capture event first slides the menu shut. At 0.6 s the menu is closed but
			// IsClosed stays false, and nothing is captured until the screenshot is written.
			Assert.Equal(MenuState.Closing, m_menu.state);
			Game.Run(0.6f);
			Assert.Equal(MenuState.Closed, m_menu.state);
			Assert.False(MenuMain.IsClosed);
			Assert.DoesNotContain("captured", m_events);
			Play.Until(() => MenuMain.IsClosed, 2);
			Assert.True(File.Exists(Path.Combine(dir, "Screenshot.png")));
			Game.Run(EngineHost.step);
			Assert.Equal(new[] { "opened", "captured", "closed" }, m_events);
			Assert.Equal(1f, Time.timeScale);
		});
	}

	[Fact]
	public void ThoughtsComeOnTimerWeatherFirstOnDotAndOnEventsUntilNoneIsLeft() {
		Play.In(dir => {
			Start(dir, 14);
			int weather = m_generation.m_weatherThoughtCount;
			// Each timer is cut to a second once it is seen to start at 1 to 8 minutes.
			while (m_thoughts.Count <= weather) {
				if (m_generation.m_nextThoughtTimer > 1) {
					// A fresh timer is set to 60 to 480 s. The floor is 60 - 14 = 46, because up
					// to 14 s of play may pass before the timer is first seen.
					Assert.InRange(m_generation.m_nextThoughtTimer, 60 - 14, 480);
					m_generation.m_nextThoughtTimer = 1;
				}
				Assert.True(Game.time < 200);
				Game.Run(EngineHost.step);
			}
			var expected = new List<ThoughtType>();
			for (int i = 0; i < weather; i++) expected.Add(ThoughtType.Weather);
			expected.Add(ThoughtType.Zen);
			Assert.Equal(expected, m_thoughts);

			Func<bool> done = () => m_generation.m_state == MountainGeneration.State.Done;
			Play.Until(done, 20);
			// With thinking turned off, the dot key still brings a thought within a second and
			// turns thinking back on.
			SaveGame.ThinkingAllowed = false;
			Keys(".");
			Play.Until(() => m_thoughts.Count == weather + 2, 1);
			Assert.True(SaveGame.ThinkingAllowed);

			Play.Until(done, 20);
			Game.Input("event ThinkThought");
			Play.Until(() => m_thoughts.Count == weather + 3, 1);
			Game.Input("event WeImploreYou");
			Game.Run(EngineHost.step * 2);
			Assert.Equal(ThoughtType.Entreaty, m_thoughts[m_thoughts.Count - 1]);

			// This uses up every weather and zen thought. After that the dot key gives nothing,
			// leaves no message and sets the timer to 60 s or more.
			while (Thoughts.HaveOne(ThoughtType.Weather) != null || Thoughts.HaveOne(ThoughtType.Zen) != null) {}
			Play.Until(done, 20);
			int count = m_thoughts.Count;
			Keys(".");
			Game.Run(1);
			Assert.Equal(count, m_thoughts.Count);
			Assert.Equal("", Game.message);
			Assert.True(m_generation.m_nextThoughtTimer >= 60);

			// Thoughts marked with an hour come once playtime passes it; past 50 hours all are zen.
			MountainMeshMangler.instance.TotalPlaytime = 50 * 3600;
			Keys(".");
			Game.Run(1);
			Assert.Equal(ThoughtType.Zen, m_thoughts[count]);
		});
	}
}
