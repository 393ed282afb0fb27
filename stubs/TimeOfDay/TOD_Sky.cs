// Stands in for the time-of-day sky asset: a day cycle with the sun and moon.
using System;
using UnityEngine;

public class TOD_Sky : MonoBehaviour {
	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_Components Components = new TOD_Components();
	/// <summary>Game hours that pass per second of game time.</summary>
	const float HoursPerSecond = 1f / 60f;
	public Color MoonColor = new Color(0.5f, 0.55f, 0.7f);

	public bool IsDay { get { return Direction(false).y > 0; } }

	/// <summary>White with the sun high, reddening toward the horizon.</summary>
	public Color SunColor { get { return Color.Lerp(new Color(1f, 0.45f, 0.2f), Color.white, Mathf.Clamp01(Direction(false).y * 3)); } }

	void Update() {
		Cycle.Hour += HoursPerSecond * Time.deltaTime;
		DateTime date = new DateTime(Cycle.Year, Cycle.Month, Cycle.Day);
		for (; Cycle.Hour >= 24; Cycle.Hour -= 24)
			date = date.AddDays(1);
		Cycle.Year = date.Year;
		Cycle.Month = date.Month;
		Cycle.Day = date.Day;
	}

	public Color GetSunOrMoonColor() {
		return IsDay ? SunColor : MoonColor;
	}

	/// <summary>Unit direction to the sun by day, else to the moon; x east, y up, z north.</summary>
	public Vector3 GetSunOrMoonPosition() {
		return Direction(!IsDay);
	}

	Vector3 Direction(bool moon) {
		return SilverLiningEphemeris.Position(moon, new DateTime(Cycle.Year, Cycle.Month, Cycle.Day), Cycle.Hour - Cycle.UTC, Cycle.Latitude, Cycle.Longitude);
	}
}
