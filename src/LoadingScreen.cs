using UnityEngine;

/// <summary>
/// The start inside the scene. It restores the resolution; with a save it begins loading before any
/// script starts, loads once every script has started (its Start runs last) and ends the load on
/// its second Update, once what the load made has started too; with none, MountainGeneration's
/// intro makes a new mountain.
/// </summary>
public class LoadingScreen : MonoBehaviour {
	public static LoadingScreen instance { get; private set; }

	// Updates left until the load ends.
	int m_loadFrames;

	/// <summary>
	/// Reloads the scene; it deletes nothing itself.
	/// </summary>
	public void Restart() {
		Application.LoadLevel(0);
	}

	void Awake() {
		instance = this;
		SaveGame.RestoreResolution();
		if (SaveGame.CanResume) {
			SaveGame.WillLoad();
			m_loadFrames = 2;
		}
	}

	void Start() {
		if (m_loadFrames > 0) SaveGame.Load();
	}

	void Update() {
		if (m_loadFrames > 0 && --m_loadFrames == 0) SaveGame.EndLoad();
	}

	void OnDestroy() {
		if (instance == this) instance = null;
		// A restart during the load ends it with the scene.
		if (m_loadFrames > 0) SaveGame.EndLoad();
	}
}
