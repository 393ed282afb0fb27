// Stands in for the time-of-day sky asset: the date, local time and place of the sky.
public class TOD_CycleParameters {
	public int Year = 2000;
	public int Month = 6;
	public int Day = 21;
	/// <summary>Local time in hours, 0 to 24.</summary>
	public float Hour = 12f;
	public float Latitude = 0f;
	public float Longitude = 0f;
	/// <summary>Offset of local time from UTC, in hours.</summary>
	public float UTC = 0f;
}
