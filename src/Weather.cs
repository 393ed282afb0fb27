using UnityEngine;
using System.IO;

/// <summary>
/// Snow falls in winter only, in spells of random length with random gaps between, counted in
/// scaled game seconds. Each winter opens with a spell.
/// </summary>
public class Weather : MonoBehaviour {
	public static Weather instance { get; private set; }

	public TOD_Sky Sky;
	public bool snowPlague;
	public bool isSnowing;

	// Game seconds left of the current spell or gap.
	float m_timeLeft;

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}

	void Update() {
		if (Seasons.instance.current != Season.Winter) {
			isSnowing = false;
			m_timeLeft = 0;
			return;
		}
		m_timeLeft -= Time.deltaTime * Music.timeScale;
		if (m_timeLeft > 0) return;
		isSnowing = !isSnowing;
		m_timeLeft = isSnowing ? Random.Range(60f, 300f) : Random.Range(30f, 180f);
	}

	public void Serialize(BinaryWriter writer) {
		writer.Write(isSnowing);
		writer.Write(m_timeLeft);
	}

	public void Deserialize(BinaryReader reader) {
		isSnowing = reader.ReadBoolean();
		m_timeLeft = reader.ReadSingle();
	}
}
