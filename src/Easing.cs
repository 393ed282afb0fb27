using System;

namespace Easing {
	/// <summary>
	/// Penner's exponential easing over time t of duration d, from b by change c.
	/// </summary>
	public static class Expo {
		public static float easeIn(float t, float b, float c, float d) {
			return t == 0 ? b : c * (float)Math.Pow(2, 10 * (t / d - 1)) + b;
		}

		public static float easeOut(float t, float b, float c, float d) {
			return t == d ? b + c : c * (-(float)Math.Pow(2, -10 * t / d) + 1) + b;
		}

		public static float easeInOut(float t, float b, float c, float d) {
			if (t == 0) return b;
			if (t == d) return b + c;
			t /= d / 2;
			if (t < 1) return c / 2 * (float)Math.Pow(2, 10 * (t - 1)) + b;
			return c / 2 * (-(float)Math.Pow(2, -10 * (t - 1)) + 2) + b;
		}
	}
}
