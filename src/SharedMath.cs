/*
 * Number and time helpers shared by game code. Rounding wraps Unity's Mathf. Now is the network
 * manager's UTC clock, and Today is its date part. GetIso8601WeekOfYear makes .NET's week
 * numbering match ISO 8601.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class SharedMath
{
	public static int CeilToInt(float f)
	{
		return Mathf.CeilToInt(f);
	}

	public static int RoundToInt(float f)
	{
		return Mathf.RoundToInt(f);
	}

	public static int FloorToInt(float f)
	{
		return Mathf.FloorToInt(f);
	}
	
	public static DateTime Now
	{
		// Game time comes from the network manager, not the local clock.
		get { return ClientMetagameNetworkManager.UtcNow; }
	}
	
	public static DateTime Today
	{
		get { return Now.Date; }
	}

	public static int Min(int a, int b) 
	{
		// On a tie, either argument is returned since they are equal.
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
	
	public static int Clamp(int val, int min, int max) 
	{
		// Expects min <= max; otherwise a value below min returns min even though min is above
		// max.
		if(val < min) val = min;
		else if(val > max) val = max;
		return val;				
	}
	
	public static int GetIso8601WeekOfYear(DateTime time)
	{
		// Seriously, .NET???
		// http://stackoverflow.com/questions/11154673/get-the-correct-week-number-of-a-given-date
		DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
		// Monday to Wednesday move three days forward to Thursday to Saturday of the same ISO
		// week. A late-December Monday whose Thursday is in January is then numbered week 1, as
		// ISO 8601 numbers it.
		if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
		{
			time = time.AddDays(3);
		}
		
		// Return the week of our adjusted day
		return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
	}
}
