using System;
using UnityEngine;

/// <summary>
/// Each team's flag stands at its first start position. An enemy hero who reaches it carries it;
/// bringing it to its own flag scores a capture, dying drops it back home. The first team to
/// capturesToWin wins; when time runs out the team with more captures wins, else it is a draw.
/// </summary>
[Serializable]
public class CaptureTheFlagModeState : GameModeState<CaptureTheFlagModeState.CaptureTheFlagModeData>
{
	[Serializable]
	public struct CaptureTheFlagModeData : GameModeData
	{
		public float matchTime;
		public float capturesToWin;

		/// <summary>
		/// Expects the match length in seconds, then the captures a team needs.
		/// </summary>
		public void Set(float[] options)
		{
			matchTime = options[0];
			capturesToWin = options[1];
		}

		public void SetToDefaults()
		{
			Set(new float[] { 180.0f, 3.0f });
		}

		public float[] GetOptions()
		{
			return new float[] { matchTime, capturesToWin };
		}
	}

	/// <summary>
	/// How close, in cells, a hero must come to a flag to take or score it.
	/// </summary>
	private const float FlagReach = 0.75f;

	public int[] teamScore = new int[2];
	public int[] flagHolderMatchIds = new int[] { -1, -1 };   // by the flag's team
	public int teamWinning = -1;
	private GameVec[] _flagPositions = new GameVec[2];

	public override string GameMode { get { return "CaptureTheFlag"; } }

	public override void Init()
	{
		foreach (ProtoMapData.ProtoStartPosition start in ProtoMapData.GetMap().startPositions)
		{
			if (start.team < 2 && _flagPositions[start.team] == GameVec.zero)
				_flagPositions[start.team] = KTTransform.CoordToGame(start.coord);
		}
	}

	public override void Tick(float dtime)
	{
		foreach (HeroState hs in GameState.heroStates)
		{
			if (hs.Dead)
				continue;
			int enemy = 1 - hs.team;
			if (flagHolderMatchIds[enemy] < 0 && GameVec.DistanceCompare(hs.pos, _flagPositions[enemy], FlagReach))
			{
				flagHolderMatchIds[enemy] = hs.matchId;
				hasUpdate = true;
			}
			if (flagHolderMatchIds[enemy] == hs.matchId && flagHolderMatchIds[hs.team] < 0 &&
				GameVec.DistanceCompare(hs.pos, _flagPositions[hs.team], FlagReach))
			{
				flagHolderMatchIds[enemy] = -1;
				teamScore[hs.team]++;
				hasUpdate = true;
			}
		}
		teamWinning = GetWinningTeam();
	}

	public override string OnHeroKill(CharacterState killer, HeroState killed)
	{
		for (int team = 0; team < 2; ++team)
		{
			if (flagHolderMatchIds[team] == killed.matchId)
			{
				flagHolderMatchIds[team] = -1;
				hasUpdate = true;
			}
		}
		return string.Empty;
	}

	public override float TimeLeft()
	{
		if (Mathf.Max(teamScore[0], teamScore[1]) >= Mathf.RoundToInt(gameModeData.capturesToWin))
			return 0.0f;
		return Mathf.Max(0.0f, gameModeData.matchTime - GameStateManager.inst.PhaseTime);
	}

	public override int Result()
	{
		return GetWinningTeam();
	}

	public override int GetWinningTeam()
	{
		if (teamScore[0] == teamScore[1])
			return -1;
		return teamScore[0] > teamScore[1] ? 0 : 1;
	}

	protected override GameModeState<CaptureTheFlagModeData> CopyDataState()
	{
		CaptureTheFlagModeState ret = new CaptureTheFlagModeState();
		ret.teamScore = (int[])teamScore.Clone();
		ret.flagHolderMatchIds = (int[])flagHolderMatchIds.Clone();
		ret.teamWinning = teamWinning;
		ret._flagPositions = _flagPositions;
		return ret;
	}
}
