using UnityEngine;

public class LoadingScreen : MonoBehaviour {
	public static LoadingScreen instance { get; private set; }

	public void Restart() {
	}

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
