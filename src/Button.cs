using UnityEngine;

/// <summary>
/// A menu control: its focus item, the items focus moves to from it, and the press it raises.
/// </summary>
public class Button : MonoBehaviour {
	public event System.Action<Button> OnPress;

	public InterfaceItem item;
	public InterfaceItem up, down, left, right;
	public Font font;
}
