using UnityEngine;

/// <summary>
/// The start inside the scene. With a save it begins loading before any script starts, loads once
/// every script has started (its Start runs last) and ends the load on its first Update; with none,
/// MountainGeneration's intro makes a new mountain.
/// </summary>
public class LoadingScreen : MonoBehaviour {
	public static LoadingScreen instance { get; private set; }

	bool m_loading;

	/// <summary>
	/// Reloads the scene; it deletes nothing itself.
	/// </summary>
	public void Restart() {
		Application.LoadLevel(0);
	}

	void Awake() {
		instance = this;
		if (SaveGame.CanResume) {
			SaveGame.WillLoad();
			m_loading = true;
		}
	}

	void Start() {
		if (m_loading) SaveGame.Load();
	}

	void Update() {
		if (!m_loading) return;
		m_loading = false;
		SaveGame.EndLoad();
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
