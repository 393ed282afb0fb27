/// <summary>
/// Chooses how Lerper moves between values: a straight line or one of the exponential eases.
/// </summary>
public enum EasingType {
	Linear, ExpoEaseIn, ExpoEaseOut, ExpoEaseInOut
}
