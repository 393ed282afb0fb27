/// <summary>
/// Kept as an int in PlayerPrefs, so the order must not change: a missing key reads as Small.
/// </summary>
public enum GameResolution {
	Small, Medium, Large, Wide, Oculus
}
