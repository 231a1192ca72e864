/*
 * Sends game-server notices to the master server. Each method packs its arguments into a JSON
 * array in call order and invokes the remote method named by the matching constant. The master
 * client is held in a single static field, which SetMasterClient must fill before any notice is
 * sent.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class ServerRpcMethods
{
	private static MasterClient masterClient;

	public static void SetMasterClient( MasterClient mc )
	{
		masterClient = mc;
	}

	/** OUTBOUND (GAME TO MASTER) **/
	internal static void NotifyGameServerInstanceSpawned( string instanceId_ )
	{
		JArray args = new JArray() {
			JToken.FromObject(instanceId_)
		};
		masterClient.InvokeRemote( RpcMethod.NotifyGameServerInstanceSpawned, args );
	}

	internal static void NotifyGameServerMatchReadyToTerminate()
	{
		// This notice carries no arguments, so an empty array is sent.
		JArray args = new JArray() {};
		masterClient.InvokeRemote( RpcMethod.NotifyGameServerMatchReadyToTerminate, args );
	}

	internal static void NotifyGameServerMatchFinished( MatchStats stats, int teamId )
	{
		// The array order, stats then team id, is the order in which the remote call receives
		// them.
		JArray args = new JArray()
		{
			JToken.FromObject(stats),
			JToken.FromObject(teamId)
		};
		masterClient.InvokeRemote(RpcMethod.NotifyGameServerMatchFinished, args);
	}

	internal static void NotifyPlayerConnectGameServer( string playerId )
	{
		JArray args = new JArray() {
			JToken.FromObject(playerId)
		};
		masterClient.InvokeRemote( RpcMethod.NotifyPlayerConnectGameServer, args );
	}

	internal static void NotifyPlayerDisconnectGameServer( string playerId )
	{
		JArray args = new JArray() {
			JToken.FromObject(playerId)
		};
		masterClient.InvokeRemote( RpcMethod.NotifyPlayerDisconnectGameServer, args );
	}

	internal static void NotifyMatchPlayerDied( string playerId )
	{
		JArray args = new JArray() {
			JToken.FromObject(playerId)
		};
		masterClient.InvokeRemote( RpcMethod.NotifyMatchPlayerDied, args );
	}

	/// <summary>
	/// Remote method names, each spelled the same as the method here that sends it.
	/// </summary>
	private static class RpcMethod
	{
		public const string NotifyGameServerInstanceSpawned = "NotifyGameServerInstanceSpawned";
		public const string NotifyGameServerMatchReadyToTerminate = "NotifyGameServerMatchReadyToTerminate";
		public const string NotifyGameServerMatchFinished = "NotifyGameServerMatchFinished";
		public const string NotifyPlayerConnectGameServer = "NotifyPlayerConnectGameServer";
		public const string NotifyPlayerDisconnectGameServer = "NotifyPlayerDisconnectGameServer";
		public const string NotifyMatchPlayerDied = "NotifyMatchPlayerDied";
	}
}
