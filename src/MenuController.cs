using UnityEngine;

/// <summary>
/// Opens and closes the pause menu by the escape key and, while it is open, moves keyboard focus
/// along the items' links by the arrow keys and presses the focused control by return.
/// </summary>
public class MenuController : MonoBehaviour {
	public static InterfaceItem focusedItem;

	public Camera MenuCamera;
	public MenuMain Menu;

	bool isOpen { get { return Menu.state == MenuState.Opening || Menu.state == MenuState.Open; } }

	void Update() {
		if (Input.GetKeyDown("escape")) {
			if (isOpen) Menu.Close();
			else Open();
			return;
		}
		if (!isOpen || focusedItem == null) return;

		Button button = focusedItem.button;
		if (Input.GetKeyDown("return")) button.Press();
		else if (Input.GetKeyDown("up")) Move(button.up, 0);
		else if (Input.GetKeyDown("down")) Move(button.down, 0);
		else if (Input.GetKeyDown("left")) Move(button.left, -1);
		else if (Input.GetKeyDown("right")) Move(button.right, 1);
	}

	// Sideways with no neighbour that way, the control steps its value instead.
	void Move(InterfaceItem to, int step) {
		if (to != null) focusedItem = to;
		else if (step != 0) focusedItem.button.Step(step);
	}

	void Open() {
		Menu.Open();
		focusedItem = Menu.firstItem;
	}

	public void ApplicationGainedFocus() {
	}

	/// <summary>
	/// Pauses the game by opening the menu while the player is away.
	/// </summary>
	public void ApplicationLostFocus() {
		if (!isOpen) Open();
	}
}
