/*
 * Drives the pause menu: it slides the menu between a closed and an open position, slows game time
 * and audio as it opens, links the settings buttons to audio, thought and graphics-quality values,
 * and runs an autosave countdown. Start hooks the button callbacks, builds the directional
 * navigation links between items and registers event listeners. Update then advances the slide and
 * quality-panel lerps, steps the Closing/Opening state, and ticks the save and screenshot timers.
 * Open and Close only start the slide, and Update finishes the state change once the lerp is done.
 * A screenshot request reuses the Closing path, captures after the slide, then waits for the file
 * before restoring time scale and input.
 */
using UnityEngine;
using System.IO;
using System.Collections;

/// <summary>
/// Marker events with no payload; EventManager listeners match on their type alone.
/// </summary>
public class RequestSave : IEvent {}
public class SavingBegan : IEvent {}
public class SavingEnded : IEvent {}
public class CaptureScreenshot : IEvent {}
public class ScreenshotFlash : IEvent {}
public class ScreenshotCaptured : IEvent {}
public class MainMenuOpened : IEvent {}
public class MainMenuClosed : IEvent {}

public class MenuMain : MonoBehaviour {
	public float ScaleForiPhones;
	public float ScaleForDesktop;

	/// <summary>
	/// Static so other scripts can poll it; Open clears it, and it is set again only after the
	/// slide-out finishes or a screenshot file appears, so it stays false during the Closing
	/// animation.
	/// </summary>
	[HideInInspector]
	public static bool IsClosed = true;

	/// <summary>
	/// Upper bound for AudioListener.volume; the audio toggle sets it to exactly 1 or 0, and Update
	/// takes the minimum of it and the menu fade.
	/// </summary>
	public static float MainVolume = 1f;

	public Transform TextContainer;

	public ButtonToggleOption AudioToggle;
	public ButtonToggleOption AmbienceToggle;
	public ButtonToggleOption DawnToggle;
	public ButtonToggleOption ThoughtsToggle;

	public Button SaveButton;

	public ButtonQualityPreset QualityButton;
	public ButtonQualityPreset ResolutionButton;

	public ButtonSocial TwitterButton;
	public ButtonSocial FacebookButton;

	public Button QualityBackButton;
	public ButtonQualityLevel FloraQuality;
	public ButtonQualityLevel ShadowsQuality;
	public ButtonQualityLevel TexturesQuality;
	public ButtonQualityLevel ParticlesQuality;

	public ButtonToggleOption BloomToggle;
	public ButtonToggleOption TintToggle;
	public ButtonToggleOption RaysToggle;
	public ButtonToggleOption AOToggle;
	public ButtonToggleOption LinesToggle;
	public ButtonToggleOption BlurToggle;

	public Font NormalFont;
	public Font BoldFont;

	/// <summary>
	/// Item to focus first: the quality panel's back button while that panel is shown, otherwise
	/// the audio toggle.
	/// </summary>
	public InterfaceItem firstItem {
		get {
			if (m_bInQuality) {
				return QualityBackButton.item;
			}
			return AudioToggle.item;
		}
	}

	Transform m_transform;
	/// <summary>
	/// 0 is closed and 1 fully open; its value drives menu position, time scale and audio volume in
	/// Update.
	/// </summary>
	Lerper m_positionLerp = new Lerper(EasingType.ExpoEaseOut);
	/// <summary>
	/// 0 shows the main column and 1 shows the quality detail; Update maps it to a TextContainer x
	/// offset.
	/// </summary>
	Lerper m_qualityMenuLerp = new Lerper(EasingType.ExpoEaseOut);
	static string s_screenShotPath;

	/// <summary>
	/// Built on first use and cached afterwards.
	/// </summary>
	public static string ScreenshotPath {
		get {
			if (s_screenShotPath == null) {
				s_screenShotPath = Path.Combine(Application.persistentDataPath, "Screenshot.png");
			}
			return s_screenShotPath;
		}
	}

	MenuState m_state = MenuState.Closed;
	Vector3 m_closedPos;
	Vector3 m_openPos;
	/// <summary>
	/// Seconds until an automatic save; it counts down only while saving is allowed and no save or
	/// screenshot runs, and at 0 or below the countdown stops.
	/// </summary>
	float m_saveTimer;
	public static bool IsSaving = false;
	/// <summary>
	/// Cleared when an extinction begins and set again when the mountain is saved from it.
	/// </summary>
	bool m_bCanSave;

	public MenuState state {
		get {
			return m_state;
		}
	}

