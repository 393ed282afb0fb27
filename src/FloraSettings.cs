/// <summary>
/// A flora limit for each quality level.
/// </summary>
[System.Serializable]
public class FloraSettings {
	public int Low, Medium, High;
}
