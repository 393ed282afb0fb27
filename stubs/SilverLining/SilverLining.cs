// Stands in for the cloud SDK: its global settings.
public static class SilverLining {
	/// <summary>SDK units per engine unit.</summary>
	public static float unitScale = 1f;
}
