using UnityEngine;

/// <summary>
/// Opens and closes the pause menu and moves keyboard focus between its items.
/// </summary>
public class MenuController : MonoBehaviour {
	public static InterfaceItem focusedItem;

	public Camera MenuCamera;

	public void ApplicationGainedFocus() {
	}

	public void ApplicationLostFocus() {
	}
}
