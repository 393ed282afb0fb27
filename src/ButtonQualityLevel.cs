/*
 * Steps its level by the given amount, clamped to Low through High, and raises OnChanged even when
 * the clamp leaves the level unchanged.
 */
using UnityEngine;

public class ButtonQualityLevel : Button {
	public event System.Action<ButtonQualityLevel> OnChanged;

	public QualityLevel level;

	public override void Step(int by) {
		level = (QualityLevel)Mathf.Clamp((int)level + by, (int)QualityLevel.Low, (int)QualityLevel.High);
		if (OnChanged != null) OnChanged(this);
	}
}
