using UnityEngine;

/// <summary>
/// A menu control: its focus item, the items focus moves to from it, and the press it raises.
/// </summary>
public class Button : MonoBehaviour {
	public event System.Action<Button> OnPress;

	public InterfaceItem item { get; private set; }
	public InterfaceItem up, down, left, right;
	public Font font;

	public Button() {
		item = new InterfaceItem(this);
	}

	public virtual void Press() {
		if (OnPress != null) OnPress(this);
	}

	/// <summary>
	/// Left (-1) or right (1) where no neighbour lies that way; plain buttons ignore it.
	/// </summary>
	public virtual void Step(int by) {
	}
}
