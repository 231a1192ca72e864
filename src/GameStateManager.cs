using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the match's current GameState and game phase. The Resolver changes the state and queues
/// its events; each step UpdateGameState publishes the state, ConsumeGameEvents hands the events
/// out, and TickGameState advances the phase and match clocks.
/// </summary>
public class GameStateManager : KTSingleton<GameStateManager>
{
	public enum GamePhase
	{
		None,
		Staging,
		Countdown,
		Active,
		Conclusion,
		Finished,
	}

	public const float DefaultCountdownTime = 4.0f;

	/// <summary>
	/// Applied to every resolution before it is published, e.g. by tutorial steps.
	/// </summary>
	public static event Action<GameState> GameStateModifier;

	public StateEvents<GamePhase> PhaseStarted = new StateEvents<GamePhase>();
	public StateEvents<GamePhase> PhaseEnded = new StateEvents<GamePhase>();

	public event Action GamePhaseChanged;
	public event Action GameStateUpdated;
	public event Action GameModeStateUpdated;
	public event Action<GameEvent> OnGameEvent;
	public readonly KeyedEvent<CharacterState> OnCharacterChanged = new KeyedEvent<CharacterState>();
	public event Action<ProjectileState> OnAnyProjectileStarted;
	public event Action<ProjectileState> OnAnyProjectileChanged;
	public event Action<ProjectileState> OnAnyProjectileFinished;
	public readonly KeyedEvent<ProjectileState> OnProjectileChanged = new KeyedEvent<ProjectileState>();
	public readonly KeyedEvent<ProjectileState> OnProjectileFinished = new KeyedEvent<ProjectileState>();
	private Dictionary<int, ProjectileState> _liveProjectiles = new Dictionary<int, ProjectileState>();

	/// <summary>
	/// A match is under way: there is a state and a phase between None and Finished.
	/// </summary>
	public bool run
	{
		get { return GameState != null && CurrentGamePhase != GamePhase.None && CurrentGamePhase != GamePhase.Finished; }
	}

	public GamePhase CurrentGamePhase { get; private set; }
	public float PhaseTime { get; private set; }
	public float TotalGameTime { get; private set; }

	public float CountdownTime = DefaultCountdownTime;
	public float MinCountdownTime = 1.0f;
	public float ConclusionTime = 3.0f;

	public GameState GameState { get; set; }

	private MapHelper _mapHelper;
	private List<GameEvent> _pendingEvents = new List<GameEvent>();

	public MapHelper MapHelper
	{
		get
		{
			if (_mapHelper == null)
			{
				_mapHelper = new MapHelper();
			}
			return _mapHelper;
		}
	}

	/// <summary>
	/// Starts a new match state on the map of the match; the map cache is rebuilt for it.
	/// </summary>
	public void ResetGameState(GameState state)
	{
		GameState = state;
		_liveProjectiles.Clear();
		_mapHelper = null;
		_pendingEvents.Clear();
		CurrentGamePhase = GamePhase.None;
		PhaseTime = 0.0f;
		TotalGameTime = 0.0f;
	}

	/// <summary>
	/// The state a team's player is sent.
	/// </summary>
	public static GameState GetTeamGameState(int team)
	{
		return inst.GameState;
	}

	public void QueueGameEvent(GameEvent gameEvent)
	{
		_pendingEvents.Add(gameEvent);
	}

	public void UpdateGameState()
	{
		if (GameStateModifier != null)
		{
			GameStateModifier(GameState);
		}

		if (GameStateUpdated != null)
		{
			GameStateUpdated();
		}

		foreach (CharacterState character in GameState.characterStates)
		{
			OnCharacterChanged.Trigger(character.matchId, character);
		}

		UpdateProjectiles();

		GameModeState mode = GameState.gameModeState;
		if (mode != null && mode.hasUpdate)
		{
			mode.hasUpdate = false;
			if (GameModeStateUpdated != null)
			{
				GameModeStateUpdated();
			}
		}
	}

	/// <summary>
	/// A projectile new in the state starts and every live one changes. One leaves when its
	/// finish event has been handed out (after its impacts), or once the events are handed out
	/// while it is gone from the state.
	/// </summary>
	private void UpdateProjectiles()
	{
		foreach (ProjectileState ps in GameState.projectiles)
		{
			if (!_liveProjectiles.ContainsKey(ps.id))
			{
				if (ps.HasFinished)
				{
					continue;
				}
				_liveProjectiles[ps.id] = ps;
				if (OnAnyProjectileStarted != null)
				{
					OnAnyProjectileStarted(ps);
				}
			}
			_liveProjectiles[ps.id] = ps;
			if (OnAnyProjectileChanged != null)
			{
				OnAnyProjectileChanged(ps);
			}
			OnProjectileChanged.Trigger(ps.id, ps);
		}
	}