	/// <summary>
	/// Set by a CaptureScreenshot event and cleared once the file is found; while set, Update
	/// leaves time scale alone and the autosave countdown pauses.
	/// </summary>
	bool m_bScreenshotInProgress;
	/// <summary>
	/// Set by the resolution listener and consumed once in the next Update.
	/// </summary>
	bool m_bResolutionChanged;

	bool m_bInQuality;

	/// <summary>
	/// Scales the menu while counter-scaling each DynamicText transform and multiplying its size
	/// instead, so text is drawn at the new size rather than stretched. For scale 2 the menu
	/// doubles, each text transform becomes 0.5 and each text size doubles.
	/// </summary>
	void ScaleMenu(float scale) {
		m_transform.localScale *= scale;

		DynamicText[] texts = GetComponentsInChildren<DynamicText>();
		foreach (var text in texts) {
			text.transform.localScale = Vector3.one / scale;
			text.size *= scale;
		}
		QualityBackButton.transform.localScale *= 1f / scale;
	}

	void Start() {

		Application.targetFrameRate = 60;
		AudioListener.volume = MainVolume;
	
		// Every plain button shares HandleButton, which tells them apart by reference; level and
		// preset controls use their own OnChanged handlers.
		AudioToggle.OnPress += HandleButton;
		AmbienceToggle.OnPress += HandleButton;
		DawnToggle.OnPress += HandleButton;
		ThoughtsToggle.OnPress += HandleButton;
		SaveButton.OnPress += HandleButton;
		QualityButton.OnChanged += HandleQualityPreset;
		QualityButton.MainButton.OnPress += HandleButton;
		QualityBackButton.OnPress += HandleButton;
		ResolutionButton.OnChanged += HandleResolutionButton;
		FloraQuality.OnChanged += HandleQuality;
		ShadowsQuality.OnChanged += HandleQuality;
		TexturesQuality.OnChanged += HandleQuality;
		ParticlesQuality.OnChanged += HandleQuality;
		TintToggle.OnPress += HandleButton;
		BloomToggle.OnPress += HandleButton;
		RaysToggle.OnPress += HandleButton;
		AOToggle.OnPress += HandleButton;
		LinesToggle.OnPress += HandleButton;
		BlurToggle.OnPress += HandleButton;

		// main

		AudioToggle.down = AmbienceToggle.item;
		// Left from the audio toggle reaches the save button, and right from save leads back.
		AudioToggle.left = SaveButton.item;

		AmbienceToggle.up = AudioToggle.item;
		AmbienceToggle.down = DawnToggle.item;

		DawnToggle.up = AmbienceToggle.item;
		DawnToggle.down = QualityButton.item;
		DawnToggle.left = ThoughtsToggle.item;

		ThoughtsToggle.right = DawnToggle.item;
		ThoughtsToggle.up = SaveButton.item;
		ThoughtsToggle.down = QualityButton.item;

		SaveButton.down = ThoughtsToggle.item;
		SaveButton.right = AudioToggle.item;

		// quality
		QualityButton.up = DawnToggle.item;
		// Links below the quality preset depend on which optional rows are active: resolution then
		// social buttons, social buttons alone, or neither, in which case QualityButton.down stays
		// unset.
		if (ResolutionButton.gameObject.activeInHierarchy) {
			QualityButton.down = ResolutionButton.item;

			ResolutionButton.up = QualityButton.item;

			if (TwitterButton.gameObject.activeInHierarchy) {
				ResolutionButton.down = TwitterButton.item;

				TwitterButton.up = ResolutionButton.item;
				TwitterButton.right = FacebookButton.item;
				
				FacebookButton.left = TwitterButton.item;
				FacebookButton.up = ResolutionButton.item;
			}
		} else if (TwitterButton.gameObject.activeInHierarchy) {
			QualityButton.down = TwitterButton.item;
			
			TwitterButton.up = QualityButton.item;
			TwitterButton.right = FacebookButton.item;
			
			FacebookButton.left = TwitterButton.item;
			FacebookButton.up = QualityButton.item;
		}
		
		// quality detail
		QualityBackButton.down = FloraQuality.item;

		FloraQuality.up = QualityBackButton.item;
		FloraQuality.down = ShadowsQuality.item;

		ShadowsQuality.up = FloraQuality.item;
		ShadowsQuality.down = TexturesQuality.item;

		TexturesQuality.up = ShadowsQuality.item;
		TexturesQuality.down = ParticlesQuality.item;

		ParticlesQuality.up = TexturesQuality.item;
		ParticlesQuality.down = TintToggle.item;
		
		// The six effect toggles form a two-column grid, Bloom/Rays/Lines on the left and
		// Tint/AO/Blur on the right, linked up and down within a column and left and right across
		// a row.
		TintToggle.up = ParticlesQuality.item;
		TintToggle.down = AOToggle.item;
		TintToggle.left = BloomToggle.item;

		BloomToggle.up = ParticlesQuality.item;
		BloomToggle.right = TintToggle.item;
		BloomToggle.down = RaysToggle.item;

		AOToggle.up = TintToggle.item;
		AOToggle.left = RaysToggle.item;
		AOToggle.down = BlurToggle.item;

		RaysToggle.up = BloomToggle.item;
		RaysToggle.right = AOToggle.item;
		RaysToggle.down = LinesToggle.item;

		BlurToggle.up = AOToggle.item;
		BlurToggle.left = LinesToggle.item;

		LinesToggle.up = RaysToggle.item;
		LinesToggle.right = BlurToggle.item;

		m_transform = transform;
		// The starting position is the closed spot; the open spot is 20 units lower.
		m_closedPos = m_transform.localPosition;
		m_openPos = m_closedPos;
		m_openPos.y -= 20;

		ScaleMenu(ScaleForDesktop);
		
		m_state = MenuState.Closed;
		IsClosed = true;

		// First autosave delay: 15 s after loading a legacy save, 10 minutes after another load,
		// 30 s on a fresh game.
		if (SaveGame.IsLoading) {
			if (SaveGame.HasLegacySave)
				m_saveTimer = 15f;
			else
				m_saveTimer = 60f * 10f;
		}
		else {
			m_saveTimer = 30f;
		}
		m_bCanSave = true;

		EventManager.instance.AddListener<ExtinctionBegan>(evt => {
			m_bCanSave = false;
		});

		// After surviving an extinction, saving resumes with an autosave 5 seconds later.
		EventManager.instance.AddListener<MountainSaved>(evt => {
			m_bCanSave = true;
			m_saveTimer = 5f;
		});

		// Ignored while saving is blocked or a save or screenshot is already running.
		EventManager.instance.AddListener<RequestSave>(evt => {
			if (m_bCanSave && !IsSaving && !m_bScreenshotInProgress) {
				StartCoroutine(Save());
			}
		});

		EventManager.instance.AddListener<SavingEnded>(evt => {
			SaveButton.font = NormalFont;
		});

		// Starts the slide from fully open to closed over 0.5 s whatever its current value; Update
		// takes the capture once the slide is done.
		EventManager.instance.AddListener<CaptureScreenshot>(evt => {
			m_bScreenshotInProgress = true;
			TouchInput.instance.enabled = false;
			m_state = MenuState.Closing;
			m_positionLerp.Begin(1, 0, 0.5f);
		});

		EventManager.instance.AddListener<GameResolutionChanged>(evt => {
			m_bResolutionChanged = true;
		});
	}

