using System;
using System.Collections.Generic;

/// <summary>
/// The client's post-match stats: fetched from the master by match id after a server match, or
/// handed over by the local Conductor at the end of a standalone match. Each arrival (or failed
/// fetch) is announced through MatchStatsReceived(matchId, success).
/// </summary>
public class MetagameStatsManager : ClientMetagameNetworkManager.SubManager<MetagameStatsManager>
{
	public readonly Dictionary<string, MatchStats> matchStatsMap = new Dictionary<string, MatchStats>();

	public event Action<string, bool> MatchStatsReceived;

	/// <summary>
	/// Stats already here (a standalone match's) are announced at once; others are asked of the master.
	/// </summary>
	public void GetMatchStats(string matchId)
	{
		if (matchStatsMap.ContainsKey(matchId))
		{
			OnStatsReceived(matchId, true);
			return;
		}

		QueueRpc<MatchStats>(ClientRpcMethods.GetMatchStats(matchId), false,
			delegate(MatchStats stats)
			{
				matchStatsMap[matchId] = stats;
				OnStatsReceived(matchId, stats != null);
			},
			delegate(string errorMessage)
			{
				OnStatsReceived(matchId, false);
			});
	}

	public void SetStandaloneStats(MatchStats stats)
	{
		matchStatsMap[stats.matchId] = stats;
		OnStatsReceived(stats.matchId, true);
	}

	void OnStatsReceived(string matchId, bool success)
	{
		if (MatchStatsReceived != null)
		{
			MatchStatsReceived(matchId, success);
		}
	}
}
