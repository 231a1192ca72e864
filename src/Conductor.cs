/*
 * Drives the match loop each frame according to the current game phase. The countdown advances on
 * the frame's own delta time. The active phase steps the resolver and game state at a fixed rate
 * until the resolver reports a conclusion. The conclusion phase waits out its time before
 * finishing. About once a second, in any phase, it also pushes the phase time and runs the AFK
 * check. Handlers for the start and end of the Conclusion phase, hooked in OnEnable, send match
 * stats, stop the replay and show the results dialog.
 */
using UnityEngine;

public class Conductor : KTSingleton<Conductor>
{
  private const float PingDelta = 1f;
  private float phaseTimePing = 0;
  private float dtimeAccum = 0.0f;

  public override void Awake()
  {
    base.Awake();

    stillRunning = true;
  }

  public override void OnEnable()
  {
    base.OnEnable();

    GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Conclusion] += OnConclusionStarted;
    GameStateManager.inst.PhaseEnded[GameStateManager.GamePhase.Conclusion] += OnConclusionEnded;
  }

  public bool stillRunning { get; private set; }

  void Update()
  {
    float phaseTime = GameStateManager.inst.PhaseTime;

    // This is cleared for the phase switch and set again after it, so it stays false if anything
    // inside the switch throws.
    stillRunning = false;
    switch (GameStateManager.inst.CurrentGamePhase)
    {
      case GameStateManager.GamePhase.Staging:
        // Do Nothing
        break;
      case GameStateManager.GamePhase.Countdown:
        float dtime = UnityEngine.Time.deltaTime;
        Resolver.inst.PreTick(dtime);
        Resolver.inst.CountdownTick(dtime);

        GameStateManager.inst.UpdateGameState();
        GameStateManager.inst.ConsumeGameEvents();
        GameStateManager.inst.TickGameState(dtime);

        if (phaseTime >= GameStateManager.inst.CountdownTime)
        {
          if (KTNetworkManager.standalone)
          {
            // While any player is still loading, phase time is set back to one second before the
            // end, so the countdown holds. In a tutorial, phase time is pinned at the end and the
            // phase stays Countdown.
            if (ServerNetworkHandler.inst.PlayersLoading != 0)
            {
              GameStateManager.inst.UpdatePhaseTime(GameStateManager.inst.CountdownTime - 1);
            }
            else if (TutorialSequenceManager.Active)
            {
              GameStateManager.inst.UpdatePhaseTime(GameStateManager.inst.CountdownTime);
            }
            else
            {
              GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
            }
          }
          else
          {
            GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
          }
        }
        break;
      case GameStateManager.GamePhase.Active:
        // The fixed step is 1/60 s, or 1/30 s on a pure server. At 60 Hz, a 0.04 s frame runs two
        // steps and carries about 0.0067 s into the next frame.
        float fixedDtime = 1.0f / 60.0f;
        if (KTNetworkManager.Mode == KTNetworkManager.EMode.PureServer)
        {
          fixedDtime = 1.0f / 30.0f;
        }

        dtimeAccum += UnityEngine.Time.deltaTime;

        // This test is strictly greater, unlike the loop below. PreTick and the replay update run
        // once per frame, not once per step.
        if (dtimeAccum > fixedDtime)
        {
          int itCount = 0;
          Resolver.inst.PreTick(fixedDtime);
          // The frame's commands (the bots' just chosen, the players' received) go to the replay.
          if (ReplayRecorder.ReplayRecording)
          {
            ReplayRecorder.inst.UpdateRecording();
          }
          // The loop is capped at 20 steps per frame. The post-increment lets the count reach 21
          // when time is still left after the 20th step.
          while ((dtimeAccum >= fixedDtime) && (itCount++ < 20))
          {
            Resolver.inst.MainTick(fixedDtime);

            GameStateManager.inst.UpdateGameState();
            GameStateManager.inst.ConsumeGameEvents();
            GameStateManager.inst.TickGameState(fixedDtime);

            if (Resolver.inst.gameConcluded)
            {
              GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Conclusion);
              break;
            }
            dtimeAccum -= fixedDtime;
          }
          // After a capped frame, the leftover time is dropped. A 1 s stall at 60 Hz runs 20 steps
          // and discards the other 40 steps' worth. This also happens when exactly 20 steps used
          // up the time.
          if (itCount >= 20)
          {
            dtimeAccum = 0;
          }
        }
        break;
      case GameStateManager.GamePhase.Conclusion:
        if (phaseTime >= GameStateManager.inst.ConclusionTime)
        {
          GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Finished);
        }
        break;
      case GameStateManager.GamePhase.Finished:
        // Do Nothing
        break;
      default:
        Debug.LogErrorFormat("Unsupported Game State In Conductor : {0}!", GameStateManager.inst.CurrentGamePhase);
        break;
    }
    stillRunning = true;

    // Once more than 1 s of frame time builds up, the phase time is pushed and AFK is checked.
    // Resetting to 0 drops the excess over 1 s.
    phaseTimePing += UnityEngine.Time.deltaTime;
    if (phaseTimePing > PingDelta)
    {
      GameStateManager.inst.UpdatePhaseTime();
      phaseTimePing = 0;

      ServerNetworkHandler.inst.AfkTick();
    }
  }

  private void OnConclusionStarted()
  {
    // Duration is stored in whole seconds, floored, so 125.9 s becomes 125. It is set before any
    // stats are sent below.
    int gameTimeInt = Mathf.FloorToInt( GameStateManager.inst.TotalGameTime );
    MatchStatsTracker.inst.SetMatchDuration( gameTimeInt );

    SendProfilingStats();

    // If we're running as a game server, notify the metagame manager of results so it can process them.
    if (ServerMetagameNetworkManager.inst != null)
    {
      MatchStatsTracker.inst.TraceMatchStats();

      GameModeState gameModeState = GameStateManager.inst.GameState.gameModeState;
      // Team -1 gives one report for the whole match. Otherwise each team that SendStatsForTeam
      // accepts gets its own report, all carrying the same MatchStats object.
      if (gameModeState.SendStatsForTeam(-1))
      {
        ServerMetagameNetworkManager.inst.NotifyGameServerMatchFinished(MatchStatsTracker.inst.GetMatchStats(), -1);
      }
      else
      {
        ProtoGameMode mode = gameModeState.ProtoGameMode;
        for (int i = 0; i < mode.numTeams; ++i)
        {
          if (gameModeState.SendStatsForTeam(i))
          {
            ServerMetagameNetworkManager.inst.NotifyGameServerMatchFinished(MatchStatsTracker.inst.GetMatchStats(), i);
          }
        }
      }
    }

    // Stop recording the replay
    ReplayRecorder.inst.StopRecording();

    // If a client metagame manager is present, hand it our stats here so we can show them on the game results UI.
    if (ClientMetagameNetworkManager.inst != null)
    {
      ClientMetagameNetworkManager.SubManager<MetagameStatsManager>.inst.SetStandaloneStats(MatchStatsTracker.inst.GetMatchStats());
    }
  }

  private void OnConclusionEnded()
  {
    if( ServerMetagameNetworkManager.inst != null )
    {
      ServerMetagameNetworkManager.inst.NotifyGameServerMatchReadyToTerminate();
    }

    // Results are shown only in the metagame's Game state. In a tutorial, the stats go through
    // ModifyMatchStats only once the intro sequence is finished.
    if( KTSingleton<MetagameManager>.inst.MetagameState == MetagameManager.State.Game )
    {
      // Show the post-game results
      MatchStats matchStats = MatchStatsTracker.inst.GetMatchStats();
      if (!TutorialSequenceManager.Active)
      {
        DialogMatchResults.Spawn(matchStats);
      }
      else
      {
        if (ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.IsSequenceFinished(TutorialState.IntroTutorial))
        {
          matchStats = ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.ModifyMatchStats(matchStats);
        }

        DialogMatchResults.Spawn(matchStats);
      }
    }
  }

  void SendProfilingStats()
  {
    Resolver resolver = Resolver.inst;
    ServerNetworkHandler serverHandler = ServerNetworkHandler.inst;
  }
}