	void Update() {
		// Both lerps run on unscaled time because the open menu drops Time.timeScale to 0.01.
		if (!m_positionLerp.done) {
			m_positionLerp.UpdateUnscaled();
		}

		if (!m_qualityMenuLerp.done) {
			m_qualityMenuLerp.UpdateUnscaled();

			Vector3 pos = TextContainer.localPosition;
			// Quality lerp progress 0 keeps the container at x 0, and 1 moves it to x -20.
			pos.x = (float)m_qualityMenuLerp * -20f;
			TextContainer.localPosition = pos;
		}

		if (m_bResolutionChanged) {
			SetResolutionUI();
			m_bResolutionChanged = false;
		}
		
		switch (m_state) {
		case MenuState.Closing:
			if (m_positionLerp.done) {
				// For a screenshot the state becomes Closed but IsClosed stays false until the
				// file check at the end of Update succeeds.
				if (m_bScreenshotInProgress) {
					// An earlier capture is removed so the file check waits for this one. A desktop
					// build writes a relative name to the working folder, so it gets the full path.
					File.Delete(ScreenshotPath);
					// An earlier capture is removed so the file check waits for this one. A
					// desktop build writes a relative name to the working folder, so it gets the
					// full path.
					Application.CaptureScreenshot(Application.isMobilePlatform ? "Screenshot.png" : ScreenshotPath);
					EventManager.instance.QueueEvent(new ScreenshotFlash());
					m_screenShotWait = 1f;
					m_state = MenuState.Closed;
				} else {
					m_state = MenuState.Closed;
					IsClosed = true;
				}
			}
			break;
		case MenuState.Opening:
			if (m_positionLerp.done) {
				m_state = MenuState.Open;
			}
			break;
		}
		
		// Position, time scale and volume share the lerp value: fully open (1) gives timeScale 1 -
		// 0.99 = 0.01 and volume at most 0, half open gives 0.505 and at most 0.5.
		m_transform.localPosition = CoolStuff.Lerp(m_closedPos, m_openPos, m_positionLerp.value);

		if (!m_bScreenshotInProgress) {
			Time.timeScale = 1f - m_positionLerp.value * 0.99f;
		}

		AudioListener.volume = Mathf.Min(MainVolume, 1f - m_positionLerp.value);

		if (m_bCanSave && !m_bScreenshotInProgress && !IsSaving && m_saveTimer > 0) {
			m_saveTimer -= Time.deltaTime;
			if (m_saveTimer <= 0) {
				StartCoroutine(Save());
			}
		}

		if (m_bScreenshotInProgress) {
			m_screenShotWait -= Time.unscaledDeltaTime;
			// Finishes only once at least 1 s of real time has passed, the slide is closed and the
			// file exists.
			if (m_screenShotWait <= 0 && m_state == MenuState.Closed && File.Exists(ScreenshotPath)) {
				EventManager.instance.QueueEvent(new ScreenshotCaptured());
				EventManager.instance.QueueEvent(new MainMenuClosed());
				Time.timeScale = 1f;
				m_bScreenshotInProgress = false;
				TouchInput.instance.enabled = true;
				IsClosed = true;
			}
		}
	}

