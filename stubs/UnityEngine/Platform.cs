// Stand-in for the Unity engine's device and Android bridge (not Unity): device facts of this
// machine, and Android Java calls that do nothing on this platform, but the activity's
// moveTaskToBack, which sends the app to the background as a device does (OnApplicationPause(true)).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Headless"; } }

		/// <summary>Stable for this machine: a hash of its name.</summary>
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, true).ToString(); }
	}

	/// <summary>No Java here: calls return the type's default, and a static object field a blank object.</summary>
	public class AndroidJavaObject
	{
		public T Call<T>(string methodName, params object[] args)
		{
			if (methodName == "moveTaskToBack") EnginePlayer.SetPaused(true);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }

		public T GetStatic<T>(string fieldName)
		{
			return typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject() : default(T);
		}
	}
}
