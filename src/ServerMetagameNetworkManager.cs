/*
 * Runs the game-server side of the link to a master server. On startup it connects, gives the
 * client to ServerRpcMethods and drops to an idle empty scene, then reports its instance id once
 * connected. The master starts a match through StartGameServerMatch, which loads the game scene,
 * and ends it through TerminateGameServerMatch, which returns to idle. Match results are sent per
 * team and tracked until acknowledged, and the ready-to-terminate notice waits up to 20 seconds
 * for those acknowledgements. Losing the master connection quits the application.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class ServerMetagameNetworkManager : MetagameNetworkManager
{
	/// <summary>
	/// Set in Awake, so the last instance to wake replaces any earlier one.
	/// </summary>
	public static ServerMetagameNetworkManager inst { get; private set; }
	private string msgsAddr;
	private int msgsPort;

	/// <summary>
	/// Team ids whose match-finished notice has been sent but not yet acknowledged by the master.
	/// </summary>
	private HashSet<int> unackedNotifyGameServerMatchFinishedTeams = new HashSet<int>();

	protected override void Awake()
	{
		inst = this;
		msgsAddr = CommandLineManager.Instance.masterAddress;
		msgsPort = CommandLineManager.Instance.masterPort.Value;
		// Creates the master client with the connect, failure and disconnect callbacks below.
		// FinishSetupAndTransition then hands it to ServerRpcMethods, which needs it before any
		// outbound notice is sent.
		MasterClient.CreateMasterClient( ref masterClient, GetRpcMessageHandler(), msgsAddr, msgsPort, OnConnected, OnConnectedFailure, OnDisconnected );
		base.Awake();

		FinishSetupAndTransition();
	}

	protected override RpcReferenceMap GetRpcMessageHandler()
	{
		var map = new ServerRpcMethodReferenceMap ();
		return map;
	}
	private void FinishSetupAndTransition()
	{
		ServerRpcMethods.SetMasterClient( masterClient );
		TransitionToServerIdle();
	}

	/** OVERRIDE MetagameNetworkManager **/
	protected override void OnConnected()
	{
		string instanceId = CommandLineManager.Instance.instanceId;
		ServerRpcMethods.NotifyGameServerInstanceSpawned( instanceId );
	}
	protected override void OnConnectedFailure()
	{
	}
	protected override void OnDisconnected()
	{
		string instanceId = CommandLineManager.Instance.instanceId;
		Application.Quit();
	}

	/** INBOUND (MASTER TO GAME) **/
	[MetaServerRpc( callWithAsync = true )]
	public void StartGameServerMatch( int matchPort, string matchId, string mapId, GameModeWithOptions gameMode,
		GameModifier[] gameModifiers, string eventId, PlayerInfo[] playerData )
	{
		// Only one match runs at a time. A second start request is logged and ignored until
		// TerminateGameServerMatch clears ActiveMatch.
		if( ActiveMatch != null ) {
			Debug.LogErrorFormat( "Trying to start a match while another match is already active! | Active Match : {0}", ActiveMatch );
			return;
		}

		ActiveMatch = new MatchInfo( "0.0.0.0", matchPort, matchId, mapId, gameMode, gameModifiers, eventId, playerData ); // Server needs to start listening on this port
		SceneManager.LoadScene( "Game" );
	}

	internal void NotifyGameServerMatchFinished(MatchStats matchStats, int teamId)
	{
		ServerRpcMethods.NotifyGameServerMatchFinished(matchStats, teamId);
		// The team stays pending until AckNotifyGameServerMatchFinished removes it. Adding a team
		// that is already pending has no effect.
		unackedNotifyGameServerMatchFinishedTeams.Add(teamId);
	}
    
	internal void NotifyGameServerMatchReadyToTerminate()
	{
		StartCoroutine(CoNotifyGameServerMatchReadyToTerminate());
	}

	IEnumerator CoNotifyGameServerMatchReadyToTerminate()
	{
		// Checks once per frame against real time. Example: with two teams pending and only one
		// ack received, it gives up after about 20 seconds, logs an error, and still sends the
		// notice.
		float time = Time.realtimeSinceStartup;
		while (unackedNotifyGameServerMatchFinishedTeams.Count > 0)
		{
			yield return null;
			if (Time.realtimeSinceStartup - time > 20f)
			{
				Debug.LogError("Timed out waiting for acknowledgement from master server!");
				break;
			}
		}

		ServerRpcMethods.NotifyGameServerMatchReadyToTerminate();
	}

	[MetaServerRpc]
	public void AckNotifyGameServerMatchFinished(string matchId, int teamId)
	{
		// Removing a team that is not pending does nothing.
		unackedNotifyGameServerMatchFinishedTeams.Remove(teamId);
	}

	[MetaServerRpc]
	public void TerminateGameServerMatch()
	{
		ActiveMatch = null;
		TransitionToServerIdle();
	}

	internal void NotifyPlayerDiedOnGameServer(string playerId)
	{
		ServerRpcMethods.NotifyMatchPlayerDied(playerId);
	}

	internal void NotifyPlayerDisconnectGameServer(string playerId)
	{
		ServerRpcMethods.NotifyPlayerDisconnectGameServer(playerId);
	}

	[MetaServerRpc]
	public void NotifyPlayerDisconnectMasterServer( string playerId )
	{
		// Do nothing
	}

	[MetaServerRpc]
	public GameServerStatus GameServerActiveMatchHeartbeat()
	{
		GameServerStatus status;
		status.Running = Conductor.inst.stillRunning;
		status.NumHumanPlayers = 0;
		// The human player count stays 0 when the match is not running or no stats are available.
		if (status.Running)
		{
			MatchStats stats = MatchStatsTracker.inst.GetMatchStats();
			if (stats != null)
			{
				status.NumHumanPlayers = stats.GetHumanPlayerNumber();
			}
		}

		return status;
	}

	private static void TransitionToServerIdle()
	{
		// Stops the network server only if a manager exists, then loads the empty scene in either
		// case.
		if( KTNetworkManager.inst != null ) {
			KTNetworkManager.inst.StopServer();
		}
		SceneManager.LoadScene( "Empty" );
	}
}
