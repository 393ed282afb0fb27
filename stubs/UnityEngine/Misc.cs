// Stand-in for the Unity engine API: application, input, screen, player prefs, resources, sound, particles, terrain and logging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Application {
		public static string persistentDataPath { get; internal set; } = "";
		public static int targetFrameRate { get; set; } = -1;
		public static bool isMobilePlatform => false;
		public static void LoadLevel(int index) => Engine.s_level = index;
		// As on a desktop build, a relative name is written to the working folder.
		public static void CaptureScreenshot(string filename) =>
			File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
	}

	public static class Input {
		internal static HashSet<string> s_keys = new HashSet<string>();
		internal static float s_mouseX, s_mouseY;
		internal static GameObject s_downOn, s_upOn;
		internal static void Clear() { s_keys.Clear(); s_mouseX = s_mouseY = 0; s_downOn = s_upOn = null; }
		public static bool GetKeyDown(string name) => s_keys.Contains(name);
		/// <summary>
		/// Any other axis name gives 0 in this stub, including axes Unity defines by default such
		/// as Horizontal, and an unknown name raises no error as it does in Unity.
		/// </summary>
		public static float GetAxis(string axisName) =>
			axisName == "Mouse X" ? s_mouseX : axisName == "Mouse Y" ? s_mouseY : 0;
	}

	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen {
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		/// <summary>
		/// This stub always lists one fixed 1920 by 1080 mode, while Unity lists the modes the
		/// display supports.
		/// </summary>
		public static Resolution[] resolutions { get; } = { new Resolution { width = 1920, height = 1080 } };
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	// Kept in persistentDataPath/PlayerPrefs.txt, one "type key value" line each, key and value escaped.
	public static class PlayerPrefs {
		static Dictionary<string, object> s_prefs = new Dictionary<string, object>();
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		internal static void Load() {
			s_prefs.Clear();
			if (!File.Exists(FilePath)) return;
			foreach (var line in File.ReadAllLines(FilePath)) {
				var p = line.Split(' ');
				if (p.Length != 3) continue;
				string k = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
				s_prefs[k] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
			}
		}
		public static void Save() => File.WriteAllLines(FilePath, s_prefs.Select(e =>
			(e.Value is int ? "i " : "s ") + Uri.EscapeDataString(e.Key) + " " +
			Uri.EscapeDataString(Convert.ToString(e.Value, CultureInfo.InvariantCulture))));
		public static void SetInt(string key, int value) => s_prefs[key] = value;
		public static void SetString(string key, string value) => s_prefs[key] = value;
		public static int GetInt(string key, int defaultValue = 0) => s_prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static string GetString(string key, string defaultValue = "") => s_prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => s_prefs.ContainsKey(key);
		public static void DeleteKey(string key) => s_prefs.Remove(key);
	}

	public static class Resources {
		internal static Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
		static Object As(Object o, Type type) =>
			type.IsInstanceOfType(o) ? o : o is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
		public static T Load<T>(string path) where T : Object => s_assets.TryGetValue(path, out var o) ? As(o, typeof(T)) as T : null;
		public static T[] LoadAll<T>(string path) where T : Object =>
			s_assets.Where(e => e.Key.StartsWith(path == "" ? "" : path.TrimEnd('/') + "/")).Select(e => As(e.Value, typeof(T)) as T).Where(o => o != null).ToArray();
		/// <summary>
		/// The body is empty in this stub, so nothing is released, unlike Unity, which unloads the
		/// asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public static class SystemInfo {
		public static int processorCount => Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public class AudioClip : Object {
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1;
		/// <summary>
		/// Both play methods have empty bodies in this stub, so no sound is made, unlike Unity,
		/// which plays the clip.
		/// </summary>
		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
	}

	public class AudioListener : Behaviour {
		public static float volume { get; set; } = 1;
	}

	public enum ParticleSystemSimulationSpace { Local, World }

	public class ParticleSystem : Component {
		float m_until = -1;
		public float startSize { get; set; } = 1;
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public float duration { get; set; } = 5;
		public bool isPlaying => Time.time < m_until;
		public void Play() => m_until = Time.time + duration;
		public void Stop() => m_until = -1;
	}

	public class Terrain : Behaviour {
		public TerrainData terrainData { get; set; }
		public static Terrain activeTerrain =>
			Engine.s_scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Terrain>()).LastOrDefault(t => t != null && t.enabled);
	}

	public class SplatPrototype {
		public Texture2D texture { get; set; }
	}

	// Heights are indexed [y, x]; alphamaps [y, x, layer], one layer per splat prototype.
	public class TerrainData : Object {
		float[,] m_heights = new float[33, 33];
		float[,,] m_alpha = new float[16, 16, 0];
		/// <summary>
		/// Size is fixed at 2000 by 600 by 2000 in this stub, while Unity's TerrainData.size can be
		/// set.
		/// </summary>
		public Vector3 size { get; } = new Vector3(2000, 600, 2000);
		public int heightmapResolution { get => m_heights.GetLength(0); set => m_heights = new float[value, value]; }
		public int heightmapWidth => m_heights.GetLength(1);
		public int heightmapHeight => m_heights.GetLength(0);
		public int alphamapResolution { get => m_alpha.GetLength(0); set => m_alpha = new float[value, value, alphamapLayers]; }
		public int alphamapWidth => m_alpha.GetLength(1);
		public int alphamapHeight => m_alpha.GetLength(0);
		public int alphamapLayers => splatPrototypes.Length;
		SplatPrototype[] m_splats = new SplatPrototype[0];
		public SplatPrototype[] splatPrototypes {
			get => m_splats;
			set { m_splats = value; m_alpha = new float[alphamapResolution, alphamapResolution, value.Length]; }
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height) {
			var r = new float[height, width];
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = m_heights[yBase + y, xBase + x];
			return r;
		}
		public void SetHeights(int xBase, int yBase, float[,] heights) {
			for (int y = 0; y < heights.GetLength(0); y++)
				for (int x = 0; x < heights.GetLength(1); x++) m_heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
		}
		public float[,,] GetAlphamaps(int x, int y, int width, int height) {
			var r = new float[height, width, alphamapLayers];
			for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) for (int l = 0; l < alphamapLayers; l++) r[j, i, l] = m_alpha[y + j, x + i, l];
			return r;
		}
		public void SetAlphamaps(int x, int y, float[,,] map) {
			for (int j = 0; j < map.GetLength(0); j++)
				for (int i = 0; i < map.GetLength(1); i++)
					for (int l = 0; l < map.GetLength(2); l++) m_alpha[y + j, x + i, l] = map[j, i, l];
		}
	}
}