	float m_screenShotWait;

	/// <summary>
	/// Flags saving, announces it and waits 3 s of scaled time before writing; with the menu open
	/// at timeScale 0.01 that wait lasts about 300 real seconds. After the end event and one more
	/// second it schedules the next autosave 600 s out and clears the flag.
	/// </summary>
	IEnumerator Save() {
		IsSaving = true;
		EventManager.instance.TriggerEvent(new SavingBegan());
		yield return new WaitForSeconds(3f);
		SaveGame.Save();

		EventManager.instance.TriggerEvent(new SavingEnded());
		yield return new WaitForSeconds(1f);
		m_saveTimer = 600f;
		IsSaving = false;
	}

	/// <summary>
	/// Starts from the current slide value, so closing mid-open reverses from that point; IsClosed
	/// is set later in Update.
	/// </summary>
	public void Close() {
		m_state = MenuState.Closing;
		m_positionLerp.Begin(m_positionLerp.value, 0, 0.5f);
		EventManager.instance.QueueEvent(new MainMenuClosed());
	}
	
	/// <summary>
	/// Refreshes the main-column controls from the current settings so they match values changed
	/// elsewhere.
	/// </summary>
	public void Open() {
		IsClosed = false;
		m_state = MenuState.Opening;
		m_positionLerp.Begin(0, 1, 0.5f);
		QualityButton.preset = Quality.preset;
		SetResolutionUI();
		ThoughtsToggle.state = SaveGame.ThinkingAllowed;
		AmbienceToggle.state = MountainSound.instance.ambience;
		DawnToggle.state = MountainSound.instance.dawn;
		AudioToggle.state = (MainVolume > 0);
		EventManager.instance.QueueEvent(new MainMenuOpened());
	}

	/// <summary>
	/// Maps each resolution to preset slots One to Four; any other value leaves the button
	/// unchanged.
	/// </summary>
	void SetResolutionUI() {
		switch (SaveGame.Resolution) {
		case GameResolution.Small:
			ResolutionButton.preset = QualityPreset.One;
			break;
		case GameResolution.Medium:
			ResolutionButton.preset = QualityPreset.Two;
			break;
		case GameResolution.Large:
			ResolutionButton.preset = QualityPreset.Three;
			break;
		case GameResolution.Wide:
			ResolutionButton.preset = QualityPreset.Four;
			break;
		}
	}

	/// <summary>
	/// Loads the current quality values into the detail controls, dims the back button and moves
	/// focus to it.
	/// </summary>
	void OpenQualityMenu() {
		m_qualityMenuLerp.Begin((float)m_qualityMenuLerp, 1f, 0.5f);
		FloraQuality.level = Quality.flora;
		ShadowsQuality.level = Quality.shadows;
		TexturesQuality.level = Quality.textures;
		ParticlesQuality.level = Quality.particles;
		BloomToggle.state = Quality.bloom;
		TintToggle.state = Quality.colorCorrect;
		RaysToggle.state = Quality.sunShafts;
		AOToggle.state = Quality.ambientOcclude;
		LinesToggle.state = Quality.lines;
		BlurToggle.state = Quality.blur;
		CoolStuff.SetColor(QualityBackButton.renderer, Color.white * 0.3f);
		MenuController.focusedItem = QualityBackButton.item;
		m_bInQuality = true;
	}

