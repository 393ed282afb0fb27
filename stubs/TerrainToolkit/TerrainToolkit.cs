// Stands in for the terrain toolkit asset: noise, erosion and texturing of the Terrain on its GameObject.
using UnityEngine;

namespace TerrainToolkit {
	public delegate void GeneratorProgressDelegate(string title, string display, float percent);

	public class TerrainToolkit : MonoBehaviour {
		public static void dummyGeneratorProgress(string title, string display, float percent) {
		}

		/// <summary>Blends fractal noise into the heights; blend is the weight of the noise.</summary>
		public void PerlinGenerator(int frequency, float amplitude, int octaves, float blend) {
			TerrainData data = GetComponent<Terrain>().terrainData;
			float[,] heights = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight);
			int rows = heights.GetLength(0), cols = heights.GetLength(1);
			float[,] noise = new float[rows, cols].generatePerlin(new Vector2(rows, cols), octaves, frequency, amplitude, dummyGeneratorProgress);
			for (int y = 0; y < rows; y++)
				for (int x = 0; x < cols; x++)
					heights[y, x] = Mathf.Lerp(heights[y, x], noise[y, x], blend);
			data.SetHeights(0, 0, heights);
		}

		/// <summary>Each pass moves half the excess of every cell steeper than minSlope (degrees)
		/// to its lowest neighbour; blendAmount is the weight of the eroded result.</summary>
		public void FastThermalErosion(int iterations, float minSlope, float blendAmount) {
			TerrainData data = GetComponent<Terrain>().terrainData;
			float[,] start = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight);
			float[,] h = (float[,])start.Clone();
			int rows = h.GetLength(0), cols = h.GetLength(1);
			float talus = (float)System.Math.Tan(minSlope * Mathf.Deg2Rad) * data.size.x / (cols - 1) / data.size.y;
			for (int i = 0; i < iterations; i++) {
				for (int y = 0; y < rows; y++) {
					for (int x = 0; x < cols; x++) {
						int ly = y, lx = x;
						if (y > 0 && h[y - 1, x] < h[ly, lx]) { ly = y - 1; lx = x; }
						if (y < rows - 1 && h[y + 1, x] < h[ly, lx]) { ly = y + 1; lx = x; }
						if (x > 0 && h[y, x - 1] < h[ly, lx]) { ly = y; lx = x - 1; }
						if (x < cols - 1 && h[y, x + 1] < h[ly, lx]) { ly = y; lx = x + 1; }
						float excess = h[y, x] - h[ly, lx] - talus;
						if (excess > 0) {
							h[y, x] -= excess / 2;
							h[ly, lx] += excess / 2;
						}
					}
				}
			}
			for (int y = 0; y < rows; y++)
				for (int x = 0; x < cols; x++)
					h[y, x] = Mathf.Lerp(start[y, x], h[y, x], blendAmount);
			data.SetHeights(0, 0, h);
		}

		/// <summary>textures[0] is the cliff, blended in from slopeStops[0] to slopeStops[1] degrees.
		/// The others follow each other by height: each pair of heightStops (0..1) is the
		/// transition from one to the next.</summary>
		public void TextureTerrain(float[] slopeStops, float[] heightStops, Texture2D[] textures) {
			TerrainData data = GetComponent<Terrain>().terrainData;
			SplatPrototype[] splats = new SplatPrototype[textures.Length];
			for (int i = 0; i < splats.Length; i++) {
				splats[i] = new SplatPrototype();
				splats[i].texture = textures[i];
			}
			data.splatPrototypes = splats;

			float[,] h = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight);
			int rows = h.GetLength(0), cols = h.GetLength(1);
			float cell = data.size.x / (cols - 1);
			int aw = data.alphamapWidth, ah = data.alphamapHeight;
			float[,,] maps = new float[ah, aw, textures.Length];
			for (int ay = 0; ay < ah; ay++) {
				for (int ax = 0; ax < aw; ax++) {
					int y = Mathf.RoundToInt((float)ay * (rows - 1) / Mathf.Max(1, ah - 1));
					int x = Mathf.RoundToInt((float)ax * (cols - 1) / Mathf.Max(1, aw - 1));
					float dx = (h[y, Mathf.Min(x + 1, cols - 1)] - h[y, Mathf.Max(x - 1, 0)]) * data.size.y / (2 * cell);
					float dy = (h[Mathf.Min(y + 1, rows - 1), x] - h[Mathf.Max(y - 1, 0), x]) * data.size.y / (2 * cell);
					float slope = Mathf.Atan2(Mathf.Sqrt(dx * dx + dy * dy), 1) * Mathf.Rad2Deg;
					float cliff = Mathf.InverseLerp(slopeStops[0], slopeStops[1], slope);
					float band = 0;
					for (int s = 0; s + 1 < heightStops.Length; s += 2)
						band += Mathf.InverseLerp(heightStops[s], heightStops[s + 1], h[y, x]);
					int below = Mathf.Min((int)band, textures.Length - 2);
					maps[ay, ax, 0] = cliff;
					maps[ay, ax, 1 + below] += (1 - cliff) * (1 - (band - below));
					if (band > below)
						maps[ay, ax, 2 + below] += (1 - cliff) * (band - below);
				}
			}
			data.SetAlphamaps(0, 0, maps);
		}
	}
}
