using System;
using System.Globalization;
using UnityEngine;

public static class SharedMath
{
	public static int CeilToInt(float f)
	{
		int val = 0;

		val = Mathf.CeilToInt(f);

		return val;
	}

	public static int RoundToInt(float f)
	{
		int val = 0;

		val = Mathf.RoundToInt(f);

		return val;
	}

	public static int FloorToInt(float f)
	{
		int val = 0;

		val = Mathf.FloorToInt(f);

		return val;
	}
	
	/// <summary>
	/// All date logic in this class reads this clock rather than the machine's local time.
	/// </summary>
	public static DateTime Now
	{
		get { return ClientMetagameNetworkManager.UtcNow; }
	}
	
	public static DateTime Today
	{
		get { return Now.Date; }
	}

	public static int Min(int a, int b) 
	{
		return a > b ? b : a;
	}
	
	public static int Max(int a, int b) 
	{
		return a > b ? a : b;
	}
	
	public static DateTime Max(DateTime a, DateTime b) 
	{
		return a > b ? a : b;
	}
	
	/// <summary>
	/// The min bound is tested first, so when min is greater than max, a low value returns min.
	/// </summary>
	public static int Clamp(int val, int min, int max) 
	{
		if(val < min) val = min;
		else if(val > max) val = max;
		return val;				
	}
	
	public static int GetIso8601WeekOfYear(DateTime time)
	{
		// Seriously, .NET???
		// http://stackoverflow.com/questions/11154673/get-the-correct-week-number-of-a-given-date
		DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
		// Monday to Wednesday move forward three days to Thursday to Saturday. Under the
		// FirstFourDayWeek rule, a year-end Monday that belongs to the next year's week 1 then
		// reports 1 instead of 53.
		if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
		{
			time = time.AddDays(3);
		}
		
		// Return the week of our adjusted day
		return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
	}
}
