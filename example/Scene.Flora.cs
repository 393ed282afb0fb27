/*
 * Makes the Flora object and its FloraManager, fills the manager's rock, tree and plant tables
 * with prefab names, then builds and registers a prefab for each name. Rock prefabs go under
 * "Rocks/", trees under "Trees/" and plants under "Plants/", each under the exact name the tables
 * list. The names set on the manager and the names passed to Rock, Tree, Plant and the float-ring
 * loop must stay in step.
 */
using UnityEngine;

// FloraManager's settings and the rock, tree and plant prefabs it places (Resources Rocks/, Trees/, Plants/).
public static partial class Scene {
	static FloraManager Flora() {
		var g = New("Flora");
		var flora = g.AddComponent<FloraManager>();
		flora.GridSize = 15;
		var dummy = New("DummyRock", g.transform);
		Shape(New("Mesh", dummy.transform), Sphere("DummyRock", 1, 4), Mat("Rock", Color.gray));
		// The dummy's renderer sits on a child named Mesh, the same layout Rock gives every rock
		// prefab.
		flora.DummyRock = dummy.AddComponent<SweetRock>();

		// Every type in these tables spans heights 0 to 1 with MaxSlope 1, so the types differ
		// only by breed and prefab.
		flora.RockTypes = new[] { new RockType { MaxSlope = 1, RockLineMinHeight = 0, RockLineMaxHeight = 1, Prefabs = new[] { "Boulder", "Stone" } } };
		flora.SubRocks = new[] { "Underrock" };
		flora.FloatRocks = new[] { "FloatRocksA", "FloatRocksB" };
		flora.TreeTypes = new[] {
			new TreeType { Breed = TreeBreed.Evergreen, MaxSlope = 1, TreeLineMinHeight = 0, TreeLineMaxHeight = 1, Prefabs = new[] { "TreePine" } },
			new TreeType { Breed = TreeBreed.Leafy, MaxSlope = 1, TreeLineMinHeight = 0, TreeLineMaxHeight = 1, Prefabs = new[] { "TreeLeafy" } },
		};
		// The mobile caps are half the desktop caps at every level, for example 300 against 150 at
		// High.
		flora.TreeMaxAllowedDesktop = new FloraSettings { Low = 40, Medium = 200, High = 300 };
		flora.TreeMaxAllowedMobile = new FloraSettings { Low = 20, Medium = 100, High = 150 };
		flora.PlantTypes = new[] {
			new PlantType { Breed = PlantBreed.Grass, ChanceToSee = 0.6f, MaxSlope = 1, PlantLineMinHeight = 0, PlantLineMaxHeight = 1, Prefabs = new[] { "PlantGrass" } },
			new PlantType { Breed = PlantBreed.Flower, ChanceToSee = 1, MaxSlope = 1, PlantLineMinHeight = 0, PlantLineMaxHeight = 1, Prefabs = new[] { "PlantFlower" } },
		};
		flora.PlantMaxAllowed = new FloraSettings { Low = 30, Medium = 200, High = 300 };

		Rock("Boulder", 1.2f);
		Rock("Stone", 0.8f);
		Rock("Underrock", 1.5f);
		// k = 0 builds FloatRocksA and k = 1 builds FloatRocksB, as named in flora.FloatRocks.
		for (int k = 0; k < 2; k++) {
			// Rocks floating in a ring around the mountain.
			var ring = EngineHost.Prefab(flora.FloatRocks[k]);
			for (int i = 0; i < 5; i++) {
				// Five stones sit 72° apart on a radius of 220. Ring B is turned k/10 of a turn
				// (36°), so its stones fall halfway between ring A's, and it sits 20 higher (80
				// against 60).
				float angle = (i / 5f + k / 10f) * 2 * Mathf.PI;
				var floater = New("RockFloat" + i, ring.transform, new Vector3(Mathf.Cos(angle) * 220, 60 + 20 * k, Mathf.Sin(angle) * 220));
				Shape(New("Mesh", floater.transform), Sphere("RockFloat", 6, 4), Mat("Rock", Color.gray));
			}
			// A SweetRock, so the static save keeps the ring.
			ring.AddComponent<SweetRock>();
			EngineHost.Register("Rocks/" + flora.FloatRocks[k], ring);
		}

		Tree("TreePine", TreeBreed.Evergreen, "Pine");
		Tree("TreeLeafy", TreeBreed.Leafy, "Leaf");
		// Grass clumps 1 to 3 and the flower 0 to 0, both spread between 60° and 120°.
		Plant("PlantGrass", PlantBreed.Grass, "Grass", 1, 3);
		Plant("PlantFlower", PlantBreed.Flower, "Flower", 0, 0);
		return flora;
	}

	// A SweetRock whose renderer is on a child, as SweetRock grows that child in.
	static void Rock(string name, float size) {
		var prefab = EngineHost.Prefab(name);
		// The sphere radius is 3 × size: 3.6 for Boulder, 2.4 for Stone, 4.5 for Underrock.
		Shape(New("Mesh", prefab.transform), Sphere(name, 3 * size, 5), Mat("Rock", Color.gray));
		prefab.AddComponent<SweetRock>();
		EngineHost.Register("Rocks/" + name, prefab);
	}

	static void Tree(string name, TreeBreed breed, string material) {
		var prefab = EngineHost.Prefab(name);
		// Raised by 6, the sphere's own radius, so the tree's lowest point rests on the prefab's
		// origin.
		var mesh = New("Mesh", prefab.transform, new Vector3(0, 6, 0));
		var tree = prefab.AddComponent<SweetTree>();
		prefab.AddComponent<AudioSource>();
		tree.Breed = breed;
		// The skinned renderer on the raised child is what the tree component gets.
		tree.Tree = Skin(mesh, Sphere(name, 6, 6), Mat(material, Color.white));
		tree.LeafCurve = AnimationCurve.Linear(0, 0, 1, 1);
		EngineHost.Register("Trees/" + name, prefab);
	}

	static void Plant(string name, PlantBreed breed, string material, int minClump, int maxClump) {
		var prefab = EngineHost.Prefab(name);
		var mesh = New("Mesh", prefab.transform, new Vector3(0, 1, 0));
		Skin(mesh, Sphere(name, 1.5f, 4), Mat(material, Color.white));
		var plant = prefab.AddComponent<SweetPlant>();
		plant.Breed = breed;
		plant.MinClump = minClump;
		plant.MaxClump = maxClump;
		plant.MinClumpAngle = 60;
		plant.MaxClumpAngle = 120;
		EngineHost.Register("Plants/" + name, prefab);
	}
}
