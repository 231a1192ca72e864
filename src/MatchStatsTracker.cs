/*
 * Collects one MatchStats record per match. StartStatsTracking builds a MatchPlayer for each hero,
 * and later calls find a player by id to change their counters or flags. If stats are touched
 * before tracking starts, GetStats starts it from the current hero states. Result, result order
 * and duration are written to the record directly. GetMatchStats returns the live record, not a
 * copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------------------
public class MatchStatsTracker : KTSingleton<MatchStatsTracker>
{
  MatchStats _activeMatchStats;
  private Dictionary<int, HashSet<int>> uniqueTakedownTracker;

  //------------------------------------------------------------------------------------------

  public void StartStatsTracking( List<HeroState> heroStates )
  {
    _activeMatchStats = new MatchStats();
    _activeMatchStats.matchId = MetagameNetworkManager.inst.ActiveMatchId;
    _activeMatchStats.gameMode = GameStateManager.inst.GameState.gameModeState.GameMode;
    // With no active match, modifiers are an empty array, and event id and map are empty strings.
    _activeMatchStats.gameModifiers = MetagameNetworkManager.inst.ActiveMatch != null ? MetagameNetworkManager.inst.ActiveMatch.modifiers.ToModifiersArray() : new GameModifier[0];
    _activeMatchStats.eventId = MetagameNetworkManager.inst.ActiveMatch != null ? MetagameNetworkManager.inst.ActiveMatch.eventId : string.Empty;
    _activeMatchStats.map = MetagameNetworkManager.inst.ActiveMatch != null ? MetagameNetworkManager.inst.ActiveMatch.map : string.Empty;
    _activeMatchStats.startTime = System.DateTime.UtcNow.ToString();
    _activeMatchStats.result = -1; //default to invalid team, set later when things are over
    _activeMatchStats.players = new MatchPlayer[ heroStates.Count ];
    int arrayIndex = 0;

    foreach( HeroState heroState in heroStates )
    {
      // The player is looked up by the hero's matchId, but the entry stores player.id, which is
      // what GetStats matches on.
      Player player = PlayerManager.inst[ heroState.matchId ];

      MatchPlayer matchPlayer = new MatchPlayer();

      matchPlayer.id = player.id;
      matchPlayer.hero = heroState.heroData;
      matchPlayer.playerId = player.playerId;
      matchPlayer.playerName = player.playerName;
      matchPlayer.team = player.team;

      matchPlayer.humanControlled = false;
      matchPlayer.earnedRewards = false;
      matchPlayer.resultOrder = -1; //set later

      _activeMatchStats.players[ arrayIndex++ ] = matchPlayer;
    }

    // This is rebuilt on every start, so unique takedowns count from zero each match.
    uniqueTakedownTracker = new Dictionary<int, HashSet<int>>();
  }

  MatchPlayer GetStats( int id )
  {
    if( _activeMatchStats == null )
    {
      // A lazy start also creates uniqueTakedownTracker, which is why AddKill calls GetStats
      // before touching the tracker.
      StartStatsTracking( GameStateManager.inst.GameState.heroStates );
    }

    MatchPlayer matchPlayer = null;
    for( int i = 0; i < _activeMatchStats.players.Length; ++i )
    {
      MatchPlayer player = _activeMatchStats.players[ i ];
      if( player.id == id )
      {
        matchPlayer = player;
        break;
      }
    }

    // An unknown id yields null. The exception is an unfinished intro tutorial, where a throwaway
    // MatchPlayer, not kept in the array, takes the update.
    if (matchPlayer == null && TutorialSequenceManager.Active && !ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.IsSequenceFinished(TutorialState.IntroTutorial))
    {
      matchPlayer = new MatchPlayer();
    }

    return matchPlayer;
  }

  public void AddKill(int id, int killedPlayerId)
  {
    MatchPlayer stats = GetStats(id);

    stats.Increment(MatchStatType.Kills, 1);

    HashSet<int> killedPlayerSet = null;
    if (!uniqueTakedownTracker.TryGetValue(id, out killedPlayerSet))
    {
      killedPlayerSet = new HashSet<int>();
      uniqueTakedownTracker[id] = killedPlayerSet;
    }

    // Add returns false for a repeat victim. Killing the same player twice gives Kills 2 but
    // UniqueTakedowns 1.
    if (killedPlayerSet.Add(killedPlayerId))
    {
      stats.Increment(MatchStatType.UniqueTakedowns, 1);
    }
  }

  //------------------------------------------------------------------------------------------

  public void IncrementStat( MatchStatType stat, int id, int amount = 1 )
  {
    MatchPlayer stats = GetStats( id );
    stats.Increment( stat, amount );
  }

  public void SetToMax( MatchStatType stat, int id, int newVal )
  {
    MatchPlayer stats = GetStats( id );

    int oldVal = stats.GetInt( stat );

    // The larger value is kept, so an old 5 with a new 3 stays 5.
    stats.data[stat] = Mathf.Max(oldVal, newVal);
  }

  public void SetHumanControlled( int id, bool humanControlled )
  {
    MatchPlayer stats = GetStats( id );
    stats.humanControlled = humanControlled;
  }

  public void SetEarnedRewards( int id, bool earnedRewards )
  {
    MatchPlayer stats = GetStats( id );
    stats.earnedRewards = earnedRewards;
  }

  public void SetResult( int winningTeam )
  {
    // SetResult, SetResultOrder and SetMatchDuration skip GetStats, so tracking must already have
    // started.
    _activeMatchStats.result = winningTeam;
  }

  public void SetResultOrder( int team, int order )
  {
    for( int i = 0; i < _activeMatchStats.players.Length; ++i )
    {
      MatchPlayer player = _activeMatchStats.players[ i ];

      if (player.team == team)
      {
        // Every player on the team gets the same order.
        player.resultOrder = order;
      }
    }
  }

  public void SetMatchDuration( int duration )
  {
    _activeMatchStats.duration = duration;
  }

  //------------------------------------------------------------------------------------------

  public MatchStats GetMatchStats()
  {
    return _activeMatchStats;
  }

  public void TraceMatchStats()
  {
  }

  public bool IsHumanControlled( int playerId )
  {
    return GetStats( playerId ).humanControlled;
  }
}
