/*
 * Checks that a game saved in one run resumes in the next run on the same data folder. Each test
 * stores the folder in m_dir and starts through Start, which also records raised events in
 * m_raised. It then plays, snapshots the mesh vertices, placed flora and visible debris, and
 * starts again with another seed, comparing the snapshots once loading ends. The tests cover the
 * autosave, a legacy save that the next save migrates, and a static save that cannot rebuild the
 * mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Saves made in one run, resumed from the start in the next on the same data folder.
public class SaveTests {
	static readonly float step = EngineHost.step;
	string m_dir;
	/// <summary>
	/// Event names in the order they were raised; cleared before each restart so that only the
	/// resumed run's events are compared.
	/// </summary>
	List<string> m_raised = new List<string>();

	bool Saved(string file) { return File.Exists(Path.Combine(m_dir, file)); }

	/// <summary>
	/// Listeners are subscribed after Game.Start returns, and the tests read m_raised only after
	/// running frames.
	/// </summary>
	void Start(int seed) {
		Game.Start(m_dir, seed);
		EventManager.instance.AddListener<ToggleDevsOnly>(e => m_raised.Add("devs"));
		EventManager.instance.AddListener<UnlockKeys>(e => m_raised.Add("keys"));
		EventManager.instance.AddListener<HadAThought>(e => m_raised.Add(e.type.ToString()));
	}

	/// <summary>
	/// Assert.Equal compares these vertex arrays element by element.
	/// </summary>
	static Vector3[] Mesh() { return MountainMeshMangler.instance.MountainTop.mesh.vertices; }

	// What the flora manager holds: rocks, trees and plants, with the flora's birth dates.
	static string[] Placed() {
		var flora = FloraManager.instance;
		// DummyRock is left out. "(Clone)" is stripped so instantiated flora compares by name.
		// Non-flora children append a null birth date. Sorting makes the order of children
		// irrelevant.
		return flora.transform.Cast<Transform>().Where(t => t != flora.DummyRock.transform)
			.Select(t => t.name.Replace("(Clone)", "") + t.position + t.GetComponent<SweetFlora>()?.m_birthDate).OrderBy(s => s).ToArray();
	}

	static string[] Debris() {
		// Only debris with an enabled mesh renderer counts; each entry is its id, parentId and
		// position, sorted.
		return UnityEngine.Object.FindObjectsOfType<SpaceDebris>().Where(d => d.GetComponentsInChildren<MeshRenderer>().Any(r => r.enabled))
			.Select(d => d.id + " " + d.parentId + d.transform.position).OrderBy(s => s).ToArray();
	}

	[Fact]
	public void AutosaveResumesMeshFloraDebrisSeasonFlagsQualityAndResolution() {
		Play.In(dir => {
			m_dir = dir;
			Start(1);
			Game.Run(20);
			Assert.Equal(666, Screen.width);
			SaveGame.Resolution = GameResolution.Large;
			SaveGame.MuchDebris = true;
			SaveGame.ThinkingAllowed = false;
			SaveGame.DevMenu = SaveGame.UnlockedKeys = true;
			Quality.preset = QualityPreset.One;
			Quality.flora = QualityLevel.High;
			Play.Until(() => Saved("sdfuguio.sav"), 40);
			Vector3[] mesh = Mesh();
			string[] placed = Placed(), debris = Debris();
			float time = Seasons.instance.time;
			Assert.NotEmpty(debris);

			// Quit (the engine writes PlayerPrefs then) and start again with a fresh process's screen and settings.
			PlayerPrefs.Save();
			// These reset values differ from the saved ones, so the later asserts pass only if the
			// resume restores them.
			Screen.SetResolution(1920, 1080, true);
			SaveGame.ThinkingAllowed = true;
			SaveGame.DevMenu = SaveGame.UnlockedKeys = false;
			Quality.preset = QualityPreset.Four;
			m_raised.Clear();
			Start(2);
			Assert.Equal((999, 999, false), (Screen.width, Screen.height, Screen.fullScreen));
			Game.Run(step);
			// Debris is compared as soon as the debris manager finishes, and season time is
			// checked again once the whole save has loaded, so time must not advance during
			// loading.
			Play.Until(() => !SpaceDebrisManager.instance.IsLoading, 40);
			Assert.Equal(debris, Debris());
			Assert.Equal(time, Seasons.instance.time);
			Play.Until(() => !SaveGame.IsLoading, 40);
			Assert.Equal(time, Seasons.instance.time);
			Assert.Equal(mesh, Mesh());
			Assert.Equal(placed, Placed());
			Game.Run(1);
			// The restored flags raise their events first, then the greeting thought.
			Assert.Equal(new[] { "devs", "keys", "Greeting" }, m_raised);
			Assert.Equal((false, true, true, false), (SaveGame.ThinkingAllowed, SaveGame.DevMenu, SaveGame.UnlockedKeys, SaveGame.MuchDebris));
			Assert.Equal((QualityPreset.One, QualityLevel.High, QualityLevel.Low), (Quality.preset, Quality.flora, Quality.textures));
		});
	}

	[Fact]
	public void LegacySaveResumesAndTheNextSaveMigratesIt() {
		Play.In(dir => {
			m_dir = dir;
			Start(1);
			Game.Run(20);
			// A legacy game's save: what SaveGame.Save's legacy branch and the legacy flag setters write, and no other file.
			string greeted = Thoughts.HaveOne(ThoughtType.Greeting);
			// A legacy game kept the colour noise as its three arrays, which the level file carries.
			var mountain = MountainMeshMangler.instance;
			Color[] noise = mountain.m_perlinForColor.GetPixels();
			// Pixel (u, v) sits at index v * 256 + u; its r, g and b fill the hue, saturation and
			// value arrays.
			foreach (var (field, channel) in new[] { ("m_perlinForHue", 0), ("m_perlinForSat", 1), ("m_perlinForVal", 2) }) {
				var a = new float[256, 256];
				for (int u = 0; u < 256; u++)
					for (int v = 0; v < 256; v++) a[u, v] = new[] { noise[v * 256 + u].r, noise[v * 256 + u].g, noise[v * 256 + u].b }[channel];
				typeof(MountainMeshMangler).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mountain, a);
			}
			Thoughts.Save();
			LevelSerializer.SerializeLevelToFile("Mountain.sav");
			PlayerPrefs.SetInt("DevMenu", 1);
			PlayerPrefs.SetInt("ThinkingAllowed", 0);
			PlayerPrefs.Save();
			// Leaves only the legacy level file and PlayerPrefs.txt, so the resume can read
			// nothing newer.
			foreach (string file in Directory.GetFiles(m_dir).Where(f => !f.EndsWith("Mountain.sav") && !f.EndsWith("PlayerPrefs.txt"))) File.Delete(file);
			Vector3[] mesh = Mesh();
			string[] placed = Placed();
			float time = Seasons.instance.time;

			// Flags and thoughts are reset so the resume must take them from the legacy files.
			SaveGame.DevMenu = false;
			SaveGame.ThinkingAllowed = true;
			Thoughts.Reset();
			m_raised.Clear();
			Start(2);
			Game.Run(2 * step);
			Assert.False(SaveGame.IsLoading);
			Assert.Equal(time, Seasons.instance.time);
			Assert.Equal(mesh, Mesh());
			Assert.Equal(placed, Placed());
			Assert.Equal(noise, MountainMeshMangler.instance.m_perlinForColor.GetPixels());
			Assert.Equal((true, false), (SaveGame.DevMenu, SaveGame.ThinkingAllowed));
			Game.Run(1);
			Assert.Equal(new[] { "devs", "Greeting" }, m_raised);
			// The message after resuming differs from the upper-cased thought had before saving.
			Assert.NotEqual(greeted.ToUpper(), Game.message);

			// The legacy resume's first autosave comes 15 s in.
			Play.Until(() => Saved("sdfuguio.sav"), 40);
			// The migrating save removes the legacy level file and the Thoughts key and writes the
			// new files.
			Assert.False(Saved("Mountain.sav"));
			Assert.False(PlayerPrefs.HasKey("Thoughts"));
			Assert.True(Saved("grmbusosdl.sav") && Saved("dhfugqoeofig.sav"));
			placed = Placed();
			// A third start checks that the migrated save alone reproduces mesh, flora and colour
			// noise.
			Start(3);
			Game.Run(step);
			Play.Until(() => !SaveGame.IsLoading, 40);
			Assert.Equal(mesh, Mesh());
			Assert.Equal(placed, Placed());
			Assert.Equal(noise, MountainMeshMangler.instance.m_perlinForColor.GetPixels());
		});
	}

	[Fact]
	public void SaveWhoseStaticPartCannotRebuildTheMeshStartsANewGame() {
		Play.In(dir => {
			m_dir = dir;
			Start(1);
			Game.Run(1);
			// Saved while the mesh is still being generated: the static save's mesh arrays are null.
			SaveGame.Save();
			MountainMeshMangler.instance.SaveStatic();
			SaveGame.DevMenu = true;

			// This resume reports the unreadable save on stderr; that is not checked.
			Console.SetError(TextWriter.Null);
			Start(2);
			var resumed = UnityEngine.Object.FindObjectOfType<MountainGeneration>();
			Game.Run(step);
			Assert.False(Saved("sdfuguio.sav"));
			Assert.False(SaveGame.DevMenu);
			// The generator found right after the start is destroyed once a frame runs, and a new
			// game begins.
			Assert.True(resumed == null);
			Game.Run(2);
			Assert.Equal("YOU ARE NOW BEING GENERATED.", Game.message);
			Play.Until(() => MountainMeshMangler.instance.generated, 40);
		});
	}
}
