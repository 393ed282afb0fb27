using UnityEngine;

// SpaceDebrisManager with its debris kinds and their prefabs (Resources NAME), and the forcefield.
public static partial class Scene {
	static void Debris() {
		var manager = New("SpaceDebris");
		manager.AddComponent<SpaceDebrisHover>();
		var debris = manager.AddComponent<SpaceDebrisManager>();
		debris.list = new[] {
			DebrisKind("Meteor", Rareness.Common, 4), DebrisKind("Asteroid", Rareness.Uncommon, 8), DebrisKind("Moonlet", Rareness.Rare, 16),
		};
		// A debris every 10 s on average, starting 700 units out, so a minute's run sees impacts.
		debris.Interval = 10;
		debris.Distance = 700;

		// A shell well outside the mountain. Its collider starts disabled so debris reach the mountain;
		// enabling it makes debris burn up on it.
		var field = New("Forcefield");
		var shell = field.AddComponent<MeshCollider>();
		shell.sharedMesh = Sphere("Forcefield", 500, 16);
		shell.enabled = false;
		field.AddComponent<Forcefield>();
	}

	static SpaceDebrisInfo DebrisKind(string name, Rareness rareness, float size) {
		var info = ScriptableObject.CreateInstance<SpaceDebrisInfo>();
		info.name = name;
		info.Rareness = rareness;
		info.ResourceName = name;

		var prefab = EngineHost.Prefab(name);
		var rotate = New("Rotate", prefab.transform);
		var body = New("Body", rotate.transform);
		var mesh = Sphere(name, size, 6);
		Shape(body, mesh, Mat("Debris", new Color(0.3f, 0.25f, 0.2f)));
		body.AddComponent<MeshCollider>().sharedMesh = mesh;
		var trail = New("Trail", prefab.transform).AddComponent<ParticleSystem>();
		var impact = New("Impact", prefab.transform).AddComponent<ParticleSystem>();
		impact.duration = 2;
		prefab.AddComponent<AudioSource>();
		var debris = prefab.AddComponent<SpaceDebris>();
		debris.Rareness = rareness;
		debris.TrailFX = trail;
		debris.ImpactFX = impact;
		debris.RotateThis = rotate.transform;
		EngineHost.Register(name, prefab);
		return info;
	}
}
