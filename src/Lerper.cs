using UnityEngine;

/// <summary>
/// Eases a value from one number to another over a duration. Before any Begin it is done with
/// value 0; once done its value is exactly the end.
/// </summary>
public class Lerper {
	public EasingType easing;
	public float from, to, duration, elapsed;

	public Lerper() {}

	public Lerper(EasingType type) {
		easing = type;
	}

	public bool done { get { return elapsed >= duration; } }

	public float value {
		get {
			if (done) return to;
			float t = elapsed / duration, c = to - from;
			switch (easing) {
			case EasingType.ExpoEaseIn: return Easing.Expo.easeIn(t, from, c, 1);
			case EasingType.ExpoEaseOut: return Easing.Expo.easeOut(t, from, c, 1);
			case EasingType.ExpoEaseInOut: return Easing.Expo.easeInOut(t, from, c, 1);
			}
			return from + c * t;
		}
	}

	public void Begin(float from, float to, float duration) {
		this.from = from;
		this.to = to;
		this.duration = duration;
		elapsed = 0;
	}

	public void Update() {
		if (!done) elapsed += Time.deltaTime;
	}

	public void UpdateUnscaled() {
		if (!done) elapsed += Time.unscaledDeltaTime;
	}

	public static explicit operator float(Lerper lerper) {
		return lerper.value;
	}
}
