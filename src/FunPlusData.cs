/*
 * Sends match and payment analytics through the FunPlus RUM tracer, each as an event name plus a
 * dictionary of named properties. Callers reach it through a shared instance made on first use.
 * Match end and match suspend send the same property layout through TraceMatch and differ only in
 * event name. Payment builds its own property set.
 */
using System.Collections.Generic;
using FunPlus;

/// <summary>
/// The game's analytics events, traced through the FunPlus RUM tracer.
/// </summary>
public class FunPlusData
{
	private static FunPlusData _instance;

	/// <summary>
	/// Creates the instance on the first call and returns that same instance on every later call.
	/// </summary>
	public static FunPlusData GetInstance()
	{
		if (_instance == null)
		{
			_instance = new FunPlusData();
		}
		return _instance;
	}

	public void TraceMatchEnd(string matchId, string mode, bool joinedMidMatch, float networkTimeoutSeconds, int networkTimeoutCount,
		bool isInParty, float avgFPS, float avgLag, float loadTime, float matchmakingTime, bool isStandalone)
	{
		TraceMatch("match_end", matchId, mode, joinedMidMatch, networkTimeoutSeconds, networkTimeoutCount, isInParty, avgFPS, avgLag, loadTime, matchmakingTime, isStandalone);
	}

	/// <summary>
	/// Same arguments and keys as TraceMatchEnd; only the event name differs.
	/// </summary>
	public void TraceMatchSuspend(string matchId, string mode, bool joinedMidMatch, float networkTimeoutSeconds, int networkTimeoutCount,
		bool isInParty, float avgFPS, float avgLag, float loadTime, float matchmakingTime, bool isStandalone)
	{
		TraceMatch("match_suspend", matchId, mode, joinedMidMatch, networkTimeoutSeconds, networkTimeoutCount, isInParty, avgFPS, avgLag, loadTime, matchmakingTime, isStandalone);
	}

	/// <summary>
	/// amount goes out as a double, while item_amount is sent as the string it was given.
	/// </summary>
	public void TracePayment(double amount, string currency, string productId, string productName, string productType, string transactionId, string paymentProcessor, string itemAmount, string item)
	{
		FunPlusSDK.GetFunPlusRUM().TraceEvent("payment", new Dictionary<string, object>
		{
			{ "amount", amount }, { "currency", currency }, { "product_id", productId }, { "product_name", productName },
			{ "product_type", productType }, { "transaction_id", transactionId }, { "payment_processor", paymentProcessor },
			{ "item_amount", itemAmount }, { "item", item },
		});
	}

	/// <summary>
	/// The dictionary keys are the property names the tracer receives, so renaming one changes the
	/// event for whatever reads it.
	/// </summary>
	void TraceMatch(string eventName, string matchId, string mode, bool joinedMidMatch, float networkTimeoutSeconds, int networkTimeoutCount,
		bool isInParty, float avgFPS, float avgLag, float loadTime, float matchmakingTime, bool isStandalone)
	{
		FunPlusSDK.GetFunPlusRUM().TraceEvent(eventName, new Dictionary<string, object>
		{
			{ "match_id", matchId }, { "mode", mode }, { "joined_mid_match", joinedMidMatch },
			{ "network_timeout_seconds", networkTimeoutSeconds }, { "network_timeout_count", networkTimeoutCount },
			{ "in_party", isInParty }, { "avg_fps", avgFPS }, { "avg_lag", avgLag }, { "load_time", loadTime },
			{ "matchmaking_time", matchmakingTime }, { "standalone", isStandalone },
		});
	}
}
