/// <summary>
/// What menu focus moves between: a control, whose up/down/left/right name its neighbours.
/// </summary>
public class InterfaceItem {
	public readonly Button button;

	public InterfaceItem(Button button) {
		this.button = button;
	}
}
