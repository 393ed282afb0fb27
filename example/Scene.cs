/*
 * Build runs the part builders in a fixed order, and each one creates its objects through New. Art
 * goes first so its meshes, height textures and materials are registered before any other part is
 * made. Mountain returns its mangler so that the FloraManager from Flora can be hung on it.
 */
using UnityEngine;

/// <summary>
/// The scene the engine would load, built in code: every object, component and inspector value the
/// game's scripts read. Objects start in the order they are made: EventManager first, LoadingScreen
/// last.
/// </summary>
public static partial class Scene {
	public static void Build() {
		Art();
		New("EventManager").AddComponent<EventManager>();
		// The curve rises linearly from 0 at time 0 to 4 at time 1.
		New("Seasons").AddComponent<Seasons>().SeasonCurve = AnimationCurve.Linear(0, 0, 1, 4);
		Sky();
		var mountain = Mountain();
		// Flora must run after Mountain, because its manager is assigned to the mangler returned
		// above.
		mountain.FloraManager = Flora();
		Debris();

		var sound = New("MountainSound");
		sound.AddComponent<AudioSource>();
		var sounds = sound.AddComponent<MountainSound>();
		// Clip lengths are seconds × 22050 mono samples, so "Impact1" gets 44100 samples.
		sounds.SpaceDebrisImpacts = new[] { Clip("Impact1", 2), Clip("Impact2", 3) };
		sounds.TreeRustles = new[] { Clip("Rustle1", 4), Clip("Rustle2", 5) };

		// At angle 0, CameraControl puts the camera at height 150 and 450 back, which is this same
		// position.
		var camera = New("Main Camera", null, new Vector3(0, 150, -450));
		// Reaches past the 2500-radius atmosphere sphere around the origin.
		camera.AddComponent<Camera>().farClipPlane = 5000;
		camera.AddComponent<CameraControl>();

		Menu();
		CoverArt();
		New("LoadingScreen").AddComponent<LoadingScreen>();
	}

	static GameObject New(string name, Transform parent = null, Vector3 localPosition = default) {
		var g = new GameObject(name);
		// A null parent keeps the object at the scene root, so localPosition is its world
		// position.
		g.transform.parent = parent;
		g.transform.localPosition = localPosition;
		return g;
	}

	static AudioClip Clip(string name, float seconds) {
		return AudioClip.Create(name, (int)(seconds * 22050), 1, 22050, false);
	}

	static MountainMeshMangler Mountain() {
		var g = New("Mountain");
		var filter = g.AddComponent<MeshFilter>();
		g.AddComponent<MeshRenderer>().sharedMaterial = Mat("Mountain", Color.white);
		g.AddComponent<MeshCollider>();

		// Looks straight down on the whole mountain; a blank render reads as height 1, slope 0.
		var cameraObject = New("Heightmap Camera", null, new Vector3(0, top, 0));
		cameraObject.transform.rotation = Quaternion.Euler(90, 0, 0);
		var camera = cameraObject.AddComponent<Camera>();
		camera.enabled = false;
		camera.orthographic = true;
		// Half of the 300-unit width, so the view spans exactly the template from rim to rim; the
		// camera sits at `top`, the template's peak height.
		camera.orthographicSize = width / 2;
		camera.backgroundColor = Color.white;

		var m = g.AddComponent<MountainMeshMangler>();
		// These names leave out the "Mountain/" prefix that Art registered them under.
		m.Templates = new[] { "Template" };
		m.MountainTop = filter;
		m.MountainTopHeights = "TopHeights";
		m.MountainBottomHeights = "BottomHeights";
		var rock = new Color(0.45f, 0.42f, 0.4f);
		m.ColorGradient = Grad(new Color(0.2f, 0.35f, 0.15f), new Color(0.3f, 0.4f, 0.2f), rock, Color.white);
		m.ColorGradient2 = Grad(new Color(0.35f, 0.3f, 0.2f), new Color(0.3f, 0.45f, 0.2f), rock, Color.white);
		m.ColorGradient3 = Grad(new Color(0.15f, 0.3f, 0.2f), rock, new Color(0.6f, 0.6f, 0.65f), Color.white);
		m.ColorGradient4 = Grad(new Color(0.4f, 0.35f, 0.25f), rock, Color.white);
		// The pairs are (time, value): 0 at both ends and 0.5 at the middle.
		m.PerlinBlendFirst = Curve(0, 0, 0.5f, 0.5f, 1, 0);
		m.PerlinBlendSecond = Curve(0, 0, 0.5f, 0.3f, 1, 0);
		// A single key gives a constant 10 at every time.
		m.HueVariation = Curve(0, 10);
		m.HueContrast = Curve(0, 0.5f);
		m.SaturationVartiation = Curve(0, 0.1f);
		m.SaturationContrast = Curve(0, 1);
		m.ValueVariation = Curve(0, 0.1f);
		m.ValueContrast = Curve(0, 0.5f);
		// Both snow lines lie below the template's peak height of 100.
		m.HighestSnowLine = 90;
		m.LowestSnowLine = 40;
		// The intro's Generate starts the mangling; the scene does not.
		m.AnimateMangling = true;
		m.HeightmapCamera = cameraObject.AddComponent<HeightmapCamera>();
		m.HeightMapMaterial = Mat("HeightMap", Color.white);
		return m;
	}
}
