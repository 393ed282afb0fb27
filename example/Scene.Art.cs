using UnityEngine;

// Placeholder art made in code: the mountain template and its height textures, materials for every
// texture quality, a sphere mesh for everything round, plain textures.
public static partial class Scene {
	const int grid = 33;
	const float width = 300, top = 100, depth = 80;

	static Material Mat(string name, Color color) {
		var m = new Material(Shader.Find("Diffuse")) { name = name };
		m.color = color;
		return m;
	}

	static Texture2D Plain(Color color) {
		var t = new Texture2D(2, 2);
		t.SetPixels(new[] { color, color, color, color });
		return t;
	}

	static Gradient Grad(params Color[] colors) {
		var keys = new GradientColorKey[colors.Length];
		for (int i = 0; i < keys.Length; i++) keys[i] = new GradientColorKey(colors[i], i / (keys.Length - 1f));
		var g = new Gradient();
		g.SetKeys(keys, new[] { new GradientAlphaKey(1, 0) });
		return g;
	}

	static AnimationCurve Curve(params float[] timeValues) {
		var keys = new Keyframe[timeValues.Length / 2];
		for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timeValues[i * 2], timeValues[i * 2 + 1]);
		return new AnimationCurve(keys);
	}

	static MeshRenderer Shape(GameObject g, Mesh mesh, Material material) {
		g.AddComponent<MeshFilter>().sharedMesh = mesh;
		var r = g.AddComponent<MeshRenderer>();
		r.sharedMaterial = material;
		return r;
	}

	static SkinnedMeshRenderer Skin(GameObject g, Mesh mesh, Material material) {
		var r = g.AddComponent<SkinnedMeshRenderer>();
		r.sharedMesh = mesh;
		r.sharedMaterial = material;
		return r;
	}

	// A sphere of n by n quads whose faces point outward.
	static Mesh Sphere(string name, float radius, int n) {
		var v = new Vector3[(n + 1) * (n + 1)];
		var tris = new int[n * n * 6];
		for (int j = 0, k = 0; j <= n; j++)
			for (int i = 0; i <= n; i++) {
				float theta = Mathf.PI * j / n, phi = 2 * Mathf.PI * i / n;
				v[i + j * (n + 1)] = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)) * radius;
				if (i == n || j == n) continue;
				int a = i + j * (n + 1), b = a + 1, c = a + n + 1, d = c + 1;
				foreach (var x in new[] { a, b, c, b, d, c }) tris[k++] = x;
			}
		var mesh = new Mesh { name = name };
		mesh.vertices = v;
		mesh.triangles = tris;
		mesh.RecalculateNormals();
		return mesh;
	}

	static float Dome(float x, float z) {
		return Mathf.Max(0, 1 - x * x - z * z);
	}

	static void Art() {
		// The template: a grid over width by width centred at the origin, its top rising to `top` and
		// its underside sinking to `depth` below 0, both 0 at the rim. Cross(b - a, c - a) of a top
		// triangle points up and of an underside one down.
		int n = grid * grid;
		var v = new Vector3[n * 2];
		var uv = new Vector2[n * 2];
		var tris = new int[(grid - 1) * (grid - 1) * 12];
		Texture2D topHeights = new Texture2D(grid, grid), bottomHeights = new Texture2D(grid, grid);
		for (int j = 0, k = 0; j < grid; j++)
			for (int i = 0; i < grid; i++) {
				float u = i / (grid - 1f), w = j / (grid - 1f), d = Dome(u * 2 - 1, w * 2 - 1);
				v[i + j * grid] = new Vector3((u - 0.5f) * width, top * d, (w - 0.5f) * width);
				v[n + i + j * grid] = new Vector3((u - 0.5f) * width, -depth * d, (w - 0.5f) * width);
				uv[i + j * grid] = uv[n + i + j * grid] = new Vector2(u, w);
				topHeights.SetPixel(i, j, new Color(d, d, d));
				bottomHeights.SetPixel(i, j, new Color(d * depth / top, d * depth / top, d * depth / top));
				if (i == grid - 1 || j == grid - 1) continue;
				int a = i + j * grid, b = a + grid, c = a + 1, e = b + 1;
				foreach (var x in new[] { a, b, c, c, b, e, n + a, n + c, n + b, n + c, n + e, n + b }) tris[k++] = x;
			}
		var template = new Mesh { name = "Template" };
		template.vertices = v;
		template.triangles = tris;
		template.uv = uv;
		template.RecalculateNormals();
		EngineHost.Register("Mountain/Template", template);
		EngineHost.Register("Mountain/TopHeights", topHeights);
		EngineHost.Register("Mountain/BottomHeights", bottomHeights);

		// TextureQualityHandler loads folder + material name + "_" + level.
		var materials = new[] {
			("Mountain/", "Mountain", Color.white), ("Rocks/", "Rock", new Color(0.5f, 0.48f, 0.45f)),
			("FloraMaterials/", "Pine", new Color(0.1f, 0.35f, 0.15f)), ("FloraMaterials/", "Leaf", new Color(0.3f, 0.55f, 0.2f)),
			("FloraMaterials/", "Grass", new Color(0.45f, 0.6f, 0.25f)), ("FloraMaterials/", "Flower", new Color(0.8f, 0.4f, 0.6f)),
		};
		foreach (var (folder, name, color) in materials)
			foreach (QualityLevel level in System.Enum.GetValues(typeof(QualityLevel)))
				EngineHost.Register(folder + name + "_" + level, Mat(name + "_" + level, color));
	}
}
