using UnityEngine;

/// <summary>
/// Hands the engine's mouse messages on this object to whoever listens.
/// </summary>
public class MouseEventForwarding : MonoBehaviour {
	public event System.Action MouseDown;
	public event System.Action MouseUp;

	void OnMouseDown() {
		if (MouseDown != null) MouseDown();
	}

	void OnMouseUp() {
		if (MouseUp != null) MouseUp();
	}
}
