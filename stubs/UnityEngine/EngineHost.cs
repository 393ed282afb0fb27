// Stand-in for the Unity engine API: the host's side of the engine (scene loading, frames, prefabs, resources, input).
using System.IO;

namespace UnityEngine {
	public static class EngineHost {
		public static float step = 1f / 30;
		public static System.Action sceneLoader;

		public static string dataPath {
			set {
				Application.persistentDataPath = value;
				Directory.CreateDirectory(value);
				PlayerPrefs.Load();
			}
		}

		public static void Seed(int seed) => Random.s_rng = new System.Random(seed);

		// Clears the scene (OnDestroy on every object), then builds the next one with sceneLoader; the
		// objects it makes are woken (Awake, OnEnable) once it returns, as a loaded scene is.
		public static void LoadScene() => Engine.LoadScene();

		public static void Frame() => Engine.Frame();

		// A GameObject kept out of the scene, as a prefab asset is: no messages; whatever is parented to it
		// leaves the scene too. Instantiate makes a scene object of it.
		public static GameObject Prefab(string name) => new GameObject(name, false);

		public static void Register(string path, Object asset) {
			if (asset is Component c) asset = c.gameObject;
			if (asset is GameObject g && g.m_inScene) Engine.SetScene(g, false);
			Resources.s_assets[path] = asset;
		}

		public static void KeyDown(string key) => Input.s_keys.Add(key);
		public static void MouseDelta(float dx, float dy) { Input.s_mouseX += dx; Input.s_mouseY += dy; }
		public static void MouseDown(GameObject target) => Input.s_downOn = target;
		public static void MouseUp(GameObject target) => Input.s_upOn = target;
	}
}
