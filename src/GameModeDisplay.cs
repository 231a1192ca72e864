/*
 * Base for the per-mode HUDs. A spawned display becomes the static inst until it despawns, and it
 * registers for game-mode state updates and the Conclusion phase. It then runs Init, which plays
 * its transition in, either when the Active phase starts or one frame after spawning finishes if
 * that phase is already running. The generic subclass exposes the current mode state cast to its
 * own type, which is null when the types differ.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class GameModeDisplay : PoolObject
{
    #region Fields
    // -- constants -- //
    // -- delegates / events -- //
    // -- statics -- //
    // -- singletons -- //
    private static GameModeDisplay _inst;

    public static GameModeDisplay inst
    {
        get { return _inst; }
    }
    // -- inspector fields -- //
    [SerializeField]
    private Spawnable _transitionHolder;

    // -- private fields -- //
    private Transition _transition;
    #endregion // Fields

    #region Properties
    protected GameState GameState { get { return GameStateManager.inst.GameState; } }
    /// <summary>
    /// Maps server team indices to the local view, where the local player's team is 0, and passes
    /// -1 through unchanged. Example: for a player on team 1, server team 1 becomes 0 and server
    /// team 0 becomes 1. The mapping is its own inverse.
    /// </summary>
    protected int ConvertTeam(int team) {
        if (team == -1)
        {
            return team;
        }
        if (PlayerManager.inst.LocalPlayer.team == 0)
        {
            return team;
        }
        else
        {
            return (team + 1) % 2;
        }
    }
    #endregion Properties

    #region Init
    public override void OnCreate()
    {
        base.OnCreate();
        _transition = _transitionHolder.GetComponent<Transition>();
        SpawnStart += OnSpawnStart;
        DespawnStart += OnDespawnStart;
        GameStateManager.inst.GameModeStateUpdated += OnGameModeStateUpdated;
        transform.localPosition = Vector3.zero;
    }

    protected virtual void OnSpawnStart()
    {
        _inst = this;
        if (GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Active)
        {
            // Init waits for the Active phase; if that phase is already running, Init runs after
            // spawning completes.
            GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Active] += Init;
        }
        else
        {
            SpawnDone += OnSpawnDone;
        }
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Conclusion] += OnConclusionStarted;
    }
    protected virtual void OnDespawnStart()
    {
        // Both phase handlers and SpawnDone are removed whichever branch added them; removing a
        // handler that is absent has no effect.
        _inst = null;
        if (GameStateManager.inst != null)
        {
            GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Active] -= Init;
            GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Conclusion] -= OnConclusionStarted;
        }
        SpawnDone -= OnSpawnDone;
    }

    protected virtual void Init()
    {
        _transition.TransitionIn();
    }

    private void OnSpawnDone()
    {
        StartCoroutine(InitNextFrame());
    }

    private IEnumerator InitNextFrame()
    {
        // Defers Init by one frame after SpawnDone.
        yield return null;
        Init();
    }
    #endregion // Init

    #region Callbacks 
    protected virtual void OnConclusionStarted() { }
    protected virtual void OnGameModeStateUpdated() { }
    #endregion // Callbacks

    #region Interface
    public virtual void SpawnKillFeedMessage(PoolObject spawner, Preview preview, Action<GameKillFeedMessage> callback)
    {
        // The message is spawned as a child of the given spawner, and the callback receives it.
        spawner.SpawnChild<GameKillFeedMessage>(preview, callback);
    }
    # endregion // Interface
}

public abstract class GameModeDisplay<T> : GameModeDisplay where T : GameModeState
{
    #region Fields
    // -- private fields -- //
    #endregion // Fields

    #region Properties
    protected T GameMode { get { return GameState.gameModeState as T; } }
    #endregion // Properties

    #region Init
    #endregion // Init

    #region Callbacks
    #endregion // Callbacks

    #region Interface
    #endregion // Interface
}
