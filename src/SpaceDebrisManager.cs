using UnityEngine;

public class SpaceDebrisManager : MonoBehaviour {
	public static SpaceDebrisManager instance { get; private set; }

	public bool extinctionInProgress { get; private set; }
	public bool IsLoading { get; private set; }

	public void Save() {
	}

	public void Load() {
	}

	public void AddDebris(SpaceDebris debris) {
	}

	public void DebrisTouched(SpaceDebris debris) {
	}

	public void DebrisReleased(SpaceDebris debris) {
	}

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
