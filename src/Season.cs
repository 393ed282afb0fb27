/// <summary>
/// The seasons of the year; Weather lets snow fall only in Winter.
/// </summary>
public enum Season {
	Spring, Summer, Autumn, Winter
}
