// Stand-in for the Facebook SDK for Unity (Facebook.Unity; not the real library): nobody is signed in;
// logged app events are kept, nothing is sent.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class AppEventName
	{
		public const string AchievedLevel = "AchievedLevel";
	}

	public static class AppEventParameterName
	{
		public const string Level = "Level";
	}

	public static class FB
	{
		public sealed class AppEvent
		{
			public string name;
			public float? valueToSum;
			public Dictionary<string, object> parameters;
		}

		/// <summary>The app events logged so far.</summary>
		public static readonly List<AppEvent> LoggedEvents = new List<AppEvent>();

		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
			LoggedEvents.Add(new AppEvent { name = logEvent, valueToSum = valueToSum, parameters = parameters });
		}
	}
}
