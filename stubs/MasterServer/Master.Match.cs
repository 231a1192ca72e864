// Part of the master server stand-in: the client's match. A client entering matchmaking is seated
// in a running match that expects its player, or else the master starts a match for it on an idle
// match server (the caller plus bots); either way it tells the client ConnectToGame with the match
// server's address and port. When the match server reports the result, the master gives each
// rewarded human's account its coins and chest, keeps the stats for GetMatchStats and tells each
// human's client NotifyMatchFinished.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Master
{
	/// <summary>
	/// A match running on a match server: where clients connect, and who is expected.
	/// </summary>
	class RunningMatch
	{
		public Peer server;
		public string id;
		public int port;
		public string map;
		public GameModeWithOptions mode;
		public GameModifier[] modifiers;
		public PlayerInfo[] players;
		public readonly List<Peer> clients = new List<Peer>();
	}

	readonly List<RunningMatch> runningMatches = new List<RunningMatch>();
	readonly Dictionary<string, MatchStats> finishedMatches = new Dictionary<string, MatchStats>();
	int clientMatchCounter;

	public bool EnterMatchmaking(string eventId, string heroId)
	{
		Peer client = Caller;
		string playerId = client.PlayerId;
		if (string.IsNullOrEmpty(playerId))
		{
			throw new RpcException(ServerErrorCode.None, "not logged in");
		}
		client.Call("NotifyEnteredMatchMaking");

		RunningMatch match = runningMatches.FirstOrDefault(m => !m.server.Closed && m.players.Any(p => p.hero != null && p.hero.playerId == playerId));
		if (match == null)
		{
			Peer server = Peers.FirstOrDefault(p => p.InstanceId != null && !p.Closed && runningMatches.All(m => m.server != p));
			if (server == null)
			{
				Console.WriteLine("[master] no idle match server for " + playerId);
				client.Call("NotifyLeftMatchMaking");
				client.Call("NotifyStartMatchFailed");
				return false;
			}
			match = StartClientMatch(server, playerId, heroId, eventId);
		}

		match.clients.Add(client);
		client.Call("NotifyLeftMatchMaking");
		Console.WriteLine("[master] " + playerId + " joins " + match.id + " at 127.0.0.1:" + match.port);
		client.Call("ConnectToGame", match.id, playerId, "127.0.0.1", match.port, match.map, match.mode, match.modifiers);
		return true;
	}

	public void LeaveMatchmaking()
	{
		Caller.Call("NotifyLeftMatchMaking");
	}

	public MatchStats GetMatchStats(string matchId)
	{
		MatchStats stats;
		if (!finishedMatches.TryGetValue(matchId, out stats))
		{
			throw new RpcException(ServerErrorCode.None, "no stats for match " + matchId);
		}
		return stats;
	}

	/// <summary>
	/// The player's hero on the given map and mode, with the event's modifiers (the command line's
	/// for a match of no event of the master), the rest of the match filled with bots.
	/// </summary>
	RunningMatch StartClientMatch(Peer server, string playerId, string heroId, string eventId)
	{
		string matchId = "ClientMatch" + (++clientMatchCounter);
		var players = new[]
		{
			new PlayerInfo { team = 0, hero = new PlayerAccountMatchHero(heroId) { playerId = playerId, playerName = NameOf(playerId) } },
		};
		MetaEvent metaEvent = GetMetaEvents().Find(e => e.eventId == eventId);
		GameModifier[] modifiers = metaEvent != null ? metaEvent.modifiers : options.modifiers;
		var mode = new GameModeWithOptions(options.mode ?? MatchInfo.DefaultMode, options.modeOptions);
		Console.WriteLine("[master] starting " + matchId + " (" + mode + " on " + options.map + ", port " + options.matchPort + ") for " + playerId + " on " + server);
		server.MatchId = matchId;
		server.Call("StartGameServerMatch", options.matchPort, options.map, matchId, mode, modifiers, eventId, players);
		Heartbeat(server, matchId);
		OnMatchStarted(server, matchId, options.matchPort, options.map, mode, modifiers, players);
		return runningMatches.Last();
	}

	partial void OnMatchStarted(Peer server, string matchId, int port, string map, GameModeWithOptions mode, GameModifier[] modifiers, PlayerInfo[] players)
	{
		runningMatches.RemoveAll(m => m.server == server);
		runningMatches.Add(new RunningMatch { server = server, id = matchId, port = port, map = map, mode = mode, modifiers = modifiers, players = players });
	}

	partial void OnMatchFinished(Peer server, MatchStats stats)
	{
		AwardMatch(stats);
		RunningMatch match = runningMatches.FirstOrDefault(m => m.server == server);
		finishedMatches[match != null ? match.id : stats.matchId] = stats;
		if (match == null)
		{
			return;
		}
		foreach (Peer client in match.clients.Where(c => !c.Closed))
		{
			client.Call("NotifyMatchFinished", match.id);
		}
		match.clients.Clear();
	}

	/// <summary>
	/// Each human that the match server marks earnedRewards gets the game's coins for the match
	/// (PlayerAccount.CalculateCoinsForMatch; coinsEarned from the coins before to those after, as
	/// TutorialSequenceManager.ModifyMatchStats fills it) and, for a winner with an empty chest slot,
	/// the next chest of the cycle (AdvanceChestCycle) at the account's level; both are kept in the
	/// stored account. The code holds no rule for trophies: trophiesEarned stays empty.
	/// </summary>
	void AwardMatch(MatchStats stats)
	{
		foreach (MatchPlayer player in stats.players ?? new MatchPlayer[0])
		{
			StoredAccount stored;
			if (!player.humanControlled || !player.earnedRewards || player.playerId == null || !accounts.TryGetValue(player.playerId, out stored))
			{
				continue;
			}
			PlayerAccount account = stored.account;
			int coins = account.inventory[PlayerAccount.Coins.Id];
			account.AddToInventory(PlayerAccount.Coins, account.CalculateCoinsForMatch(account.GetHero(player.hero.heroId), player, stats));
			player.coinsEarned = new IntRange { min = coins, max = account.inventory[PlayerAccount.Coins.Id] };
			PlayerAccountChest slot = account.chests.FirstEmpty();
			if (player.IsWinnerInMatch(stats) && slot != null)
			{
				ProtoChestSharedData chest = account.chests.AdvanceChestCycle().Data<ProtoChestSharedData>();
				player.chestReward = slot.chestId = ProtoSingleton<ProtoAvailableChestList>.inst.GetChestWithLevel(chest, account.accountLevel).id;
				slot.timestamp = default(DateTime);
			}
			Console.WriteLine("[master] " + account.playerId + " earned " + player.coinsEarned.total + " coins" + (player.chestReward != null ? " and " + player.chestReward : ""));
		}
	}

	partial void OnMatchTerminated(Peer server)
	{
		runningMatches.RemoveAll(m => m.server == server);
	}
}
