using System;

public static class TimeUtil
{
	/// <summary>
	/// Gets the date from unixtime.
	/// </summary>
	/// <returns>The date from unixtime.</returns>
	/// <param name="time">Time of unix epoch.</param>
	public static DateTime GetDateFromUnixtime(long time)
	{
		System.DateTime dateTime = GetUnixEpoch();
		// Adds a fixed 9 hours (32400 s). The result does not depend on the device time zone.
		dateTime = dateTime.AddSeconds(time + 9 * 3600);
		return dateTime;
	}

	/// <summary>
	/// Gets the unixtime from date.
	/// </summary>
	/// <returns>The unixtime.</returns>
	/// <param name="date">Date.</param>
	public static long GetUnixtime(DateTime date)
	{
		date = date.ToUniversalTime();
		var span = date - GetUnixEpoch();
		return (long)span.TotalSeconds;
	}

	private static DateTime GetUnixEpoch()
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, 0);
	}

	/// <summary>
	/// Week of the month, with weeks starting on Sunday. For example, if the 1st is a Wednesday
	/// (pos 3), the 5th gives (5+3-1)/7+1 = 2.
	/// </summary>
	public static int GetNThWeek(DateTime date)
	{
		DateTime firstDay = new DateTime(date.Year, date.Month, 1);
		int pos = (int)firstDay.DayOfWeek;
		return ((date.Day + pos - 1) / 7)+1;
	}

	public static int GetNThWeek(long timestamp)
	{
		DateTime date = GetDateFromUnixtime(timestamp);
		return GetNThWeek(date);
	}

	public static long GetOneDay()
	{
		// 86400 seconds.
		return 24 * 60 * 60;
	}
}
