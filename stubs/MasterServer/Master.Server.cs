// Part of the master server stand-in: the match server's calls. A match server that announces
// itself is given the match named on the command line; while it runs, the master sends the
// heartbeat every few seconds; the results it reports are printed and acknowledged, and a match
// ready to terminate is terminated (then the next round starts, or the master stops).
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class Master
{
	const double HeartbeatSeconds = 5;

	int matchCounter;
	int matchesFinished;

	public void NotifyGameServerInstanceSpawned(string instanceId)
	{
		Caller.InstanceId = instanceId;
		Console.WriteLine("[master] match server " + instanceId + " is idle");
		if (options.mode != null)
		{
			StartMatch(Caller);
		}
	}

	/// <summary>
	/// Starts the command line's match on the match server: StartGameServerMatch(port, map, match id,
	/// mode, modifiers, event id, players). Without players the match is filled with bots.
	/// </summary>
	void StartMatch(Peer server)
	{
		string matchId = "Match" + (++matchCounter);
		var players = options.players.Select((token, i) => new PlayerInfo
		{
			team = i % 2,
			hero = new PlayerAccountMatchHero("Sniper") { playerId = token, playerName = NameOf(token) },
		}).ToArray();
		var mode = new GameModeWithOptions(options.mode, options.modeOptions);
		Console.WriteLine("[master] starting " + matchId + " (" + mode + " on " + options.map + ", port " + options.matchPort + ", " + (players.Length == 0 ? "bots only" : "players " + string.Join(",", options.players)) + ") on " + server);
		server.MatchId = matchId;
		server.Call("StartGameServerMatch", options.matchPort, options.map, matchId, mode, options.modifiers, string.Empty, players);
		Heartbeat(server, matchId);
		OnMatchStarted(server, matchId, options.matchPort, options.map, mode, options.modifiers, players);
	}

	// The client's matches (Master.Match.cs) follow the match servers through these.
	partial void OnMatchStarted(Peer server, string matchId, int port, string map, GameModeWithOptions mode, GameModifier[] modifiers, PlayerInfo[] players);
	partial void OnMatchFinished(Peer server, MatchStats stats);
	partial void OnMatchTerminated(Peer server);

	void Heartbeat(Peer server, string matchId)
	{
		After(HeartbeatSeconds, () =>
		{
			if (server.Closed || server.MatchId != matchId)
			{
				return;
			}
			server.Request("GameServerActiveMatchHeartbeat", status => Console.WriteLine("[master] heartbeat " + matchId + ": " + status.ToString(Formatting.None)));
			Heartbeat(server, matchId);
		});
	}

	public void NotifyGameServerMatchFinished(JObject stats, int teamId)
	{
		string matchId = (string)stats["matchId"];
		Console.WriteLine("[master] " + matchId + " finished" + (teamId >= 0 ? " for team " + teamId : "") + " on " + Caller + ":");
		MatchStats matchStats = stats.ToObject<MatchStats>();
		Console.WriteLine("[master]   mode " + matchStats.gameMode + ", map " + matchStats.map + ", duration " + matchStats.duration + " s, result " + matchStats.result);
		foreach (MatchPlayer player in matchStats.players ?? new MatchPlayer[0])
		{
			Console.WriteLine("[master]   team " + player.team + " #" + player.id + " " + player.playerName + " (" + player.hero?.heroId + ", " + (player.humanControlled ? "human" : "bot") + "): place " + player.resultOrder + ", " + string.Join(", ", player.data.Select(d => d.Key + " " + d.Value)));
		}
		Console.WriteLine("[master]   stats " + stats.ToString(Formatting.None));
		Caller.Call("AckNotifyGameServerMatchFinished", matchId, teamId);
		OnMatchFinished(Caller, matchStats);
	}

	public void NotifyGameServerMatchReadyToTerminate()
	{
		Console.WriteLine("[master] terminating the match on " + Caller);
		Caller.Call("TerminateGameServerMatch");
		Caller.MatchId = null;
		OnMatchTerminated(Caller);
		matchesFinished++;
		if (options.rounds > 0 && matchesFinished >= options.rounds)
		{
			After(1, Stop);
		}
		else if (options.rounds > 0)
		{
			Peer server = Caller;
			After(1, () => StartMatch(server));
		}
	}

	public void NotifyPlayerConnectGameServer(string playerId)
	{
		Console.WriteLine("[master] player " + playerId + " joined the match on " + Caller);
	}

	public void NotifyPlayerDisconnectGameServer(string playerId)
	{
		Console.WriteLine("[master] player " + playerId + " left the match on " + Caller);
	}

	public void NotifyMatchPlayerDied(string playerId)
	{
		Console.WriteLine("[master] player " + playerId + " died in the match on " + Caller);
	}
}
