using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An award for a match, with the xp it gives. It is earned by a winner when requiresWin is set,
/// and when the player's match stat reaches minStat (a minStat of 0 asks for no stat).
/// </summary>
[Serializable]
public class ProtoMatchAward : ProtoData
{
	public int xp;
	public bool requiresWin;
	public MatchStatType stat;
	public float minStat;

	public bool EarnedAward(MatchPlayer mp, MatchStats ms)
	{
		if (requiresWin && !mp.IsWinnerInMatch(ms))
		{
			return false;
		}

		float value;
		mp.data.TryGetValue(stat, out value);
		return value >= minStat;
	}
}
