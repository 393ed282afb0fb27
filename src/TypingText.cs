using UnityEngine;
using System.Text;

/// <summary>
/// Types its text out after initialPause, a character at a time, word-wrapped to maxWidth with a fixed
/// character width; its top-left corner is at its position. Setting text starts typing again.
/// </summary>
public class TypingText : MonoBehaviour {
	const float charWidth = 0.3f, lineHeight = 0.5f, secondsPerChar = 0.04f;

	public event System.Action TypingComplete;

	public float initialPause;
	public float maxWidth;

	string m_text = "", m_wrapped = "";
	float m_elapsed;
	int m_typed;

	public bool isTyping { get; private set; }

	public string text {
		get { return m_text; }
		set {
			m_text = value ?? "";
			m_wrapped = Wrap(m_text);
			m_elapsed = -initialPause;
			m_typed = 0;
			isTyping = m_text.Length > 0;
		}
	}

	/// <summary>
	/// Around the text typed so far.
	/// </summary>
	public Bounds currentBounds {
		get {
			string[] lines = m_wrapped.Substring(0, m_typed).Split('\n');
			int widest = 0;
			foreach (var line in lines) widest = Mathf.Max(widest, line.Length);
			var size = new Vector3(widest * charWidth, lines.Length * lineHeight, 0);
			return new Bounds(transform.position + new Vector3(size.x / 2, -size.y / 2, 0), size);
		}
	}

	string Wrap(string s) {
		int columns = Mathf.Max(1, (int)(maxWidth / charWidth));
		var wrapped = new StringBuilder();
		foreach (var line in s.Split('\n')) {
			if (wrapped.Length > 0) wrapped.Append('\n');
			int column = 0;
			foreach (var word in line.Split(' ')) {
				if (column > 0 && column + 1 + word.Length > columns) { wrapped.Append('\n'); column = 0; }
				else if (column > 0) { wrapped.Append(' '); column++; }
				wrapped.Append(word);
				column += word.Length;
			}
		}
		return wrapped.ToString();
	}

	void Update() {
		if (!isTyping) return;
		m_elapsed += Time.deltaTime;
		m_typed = Mathf.Clamp((int)(m_elapsed / secondsPerChar), 0, m_wrapped.Length);
		if (m_typed < m_wrapped.Length) return;
		isTyping = false;
		if (TypingComplete != null) TypingComplete();
	}
}
