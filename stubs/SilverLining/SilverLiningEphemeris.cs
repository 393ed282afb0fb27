// Stands in for the cloud SDK: where the sun and moon are in the sky.
using System;
using UnityEngine;

public class SilverLiningEphemeris {
	Vector3 m_sun, m_moon;

	public void Update(SilverLiningTime time, SilverLiningLocation location) {
		m_sun = Position(false, time.date, time.utcHour, location.latitude, location.longitude);
		m_moon = Position(true, time.date, time.utcHour, location.latitude, location.longitude);
	}

	/// <summary>Unit direction to the sun, x east, y up, z north.</summary>
	public Vector3 GetSunPositionHorizon() {
		return m_sun;
	}

	/// <summary>Unit direction to the moon, x east, y up, z north.</summary>
	public Vector3 GetMoonPositionHorizon() {
		return m_moon;
	}

	/// <summary>Direction to the sun or moon at utcHour on date, seen from latitude/longitude
	/// (degrees, east positive). Mean ecliptic longitudes of both bodies, no equation of time;
	/// the moon's hour angle lags the sun's by their difference in longitude. Also used by TOD_Sky.</summary>
	internal static Vector3 Position(bool moon, DateTime date, double utcHour, double latitude, double longitude) {
		const double rad = Math.PI / 180;
		double d = (date - new DateTime(2000, 1, 1, 12, 0, 0)).TotalDays + utcHour / 24;
		double sun = 280.46 + 0.9856474 * d;
		double lng = moon ? 218.316 + 13.176396 * d : sun;
		double hourAngle = (15 * (utcHour - 12) + longitude - (lng - sun)) * rad;
		double dec = Math.Asin(Math.Sin(23.44 * rad) * Math.Sin(lng * rad));
		double lat = latitude * rad;
		return new Vector3(
			(float)(-Math.Cos(dec) * Math.Sin(hourAngle)),
			(float)(Math.Sin(dec) * Math.Sin(lat) + Math.Cos(dec) * Math.Cos(lat) * Math.Cos(hourAngle)),
			(float)(Math.Sin(dec) * Math.Cos(lat) - Math.Cos(dec) * Math.Sin(lat) * Math.Cos(hourAngle)));
	}
}
