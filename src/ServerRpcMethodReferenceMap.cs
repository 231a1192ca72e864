/*
 * Dispatches RPC calls from the metagame side by method name. The constructor maps each of five
 * names to a static wrapper, and InvokeRpcMethod looks up the name and passes the JSON parameter
 * array to it. Each wrapper reads positional parameters from the array and forwards them to
 * ServerMetagameNetworkManager.inst. Every wrapper returns null except the heartbeat, which
 * returns the server status.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class ServerRpcMethodReferenceMap : RpcReferenceMap
{
    private delegate object RpcMethodWrapper(JArray jaParams);

    private readonly Dictionary<string, RpcMethodWrapper> serverMethods;

    public ServerRpcMethodReferenceMap()
    {
        this.serverMethods = new Dictionary<string, RpcMethodWrapper>
        {
            {RpcMethod.StartGameServerMatch, StartGameServerMatch},
            {RpcMethod.AckNotifyGameServerMatchFinished, AckNotifyGameServerMatchFinished},
            {RpcMethod.TerminateGameServerMatch, TerminateGameServerMatch},
            {RpcMethod.NotifyPlayerDisconnectMasterServer, NotifyPlayerDisconnectMasterServer},
            {RpcMethod.GameServerActiveMatchHeartbeat, GameServerActiveMatchHeartbeat},
        };
    }

    public override object InvokeRpcMethod(string rpcMethod, JArray jaParams)
    {
        // An unregistered name is logged and returns null, which looks the same as the result of a
        // wrapper that returns nothing.
        if (this.serverMethods.ContainsKey(rpcMethod))
        {
            return this.serverMethods[rpcMethod](jaParams);
        }

        Debug.LogErrorFormat("Trying to invoke method not registered for use | Method : {0}", rpcMethod);
        return null;
    }

    static class RpcMethod
    {
        public const string StartGameServerMatch = "StartGameServerMatch";
        public const string AckNotifyGameServerMatchFinished = "AckNotifyGameServerMatchFinished";
        public const string TerminateGameServerMatch = "TerminateGameServerMatch";
        public const string NotifyPlayerDisconnectMasterServer = "NotifyPlayerDisconnectMasterServer";
        public const string GameServerActiveMatchHeartbeat = "GameServerActiveMatchHeartbeat";
    }

    /// <summary>
    /// Expects seven parameters in order: port, map id, match token, mode, modifiers, match id and
    /// players. Map id and token are passed to the manager in swapped order to fit its signature.
    /// </summary>
    private static object StartGameServerMatch(JArray jaParams)
    {
        int port = jaParams[0].ToObject<int>();
        string mapId = jaParams[1].ToObject<string>();
        string matchToken = jaParams[2].ToObject<string>();
        GameModeWithOptions mode = jaParams[3].ToObject<GameModeWithOptions>();
        GameModifier [] modifiers = jaParams[4].ToObject<GameModifier []>();
        string matchId = jaParams[5].ToObject<string>();
        PlayerInfo[] players = jaParams[6].ToObject<PlayerInfo[]> ();

		ServerMetagameNetworkManager.inst.StartGameServerMatch(port, matchToken, mapId, mode, modifiers, matchId, players );

        return null;
    }

    private static object AckNotifyGameServerMatchFinished(JArray jaParams)
    {
        string token = jaParams[0].ToObject<string>();
        int exitCode = jaParams[1].ToObject<int>();
		ServerMetagameNetworkManager.inst.AckNotifyGameServerMatchFinished(token, exitCode);
        return null;
    }

	private static object TerminateGameServerMatch(JArray jaParams)
	{
		ServerMetagameNetworkManager.inst.TerminateGameServerMatch();
		return null;
	}

    private static object NotifyPlayerDisconnectMasterServer(JArray jaParams)
    {
        // Only the first parameter, the player's id, is read.
        string PlayerId = jaParams[0].ToObject<string>();
		ServerMetagameNetworkManager.inst.NotifyPlayerDisconnectMasterServer(PlayerId);
        return null;
    }

    private static object GameServerActiveMatchHeartbeat(JArray jaParams)
    {
        GameServerStatus status = ServerMetagameNetworkManager.inst.GameServerActiveMatchHeartbeat();
        return status;
    }
}
