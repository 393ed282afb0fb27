/*
 * Converts between RGB colours and hue, saturation and value, with alpha carried through
 * unchanged; toRGB reverses what the constructor splits.
 */
using UnityEngine;

/// <summary>
/// A colour as hue (0..360), saturation and value (0..1), keeping its alpha.
/// </summary>
public class Holor {
	public float h, s, v, a;

	public Holor(Color c) {
		float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), d = max - Mathf.Min(c.r, Mathf.Min(c.g, c.b));
		v = max;
		s = max > 0 ? d / max : 0;
		a = c.a;
		// Grey has no hue, so it is set to 0. Otherwise the hue is measured from the largest
		// channel: pure green (0,1,0) gives 60*(0+2)=120.
		if (d == 0) h = 0;
		else if (max == c.r) h = 60 * (((c.g - c.b) / d + 6) % 6);
		else if (max == c.g) h = 60 * ((c.b - c.r) / d + 2);
		else h = 60 * ((c.r - c.g) / d + 4);
	}

	public Color toRGB() {
		// The double modulo wraps any hue, even a negative one or one past 360, into sectors 0..6:
		// -60 gives -1 % 6 = -1, then +6 = 5.
		float hh = ((h / 60) % 6 + 6) % 6, c = v * s, x = c * (1 - Mathf.Abs(hh % 2 - 1)), m = v - c;
		float r = 0, g = 0, b = 0;
		if (hh < 1) { r = c; g = x; }
		else if (hh < 2) { r = x; g = c; }
		else if (hh < 3) { g = c; b = x; }
		else if (hh < 4) { g = x; b = c; }
		else if (hh < 5) { r = x; b = c; }
		else { r = c; b = x; }
		return new Color(r + m, g + m, b + m, a);
	}
}
