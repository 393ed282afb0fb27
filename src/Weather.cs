using UnityEngine;
using System.IO;

public class Weather : MonoBehaviour {
	public static Weather instance { get; private set; }

	public bool isSnowing;
	public bool snowPlague;
	public TOD_Sky Sky;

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