	private void FinishProjectileViews(int id)
	{
		ProjectileState last;
		if (!_liveProjectiles.TryGetValue(id, out last))
		{
			return;
		}
		_liveProjectiles.Remove(id);
		if (OnAnyProjectileFinished != null)
		{
			OnAnyProjectileFinished(last);
		}
		OnProjectileFinished.Trigger(id, last);
	}

	/// <summary>
	/// Hands every queued event to OnGameEvent in the order they happened.
	/// </summary>
	public void ConsumeGameEvents()
	{
		List<GameEvent> events = _pendingEvents;
		_pendingEvents = new List<GameEvent>();
		foreach (GameEvent gameEvent in events)
		{
			if (OnGameEvent != null)
			{
				OnGameEvent(gameEvent);
			}
			if (gameEvent is GameEvent_Projectile_Finish)
			{
				FinishProjectileViews(((GameEvent_Projectile_Finish)gameEvent).projId);
			}
		}
		foreach (int id in new List<int>(_liveProjectiles.Keys))
		{
			if (!GameState.projectiles.Exists(ps => ps.id == id))
			{
				FinishProjectileViews(id);
			}
		}
	}

	public void TickGameState(float dtime)
	{
		PhaseTime += dtime;
		if (CurrentGamePhase == GamePhase.Active)
		{
			TotalGameTime += dtime;
			GameState.matchTime += dtime;
		}
	}

	/// <summary>
	/// Ends the current phase and starts the new one with its phase time at 0.
	/// </summary>
	public void UpdateGamePhase(GamePhase phase)
	{
		if (phase == CurrentGamePhase)
		{
			return;
		}

		GamePhase old = CurrentGamePhase;
		CurrentGamePhase = phase;
		PhaseTime = 0.0f;

		PhaseEnded.Trigger(old);
		PhaseStarted.Trigger(phase);
		if (GamePhaseChanged != null)
		{
			GamePhaseChanged();
		}
	}

	/// <summary>
	/// Sets the phase time, e.g. to hold a countdown open.
	/// </summary>
	public void UpdatePhaseTime(float phaseTime)
	{
		PhaseTime = phaseTime;
	}

	/// <summary>
	/// Pushes the phase time out to the connected players (the server's ready proxies); in-process
	/// the clock is already shared.
	/// </summary>
	public void UpdatePhaseTime()
	{
		if (ServerNetworkHandler.inst != null)
		{
			ServerNetworkHandler.inst.Multicast(pp => pp.UpdatePhaseTime(PhaseTime));
		}
	}

	/// <summary>
	/// The Conductor steps the clocks in Countdown and Active; the conclusion runs its phase time
	/// with the frames, until the Conductor ends it.
	/// </summary>
	void Update()
	{
		if (CurrentGamePhase == GamePhase.Conclusion)
		{
			PhaseTime += Time.deltaTime;
		}
	}

	public HeroState GetHeroState(int matchId)
	{
		foreach (HeroState hs in GameState.heroStates)
		{
			if (hs.matchId == matchId)
			{
				return hs;
			}
		}
		return null;
	}

	public CharacterState GetCharacterState(int matchId)
	{
		return GetHeroState(matchId);
	}

	/// <summary>
	/// A projectile of the state; one that left it this step is kept until its events are out.
	/// </summary>
	public ProjectileState GetProjectileState(int id)
	{
		foreach (ProjectileState ps in GameState.projectiles)
		{
			if (ps.id == id)
			{
				return ps;
			}
		}
		ProjectileState last;
		return _liveProjectiles.TryGetValue(id, out last) ? last : null;
	}

	/// <summary>
	/// Ends a projectile or pickup now; it leaves the state at the end of the step.
	/// </summary>
	public void FinishProjectile(ProjectileState ps, bool doTransmit)
	{
		if (ps.HasFinished)
		{
			return;
		}
		ps.HasFinished = true;
		QueueGameEvent(new GameEvent_Projectile_Finish(ps.id, doTransmit));
	}
}
