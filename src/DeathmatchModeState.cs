using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Team deathmatch: every kill of an enemy scores for the killer and its team. The match ends
/// when a team reaches killsToWin or the time runs out; the team with more kills wins, equal
/// scores draw.
/// </summary>
[Serializable]
public class DeathmatchModeState : GameModeState<DeathmatchModeState.DeathmatchModeData>
{
	[Serializable]
	public struct DeathmatchModeData : GameModeData
	{
		public float matchTime;
		public float killsToWin;

		/// <summary>
		/// Expects the match length in seconds, then the kills a team needs.
		/// </summary>
		public void Set(float[] options)
		{
			matchTime = options[0];
			killsToWin = options[1];
		}

		public void SetToDefaults()
		{
			Set(new float[] { 120.0f, 15.0f });
		}

		public float[] GetOptions()
		{
			return new float[] { matchTime, killsToWin };
		}
	}

	public List<int> playerScores;   // index is hero matchId
	public int[] teamScores;

	public override string GameMode { get { return "Deathmatch"; } }

	public override void Init()
	{
		playerScores = new List<int>();
		foreach (HeroState hs in GameState.heroStates)
		{
			while (playerScores.Count <= hs.matchId)
				playerScores.Add(0);
		}
		teamScores = new int[ProtoGameMode.numTeams];
	}

	public override string OnHeroKill(CharacterState killer, HeroState killed)
	{
		if (killer != null && killer.team != killed.team)
		{
			playerScores[killer.matchId]++;
			teamScores[killer.team]++;
			hasUpdate = true;
		}
		return string.Empty;
	}

	public override float TimeLeft()
	{
		foreach (int score in teamScores)
		{
			if (score >= Mathf.RoundToInt(gameModeData.killsToWin))
				return 0.0f;
		}
		return Mathf.Max(0.0f, gameModeData.matchTime - GameStateManager.inst.PhaseTime);
	}

	public override int Result()
	{
		return GetWinningTeam();
	}

	/// <summary>
	/// The team with the most kills; -1 while the top score is shared.
	/// </summary>
	public override int GetWinningTeam()
	{
		int best = 0;
		bool shared = false;
		for (int i = 1; i < teamScores.Length; ++i)
		{
			if (teamScores[i] == teamScores[best])
			{
				shared = true;
			}
			else if (teamScores[i] > teamScores[best])
			{
				best = i;
				shared = false;
			}
		}
		return shared ? -1 : best;
	}

	protected override GameModeState<DeathmatchModeData> CopyDataState()
	{
		DeathmatchModeState ret = new DeathmatchModeState();
		ret.playerScores = new List<int>(playerScores);
		ret.teamScores = (int[])teamScores.Clone();
		return ret;
	}
}
