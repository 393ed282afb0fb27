// Stands in for the cloud SDK: a date and local time.
using System;

public class SilverLiningTime {
	internal DateTime date = new DateTime(2000, 1, 1);
	internal double utcHour;

	public void SetDate(int year, int month, int day) {
		date = new DateTime(year, month, day);
	}

	public void SetTime(int hour, int minute, double second, double utcOffset, bool dst) {
		utcHour = hour + minute / 60.0 + second / 3600.0 - utcOffset - (dst ? 1 : 0);
	}
}