	void CloseQualityMenu() {
		m_qualityMenuLerp.Begin((float)m_qualityMenuLerp, 0f, 0.5f);
		QualityButton.preset = Quality.preset;
		MenuController.focusedItem = QualityButton.item;
		m_bInQuality = false;
	}

	/// <summary>
	/// Buttons are matched by reference in order. Toggles report their new state, which is copied
	/// into the setting; effect toggles write only when the value differs, and only then mark the
	/// preset Custom.
	/// </summary>
	void HandleButton(Button btn) {
		print("Handling button " + btn.name);
		if (btn == AudioToggle) {
			MainVolume = AudioToggle.state ? 1 : 0;
		} else if (btn == AmbienceToggle) {
			MountainSound.instance.ambience = AmbienceToggle.state;
		} else if (btn == DawnToggle) {
			MountainSound.instance.dawn = DawnToggle.state;
		} else if (btn == ThoughtsToggle) {
			SaveGame.ThinkingAllowed = ThoughtsToggle.state;
		} else if (btn == SaveButton && !IsSaving && !SaveGame.IsLoading) {
			EventManager.instance.QueueEvent(new RequestSave());
			// The bold font marks a pending save until SavingEnded restores the normal font.
			SaveButton.font = BoldFont;
		} else if (btn == QualityButton.MainButton) {
			QualityButton.MainButton.font = BoldFont;
			OpenQualityMenu();
		} else if (btn == QualityBackButton) {
			QualityButton.MainButton.font = NormalFont;
			CoolStuff.SetColor(QualityBackButton.renderer, Color.white);
			CloseQualityMenu();
		} else if (btn == BloomToggle) {
			if (Quality.bloom != BloomToggle.state) {
				Quality.bloom = BloomToggle.state; Quality.preset = QualityPreset.Custom;
			}
		} else if (btn == TintToggle) {
			if (Quality.colorCorrect != TintToggle.state) {
				Quality.colorCorrect = TintToggle.state; Quality.preset = QualityPreset.Custom;
			}
		} else if (btn == RaysToggle) {
			if (Quality.sunShafts != RaysToggle.state) {
				Quality.sunShafts = RaysToggle.state; Quality.preset = QualityPreset.Custom;
			}
		} else if (btn == AOToggle) {
			if (Quality.ambientOcclude != AOToggle.state) {
				Quality.ambientOcclude = AOToggle.state; Quality.preset = QualityPreset.Custom;
			}
		} else if (btn == LinesToggle) {
			if (Quality.lines != LinesToggle.state) {
				Quality.lines = LinesToggle.state; Quality.preset = QualityPreset.Custom;
			}
		} else if (btn == BlurToggle) {
			if (Quality.blur != BlurToggle.state) {
				Quality.blur = BlurToggle.state; Quality.preset = QualityPreset.Custom;
			}
		}
	}

	/// <summary>
	/// Same pattern as the effect toggles: a changed level is stored and the preset becomes Custom.
	/// </summary>
	void HandleQuality(ButtonQualityLevel quality) {
		if (quality == FloraQuality) {
			if (Quality.flora != quality.level) {
				Quality.flora = quality.level; Quality.preset = QualityPreset.Custom;
			}
		} else if (quality == ShadowsQuality) {
			if (Quality.shadows != quality.level) {
				Quality.shadows = quality.level; Quality.preset = QualityPreset.Custom;
			}
		} else if (quality == TexturesQuality) {
			if (Quality.textures != quality.level) {
				Quality.textures = quality.level; Quality.preset = QualityPreset.Custom;
			}
		} else if (quality == ParticlesQuality) {
			if (Quality.particles != quality.level) {
				Quality.particles = quality.level; Quality.preset = QualityPreset.Custom;
			}
		}
	}

	/// <summary>
	/// Inverse of SetResolutionUI; any preset other than Two, Three or Four maps to Small.
	/// </summary>
	void HandleResolutionButton(ButtonQualityPreset btn) {
		GameResolution newResolution = GameResolution.Small;
		switch (btn.preset) {
		case QualityPreset.Two:
			newResolution = GameResolution.Medium;
			break;
		case QualityPreset.Three:
			newResolution = GameResolution.Large;
			break;
		case QualityPreset.Four:
			newResolution = GameResolution.Wide;
			break;
		}
		if (SaveGame.Resolution != newResolution) {
			SaveGame.Resolution = newResolution;
		}
	}

	/// <summary>
	/// A None preset is ignored, and so is one equal to the current preset.
	/// </summary>
	void HandleQualityPreset(ButtonQualityPreset btn) {
		if (btn.preset != QualityPreset.None && Quality.preset != btn.preset) {
			Quality.preset = btn.preset;
		}
	}
}
