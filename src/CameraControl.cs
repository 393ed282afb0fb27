using UnityEngine;
using System.IO;

/// <summary>
/// Circles the camera slowly around the mountain, looking at its middle, unless overriden holds it
/// still; Shake jolts it about for a second.
/// </summary>
public class CameraControl : MonoBehaviour {
	const float shakeSeconds = 1f, distance = 450f, height = 150f, degreesPerSecond = 3f;

	public static CameraControl instance { get; private set; }

	// Holds the camera still while true.
	public bool overriden;

	float m_angle;
	float m_shakeAmount;
	float m_shakeLeft;

	public void Shake(float amount) {
		m_shakeAmount = amount;
		m_shakeLeft = shakeSeconds;
	}

	public void Serialize(BinaryWriter writer) {
		writer.Write(m_angle);
	}

	public void Deserialize(BinaryReader reader) {
		m_angle = reader.ReadSingle();
	}

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}

	void Update() {
		if (!overriden) m_angle = (m_angle + degreesPerSecond * Time.deltaTime) % 360f;
		Vector3 position = Quaternion.AngleAxis(m_angle, Vector3.up) * new Vector3(0, height, -distance);
		CoolStuff.isShaking = m_shakeLeft > 0;
		if (CoolStuff.isShaking) {
			m_shakeLeft -= Time.deltaTime;
			position += Random.insideUnitSphere * m_shakeAmount * (m_shakeLeft / shakeSeconds);
		}
		transform.position = position;
		transform.LookAt(new Vector3(0, height / 3, 0));
	}
}
