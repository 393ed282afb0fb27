using UnityEngine;
using System.IO;

public class CameraControl : MonoBehaviour {
	public static CameraControl instance { get; private set; }

	// Holds the camera still while true.
	public bool overriden;

	public void Shake(float amount) {
	}

	public void Serialize(BinaryWriter writer) {
	}

	public void Deserialize(BinaryReader reader) {
	}

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
