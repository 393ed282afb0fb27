// Stands in for the terrain toolkit asset: its fractal perlin noise generator for plain arrays.
using UnityEngine;

namespace TerrainToolkit {
	public static class PerlinExtensions {
		/// <summary>Fills heightMap[0..size.x, 0..size.y] with octaves of perlin noise, frequency
		/// cells across at the first octave, doubling in frequency and halving in weight per octave,
		/// stretched to 0..1 and scaled by amplitude (clamped to 0..1). A random offset makes every
		/// call differ.</summary>
		public static float[,] generatePerlin(this float[,] heightMap, Vector2 arraySize, int octaves, int frequency, float amplitude, GeneratorProgressDelegate progress) {
			int w = (int)arraySize.x, h = (int)arraySize.y;
			float ox = Random.Range(0f, 1000f), oy = Random.Range(0f, 1000f);
			float min = float.MaxValue, max = float.MinValue;
			for (int x = 0; x < w; x++) {
				for (int y = 0; y < h; y++) {
					float sum = 0, weight = 1, f = frequency;
					for (int o = 0; o < octaves; o++, weight /= 2, f *= 2)
						sum += weight * Mathf.PerlinNoise(ox + o * 31.7f + f * x / w, oy + o * 17.3f + f * y / h);
					heightMap[x, y] = sum;
					min = Mathf.Min(min, sum);
					max = Mathf.Max(max, sum);
				}
				progress("Perlin Generator", "Generating noise", (float)(x + 1) / w);
			}
			for (int x = 0; x < w; x++)
				for (int y = 0; y < h; y++)
					heightMap[x, y] = max > min ? Mathf.Clamp01(amplitude * (heightMap[x, y] - min) / (max - min)) : 0;
			return heightMap;
		}
	}
}
