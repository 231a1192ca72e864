using System;

/// <summary>
/// The rules of one game mode and its state in the match: scores, time left, the result, what a
/// kill or a pickup does and how long a hero waits to respawn.
/// </summary>
[Serializable]
public abstract class GameModeState
{
	/// <summary>
	/// Set when the mode's state changed; the GameStateManager raises GameModeStateUpdated and clears it.
	/// </summary>
	public bool hasUpdate;

	public abstract string GameMode { get; }

	public ProtoGameMode ProtoGameMode
	{
		get
		{
			return ProtoGameMode.GetDataForMode(GameMode);
		}
	}

	protected GameState GameState
	{
		get
		{
			return GameStateManager.inst.GameState;
		}
	}

	/// <summary>
	/// The state of the mode with this id, or null for an unknown id.
	/// </summary>
	public static GameModeState Create(string modeId)
	{
		switch (modeId)
		{
			case "Deathmatch":
				return new DeathmatchModeState();
			case "SoleSurvivor":
				return new SoleSurvivorModeState();
			case "CaptureTheFlag":
				return new CaptureTheFlagModeState();
			case "BlastAndGrab":
				return new BlastAndGrabModeState();
			case "Tutorial":
				return new TutorialModeState();
		}
		return null;
	}

	/// <summary>
	/// An empty array means the mode's defaults.
	/// </summary>
	public abstract void SetOptions(float[] options);

	public virtual void Init()
	{
	}

	public virtual void Tick(float dtime)
	{
	}

	/// <summary>
	/// The match ends when this reaches 0.
	/// </summary>
	public abstract float TimeLeft();

	/// <summary>
	/// The winning team once the match has ended, -1 for a draw.
	/// </summary>
	public abstract int Result();

	public virtual int GetWinningTeam()
	{
		return -1;
	}

	/// <summary>
	/// Seconds until a killed hero comes back; below 0 it stays out.
	/// </summary>
	public virtual float PlayerRespawnTime(HeroState hs)
	{
		return 5.0f;
	}

	/// <summary>
	/// Returns the death info carried by the kill event.
	/// </summary>
	public virtual string OnHeroKill(CharacterState killer, HeroState killed)
	{
		return string.Empty;
	}

	public virtual void OnPickupGrabbed(CharacterState cs, ProjectileState pickup)
	{
	}

	public virtual void Refresh()
	{
	}

	public virtual bool IsPlayerHighValue(int matchId)
	{
		return false;
	}

	/// <summary>
	/// Team -1 asks for one report covering every team.
	/// </summary>
	public virtual bool SendStatsForTeam(int team)
	{
		return team == -1;
	}
}

/// <summary>
/// A mode whose options are held in a GameModeData struct.
/// </summary>
[Serializable]
public abstract class GameModeState<T> : GameModeState where T : struct, GameModeData
{
	public T gameModeData;

	public override void SetOptions(float[] options)
	{
		if (options == null || options.Length == 0)
		{
			gameModeData.SetToDefaults();
		}
		else
		{
			gameModeData.Set(options);
		}
	}

	protected abstract GameModeState<T> CopyDataState();
}
