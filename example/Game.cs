using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The host's side of a run: starts the scene in a persistent data folder, plays game time, feeds
/// the player's input lines and tells the status.
/// </summary>
public static class Game {
	static int s_frames;

	/// <summary>
	/// Seconds played since Start, counted in unscaled frames.
	/// </summary>
	public static float time { get { return s_frames * EngineHost.step; } }

	public static string message { get { return UnityEngine.Object.FindObjectOfType<MountainGeneration>().Message.text; } }

	public static void Start(string dataFolder, int seed) {
		EngineHost.dataPath = dataFolder;
		EngineHost.Seed(seed);
		EngineHost.sceneLoader = Scene.Build;
		// As in a fresh process, even after an earlier run here stopped with the menu open or mid-save.
		Time.timeScale = 1;
		MenuMain.IsSaving = false;
		s_frames = 0;
		EngineHost.LoadScene();
	}

	public static void Run(float seconds) {
		for (int end = s_frames + (int)Math.Round(seconds / EngineHost.step); s_frames < end; s_frames++) EngineHost.Frame();
	}

	/// <summary>
	/// wait S, key NAME, click OBJECT, release OBJECT, mouse DX DY, event TYPE.
	/// </summary>
	public static void Input(string line) {
		string[] words = line.Trim().Split(' ', 2);
		string rest = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0]) {
		case "wait": Run(Number(rest)); return;
		case "key": EngineHost.KeyDown(rest); break;
		case "click": EngineHost.MouseDown(GameObject.Find(rest)); break;
		case "release": EngineHost.MouseUp(GameObject.Find(rest)); break;
		case "mouse":
			string[] d = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			EngineHost.MouseDelta(Number(d[0]), Number(d[1]));
			break;
		case "event":
			EventManager.instance.QueueEvent((IEvent)Activator.CreateInstance(typeof(IEvent).Assembly.GetType(rest, true)));
			return;
		default:
			Console.Error.WriteLine("Unknown input: " + line);
			return;
		}
		Run(EngineHost.step);
	}

	static float Number(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	public static string Status() {
		var seasons = Seasons.instance;
		var flora = FloraManager.instance;
		return string.Format(CultureInfo.InvariantCulture,
			"status time={0:F1} season={1} cycle={2} generated={3} trees={4} plants={5} rocks={6} debris={7} menu={8} focus={9} message=\"{10}\"",
			time, seasons.current, seasons.cycles, MountainMeshMangler.instance.generated, flora.m_totalTrees, flora.m_totalPlants,
			flora.m_totalRocks, UnityEngine.Object.FindObjectsOfType<SpaceDebris>().Length,
			UnityEngine.Object.FindObjectOfType<MenuMain>().state,
			Focus(), message.Replace("\n", "\\n"));
	}

	// The focused control, with its state when it is a toggle.
	static string Focus() {
		Button button = MenuController.focusedItem == null ? null : MenuController.focusedItem.button;
		var toggle = button as ButtonToggleOption;
		return toggle ? toggle.name + "=" + toggle.state : button ? button.name : "";
	}
}
