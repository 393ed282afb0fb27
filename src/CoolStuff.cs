using UnityEngine;

public static class CoolStuff {
	/// <summary>
	/// Set by CameraControl while the camera shakes.
	/// </summary>
	public static bool isShaking;

	public static float Map(float v, float inMin, float inMax, float outMin, float outMax) {
		return outMin + (v - inMin) * (outMax - outMin) / (inMax - inMin);
	}

	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
		return a + (b - a) * Mathf.Clamp01(t);
	}

	public static T Any<T>(this T[] a) {
		return a[Random.Range(0, a.Length)];
	}

	public static void Shuffle<T>(T[] a) {
		for (int i = a.Length - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			T t = a[i];
			a[i] = a[j];
			a[j] = t;
		}
	}

	public static Vector3 Constrain(Bounds b, Vector3 p) {
		return new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z));
	}

	public static void SetColor(Renderer renderer, Color color) {
		renderer.material.color = color;
	}

	/// <summary>
	/// Fractal noise in 0..1 at a cell of a 512-cell grid: frequency cycles across it at the first
	/// octave, each further octave at twice the frequency and amplitude times the weight.
	/// </summary>
	public static float getPerlin(int x, int y, int octaves, int frequency, float amplitude) {
		float sum = 0, total = 0, weight = 1, f = frequency / 512f;
		for (int o = 0; o < octaves; o++) {
			sum += Mathf.PerlinNoise(x * f, y * f) * weight;
			total += weight;
			weight *= amplitude;
			f *= 2;
		}
		return sum / total;
	}
}
