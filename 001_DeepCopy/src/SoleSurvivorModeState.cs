using System;
using System.Collections.Generic;

/// <summary>
/// Every hero for itself with no respawns: the last team with a hero alive wins; if the last
/// ones fall together, it is a draw.
/// </summary>
[Serializable]
public class SoleSurvivorModeState : GameModeState
{
	public List<int> powerupsCollected;   // index is hero matchId

	private int _result = -1;
	private bool _over;

	public override string GameMode { get { return "SoleSurvivor"; } }

	public override void SetOptions(float[] options)
	{
	}

	public override void Init()
	{
		powerupsCollected = new List<int>();
		foreach (HeroState hs in GameState.heroStates)
		{
			while (powerupsCollected.Count <= hs.matchId)
				powerupsCollected.Add(0);
		}
	}

	public override float PlayerRespawnTime(HeroState hs)
	{
		return -1.0f;
	}

	public override void Tick(float dtime)
	{
		HashSet<int> aliveTeams = new HashSet<int>();
		foreach (HeroState hs in GameState.heroStates)
		{
			if (hs.Alive)
				aliveTeams.Add(hs.team);
		}
		if (aliveTeams.Count <= 1 && !_over)
		{
			_over = true;
			foreach (int team in aliveTeams)
				_result = team;
			hasUpdate = true;
		}
	}

	public override float TimeLeft()
	{
		return _over ? 0.0f : 1.0f;
	}

	public override int Result()
	{
		return _result;
	}
}
