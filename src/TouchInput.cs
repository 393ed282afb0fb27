/*
 * Exposes this component through a static instance, which is cleared when that instance is
 * destroyed.
 */
using UnityEngine;

public class TouchInput : MonoBehaviour {
	public static TouchInput instance { get; private set; }

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
