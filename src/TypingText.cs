using UnityEngine;

/// <summary>
/// Types its text out on screen after initialPause, wrapped to maxWidth.
/// </summary>
public class TypingText : MonoBehaviour {
	public event System.Action TypingComplete;

	public float initialPause;
	public float maxWidth;
	public string text;
	public bool isTyping;
	public Bounds currentBounds;
}
