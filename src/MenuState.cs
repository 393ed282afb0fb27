/// <summary>
/// The phases of the pause menu; MenuController counts Opening and Open as open.
/// </summary>
public enum MenuState {
	Closed, Opening, Open, Closing
}
