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
		TickLaserFences(dtime);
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

	/// <summary>
	/// Overtime: kFenceStartTime seconds into the match the four laser fences (left, right,
	/// bottom, top) start closing in from the board's edges at kFenceSpeed until they meet.
	/// </summary>
	public const float kFenceStartTime = 60.0f;
	public const float kFenceSpeed = 0.25f;
	public float[] laserFencePositions = new float[4];
	public float[] laserFenceVelocities = new float[4];

	public float[] GetLaserFencePositions()
	{
		return laserFencePositions;
	}

	public float[] GetLaserFenceVelocities()
	{
		return laserFenceVelocities;
	}

	void TickLaserFences(float dtime)
	{
		ProtoMapData map = ProtoMapData.GetMap();
		float[] ends = { map.width * 0.5f, map.width * 0.5f, map.height * 0.5f, map.height * 0.5f };
		bool closing = GameState.matchTime >= kFenceStartTime;
		for (int i = 0; i < laserFencePositions.Length; i++)
		{
			float velocity = closing && laserFencePositions[i] < ends[i] ? kFenceSpeed : 0.0f;
			if (velocity != laserFenceVelocities[i])
			{
				laserFenceVelocities[i] = velocity;
				hasUpdate = true;
			}
			laserFencePositions[i] = Math.Min(ends[i], laserFencePositions[i] + velocity * dtime);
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
