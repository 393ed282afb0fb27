/// <summary>
/// Tells which property a QualitySettingChanged event refers to, one name for each Quality
/// property.
/// </summary>
public enum QualitySetting {
	Flora, Shadows, Textures, Particles, Bloom, ColorCorrect, SunShafts, AmbientOcclude, Lines, Blur
}
