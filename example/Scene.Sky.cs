using UnityEngine;

// Weather, the sky and its clouds; the terrain generator and the cover-art history.
public static partial class Scene {
	static void Sky() {
		var g = New("Sky");
		var sky = g.AddComponent<TOD_Sky>();
		sky.Cycle.Latitude = 46;
		sky.Cycle.Longitude = 8;
		var atmosphere = New("Atmosphere", g.transform);
		sky.Components.AtmosphereRenderer = Shape(atmosphere, Sphere("Atmosphere", 2500, 8), Mat("Atmosphere", new Color(0.5f, 0.7f, 1f)));
		g.AddComponent<SilverLiningWithTOD>().sky = sky;
		New("Weather").AddComponent<Weather>().Sky = sky;
	}

	static void CoverArt() {
		// Away from the mountain: heights from a radial gradient, edges flattened by a mask. The generator
		// samples the mask at x / width, so its black border is two pixels wide to reach every edge height.
		var g = New("Terrain", null, new Vector3(3000, 0, 0));
		var data = new TerrainData();
		data.heightmapResolution = grid;
		data.alphamapResolution = 16;
		g.AddComponent<Terrain>().terrainData = data;
		g.AddComponent<TerrainToolkit.TerrainToolkit>();
		Texture2D mountainBase = new Texture2D(grid, grid), flattenEdges = new Texture2D(grid, grid);
		for (int j = 0; j < grid; j++)
			for (int i = 0; i < grid; i++) {
				float d = Dome(i * 2f / (grid - 1) - 1, j * 2f / (grid - 1) - 1);
				bool edge = Mathf.Min(Mathf.Min(i, j), grid - 1 - Mathf.Max(i, j)) < 2;
				mountainBase.SetPixel(i, j, new Color(d, d, d));
				flattenEdges.SetPixel(i, j, edge ? Color.black : Color.white);
			}
		var generator = g.AddComponent<MountainGenerator>();
		generator.MountainBase = mountainBase;
		generator.FlattenEdges = flattenEdges;
		generator.cliffTexture = Plain(Color.gray);
		generator.sandTexture = Plain(new Color(0.8f, 0.7f, 0.5f));
		generator.grassTexture = Plain(new Color(0.3f, 0.5f, 0.2f));
		generator.rockTexture = Plain(new Color(0.45f, 0.42f, 0.4f));

		var history = New("CoverArtHistory");
		history.AddComponent<MeshRenderer>().sharedMaterial = Mat("CoverArtHistory", Color.white);
		history.AddComponent<DynamicText>();
		history.AddComponent<CoverArtActionHistory>();
	}
}
