public class ButtonToggleOption : Button {
	public bool state;
}
