using System.Collections.Generic;

/// <summary>
/// The analytics funnel: which screen led the player to which action, the first time they take it
/// (business intelligence "first pass" events, one per screen, action, detail and item).
/// </summary>
public static class FunnelEvent
{
	private static readonly HashSet<string> passed = new HashSet<string>();

	/// <summary>
	/// Traces the step once per run; a repeat of the same step is not traced again.
	/// </summary>
	public static void BIEventFirstPass(string screen, string action, string detail, string item)
	{
		string step = screen + "|" + action + "|" + detail + "|" + item;
		if (!passed.Add(step))
			return;
		Dictionary<string, object> properties = new Dictionary<string, object>
		{
			{ "screen", screen },
			{ "action", action },
			{ "detail", detail },
			{ "item", item },
		};
		FunPlus.FunPlusSDK.GetFunPlusRUM().TraceEvent("funnel_first_pass", properties);
	}
}
