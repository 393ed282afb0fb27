/// <summary>
/// Flips state before raising OnPress, so handlers already see the new value.
/// </summary>
public class ButtonToggleOption : Button {
	public bool state;

	public override void Press() {
		state = !state;
		base.Press();
	}
}
