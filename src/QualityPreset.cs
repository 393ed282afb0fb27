/// <summary>
/// Quality.Serialize saves this as an int, so reordering it would alter saved presets.
/// </summary>
public enum QualityPreset {
	None, One, Two, Three, Four, Custom
}
