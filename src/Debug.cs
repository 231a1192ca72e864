using System;
using UnityEngine;

/// <summary>
/// The game's own Debug: it shadows UnityEngine.Debug in every file that imports UnityEngine.
/// filterInstance decides whether a line reaches the engine's console. Lines the engine logs as
/// errors come back to LogManager through Application.logMessageReceivedThreaded; every other line
/// is handed to logCallback/logFormatCallback, so LogManager routes each line once.
/// </summary>
public static class Debug
{
	public interface iDebugController
	{
		bool CheckFilter(Enum filter, out Color color);
	}

	public delegate void LogCallback(Enum filter, string stackTrace, object message);
	public delegate void LogFormatCallback(Enum filter, string stackTrace, string format, params object[] args);

	public static iDebugController filterInstance;
	public static LogCallback logCallback;
	public static LogFormatCallback logFormatCallback;

	static bool Printed(Enum filter)
	{
		Color color;
		return filterInstance == null || filterInstance.CheckFilter(filter, out color);
	}

	/// <summary>
	/// An unfiltered line: the controllers read a null filter as white.
	/// </summary>
	public static void Log(object message)
	{
		if (Printed(null))
		{
			UnityEngine.Debug.Log(message);
		}
		if (logCallback != null)
		{
			logCallback(null, null, message);
		}
	}

	public static void LogError(object message)
	{
		if (Printed(LogColor.logError))
		{
			UnityEngine.Debug.LogError(message);
		}
		else if (logCallback != null)
		{
			logCallback(LogColor.logError, null, message);
		}
	}

	public static void LogErrorFormat(string format, params object[] args)
	{
		if (Printed(LogColor.logError))
		{
			UnityEngine.Debug.LogErrorFormat(format, args);
		}
		else if (logFormatCallback != null)
		{
			logFormatCallback(LogColor.logError, null, format, args);
		}
	}

	public static void Assert(bool condition)
	{
		if (!condition)
		{
			LogError("Assertion failed");
		}
	}

	public static void DrawLine(Vector3 start, Vector3 end)
	{
	}
}
