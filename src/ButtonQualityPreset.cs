/// <summary>
/// Steps through the presets One to Four; MainButton is the control beside it.
/// </summary>
public class ButtonQualityPreset : Button {
	public event System.Action<ButtonQualityPreset> OnChanged;

	public Button MainButton;
	public QualityPreset preset;
}
