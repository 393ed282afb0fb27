using UnityEngine;

/// <summary>
/// Steps through the presets One to Four; MainButton is the control beside it, pressed for it.
/// </summary>
public class ButtonQualityPreset : Button {
	public event System.Action<ButtonQualityPreset> OnChanged;

	public Button MainButton;
	public QualityPreset preset;

	public override void Press() {
		if (MainButton) MainButton.Press();
	}

	public override void Step(int by) {
		preset = (QualityPreset)Mathf.Clamp((int)preset + by, (int)QualityPreset.One, (int)QualityPreset.Four);
		if (OnChanged != null) OnChanged(this);
	}
}
