/*
 * Plain data types for per-match and lifetime statistics, tagged with StatTrackerData and
 * ServerFieldInit attributes, where JsonIgnore keeps computed properties out of Json.NET output.
 * MatchPlayer keeps numeric stats in a dictionary keyed by MatchStatType. It decides win or loss
 * from the match result, or from finishing position in the SoleSurvivor mode.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

[StatTrackerData(true, true)]
public class MatchStats {
	[ServerFieldInit("null")]
	public string matchId = null;
    public string eventId;
	public string map;
	public string gameMode;
	public string startTime;
	[ServerFieldInit("0")]
	public int duration = 0;
	[ServerFieldInit("-1")]
	public int result;
	[ServerFieldInit("null")]
	public MatchPlayer[] players = null;
	public ProfilingStats profilingStats = null;
	public GameModifier[] gameModifiers = new GameModifier[0];

	public MatchStats() {
	}
	
	/// <summary>
	/// Linear search that returns null when no id matches; players must not be null here, unlike in
	/// GetHumanPlayerNumber, which returns 0 in that case.
	/// </summary>
	public MatchPlayer GetPlayer(string playerId) {
		MatchPlayer player = null;
		for (int i=0; i<players.Length; i++) {
			if (playerId == players[i].playerId) {
				player = players[i];
				break;
			}
		}
		return player;
	}

	public int GetHumanPlayerNumber()
	{
		int result = 0;

		if (players != null) 
		{
			for (int i = 0; i < players.Length; i++) 
			{
			    if (players[i].humanControlled == true)
			    {
				    result++;
			    }		   
			}
		}

		return result;
	}

	[JsonIgnore]
	public bool grantsTrophies {
		get {
			return gameModifiers.TrophiesEnabled();
		}
	}
}

[StatTrackerData(false, true)]
public class MatchPlayer {
	public int id;
	public int team;
	public string playerId;
	public string playerName;
	public PlayerAccountMatchHero hero;
	public bool humanControlled;
	public bool earnedRewards;
	public int resultOrder;
	public IntRange trophiesEarned;
	public IntRange coinsEarned;
	public string chestReward;
    [ServerFieldInit("new Dictionary<MatchStatType, float>()")]
    public Dictionary<MatchStatType, float> data = new Dictionary<MatchStatType, float>();

	public MatchPlayer() {

	}
	
	public void Increment(MatchStatType stat, int amount) {
		Increment(stat, (float)amount);
	}
	
	/// <summary>
	/// A missing stat starts from 0 before the amount is added.
	/// </summary>
	public void Increment(MatchStatType stat, float amount) {
		float val;
		if (!data.TryGetValue(stat, out val)) {
			val = 0.0f;
			data[stat] = val;
		}
		data[stat] = val + amount;
	}
	
	public void Toggle(MatchStatType stat, bool toggled) {
		data[stat] = toggled ? 1.0f : 0.0f;
	}

	/// <summary>
	/// Reading a missing stat also stores a 0 entry for it, so reads can grow data; GetVal does the
	/// same.
	/// </summary>
	public int GetInt(MatchStatType stat) {
		float val;
		if (!data.TryGetValue(stat, out val)) {
			val = 0.0f;
			data[stat] = val;
		}
		
		int result = SharedMath.RoundToInt(val);
		return result;		
	}

	public float GetVal(MatchStatType stat) {
		float val;
		if (!data.TryGetValue(stat, out val)) {
			val = 0.0f;
			data[stat] = val;
		}

		return val;
	}
	
	/// <summary>
	/// True only when the value rounds to exactly 1, which is what Toggle stores for true.
	/// </summary>
	public bool GetBool(MatchStatType stat) {
		return GetInt(stat) == 1;
	}

	public bool IsSoleSurviorFirstRank(MatchStats ms) {
		if (ms.gameMode == "SoleSurvivor" && resultOrder == 0) {
			return true;
		} else {
			return false;
		}
	}

	public bool IsWinnerInMatch(MatchStats ms) {
		bool result = false;

		// Outside SoleSurvivor, a player wins when ms.result equals its team.
		if (ms.gameMode != "SoleSurvivor") {   
			if (ms.result == team) {
				result = true;
			}
		} else {
			// In SoleSurvivor, resultOrder is clamped to the player count and the top half wins:
			// with 10 players deathOrder is 4, so orders 0 to 4 win and 5 to 9 lose, and with 5
			// players orders 0 to 2 win.
			int fixedOrder = SharedMath.Min(resultOrder, ms.players.Length);
			int deathOrder = (int)Math.Floor((ms.players.Length - 1) / 2f);
			if (fixedOrder <= deathOrder) {
				result = true;
			}
		}

		return result;
	}

	public bool IsLoserInMatch(MatchStats ms) {
		bool result = false;

		if (ms.gameMode != "SoleSurvivor") {   
			// A result of -1 is never a loss, and for any team other than -1 it is not a win
			// either.
			if (ms.result != team && ms.result != -1) {
				result = true;
			}
		} else {
			int fixedOrder = SharedMath.Min(resultOrder, ms.players.Length);
			int deathOrder = (int)Math.Floor((ms.players.Length - 1) / 2f);
			if (fixedOrder > deathOrder) {
				result = true;
			}
		}
		return result;
	}
}

[System.Serializable]
[StatTrackerData(false, true)]
public struct IntRange {
	public int min;
	public int max;
	[JsonIgnore]
	public int total { get { return max - min; } }
}

[StatTrackerData]
public class LifetimeStats {
	public int maxTrophies;
	public int soloWins;
	public int soloFirstRank;
	public int soloLosses;
	public int teamWins;
	public int teamLosses;

	public int kills;
	public int deaths;
	public int longestKillStreak;
	public int cardsDonated;
	[ServerFieldInit("0")]
	public int winLossStreak = 0;
	
	public int gamesPlayed;
	public int gamesDisconnected;

	public LifetimeStats() { }

	/// <summary>
	/// Sums only the win and loss counters, not gamesPlayed or gamesDisconnected.
	/// </summary>
	public int TotalGamesPlayed { get { return soloWins + soloLosses + teamWins + teamLosses; } }
	public int TotalGamesWon { get { return soloWins + teamWins; } }
}

[StatTrackerData]
public class ProfilingStats {
	public float avgMainTickTime;
	public float peakMainTickTime; 

	public float avgAITickTime;
	public float peakAITickTime;

	public long totalSamples;

	public float initTime;
	public float loadingTime;

	public ProfilingStats() { }
}
