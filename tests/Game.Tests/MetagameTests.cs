/*
 * Tests the metagame in two ways. Rules such as chest opening, chest drops and deep copying are
 * called directly on in-process objects. Chests, heroes, events, guilds and parties go through a
 * master server program running in a separate process. The class fixture starts one master on a
 * free port for every test here. Each Player opens its own MasterClient connection, logs in as a
 * new account and sends RPCs, pumping the client with Tick until an answer or a call from the
 * master arrives; Heard records the master's calls, which Hears searches. The guild-limit test
 * starts its own master, so its accounts and guild names stay apart from the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The metagame: chests, heroes, events, guilds, leaderboards, parties. Each runs as a user runs
/// it (the master stand-in and game clients); the rules through the game's shared code.
/// </summary>
public class MetagameTests : IClassFixture<MetagameTests.Master>
{
	/// <summary>One master stand-in for these tests, new accounts given what the tests spend.</summary>
	public sealed class Master : IDisposable
	{
		/// <summary>
		/// Copied by the test class constructor, so every test in the class talks to this one
		/// master.
		/// </summary>
		public readonly int port;
		readonly MasterRun run;

		public Master()
		{
			run = StartMaster(out port);
		}

		public void Dispose()
		{
			run.Dispose();
		}
	}

	readonly int port;

	public MetagameTests(Master master)
	{
		port = master.port;
	}

	/// <summary>
	/// A player at the master stand-in, speaking as the game client does (MasterClient,
	/// ClientRpcMethods): its calls' answers, and the master's calls to it as they arrive.
	/// </summary>
	internal sealed class Player : IDisposable
	{
		/// <summary>
		/// Takes the master's calls on this client and records each in arrival order. Only
		/// ValidateVersion gets an answer: the client's own version, so the master's version check
		/// passes.
		/// </summary>
		class Heard : RpcReferenceMap
		{
			public readonly List<KeyValuePair<string, JArray>> calls = new List<KeyValuePair<string, JArray>>();

			public override object InvokeRpcMethod(string rpcMethod, JArray jaParams)
			{
				calls.Add(new KeyValuePair<string, JArray>(rpcMethod, jaParams));
				return rpcMethod == "ValidateVersion" ? ClientMetagameNetworkManager.ClientVersion : null;
			}
		}

		readonly Heard heard = new Heard();
		readonly MasterClient mc;
		public readonly string id;

		public Player(int port)
		{
			bool connected = false;
			// The callback sets connected once the link is up; mc is assigned through ref, which a
			// readonly field allows inside the constructor.
			MasterClient.CreateMasterClient(ref mc, heard, "127.0.0.1", port, () => connected = true, null, null);
			Tick(() => connected);
			// Empty credentials give a new account holding the fixture's grant; id is that
			// account's player id.
			id = Ok<RpcLoginResult>(ClientRpcMethods.Login("", "", ClientMetagameNetworkManager.ClientVersion)).playerId;
		}

		public RpcResult<T> Call<T>(ClientRpcMethods.RpcCall call)
		{
			// The call is sent, then polled: Tick pumps the client until keepWaiting clears, and r
			// holds the decoded result.
			var rpc = new MasterClient.InvokeRemoteAsync<RpcResult<T>>(mc, null, call.method, call.args);
			rpc.Send();
			Tick(() => !rpc.keepWaiting);
			return rpc.r;
		}

		public T Ok<T>(ClientRpcMethods.RpcCall call)
		{
			RpcResult<T> result = Call<T>(call);
			// The failure message joins the method name with the master's error text.
			Assert.True(result.success, call.method + ": " + result.errorDescription);
			return result.value;
		}

		public ServerErrorCode Refused<T>(ClientRpcMethods.RpcCall call)
		{
			RpcResult<T> result = Call<T>(call);
			// Returns the error code, which may be None: several refusals below carry no code.
			Assert.False(result.success, call.method + " was not refused");
			return result.errorCode;
		}

		public PlayerAccount Account
		{
			// Fetched again on each read, so it reflects the latest call.
			get { return Ok<PlayerAccount>(ClientRpcMethods.GetPlayerAccountData(id)); }
		}

		/// <summary>The parameters of the master's last call of that method to this player (that match), once it came.</summary>
		public JArray Hears(string method, Func<JArray, bool> match = null, int seconds = 10)
		{
			// Matches on method name and, if given, on the parameters; calls heard before this
			// wait count too.
			Predicate<KeyValuePair<string, JArray>> heardIt = c => c.Key == method && (match == null || match(c.Value));
			Tick(() => heard.calls.Exists(heardIt), seconds);
			// The last match is returned, so repeated notices of one kind give the newest.
			return heard.calls.FindLast(heardIt).Value;
		}

		void Tick(Func<bool> done, int seconds = 10)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done())
			{
				// Fails the test when time runs out instead of returning; each pass pumps the
				// client once and sleeps a millisecond.
				Assert.True(DateTime.UtcNow < end, "timed out");
				mc.Tick();
				Thread.Sleep(1);
			}
		}

		public void Dispose()
		{
			mc.Disable();
		}
	}

	/// <summary>The master stand-in on a free port, new accounts given what the tests spend.</summary>
	static MasterRun StartMaster(out int port, string grant = "Coins:3000,Gems:100,Commando_Card:10")
	{
		// Port 0 lets the OS pick a free port; the listener is stopped so the master can bind it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return MasterRun.Master("-port=" + port + " -grant=" + grant);
	}

	static PlayerAccount NewAccount(params string[] slotChests)
	{
		// An in-memory account with one slot per given chest id, used without any master.
		var account = new PlayerAccount
		{
			playerId = "P",
			accountLevel = 1,
			inventory = new Dictionary<string, int>(),
			heroes = new List<PlayerAccountHero>(),
			items = new List<PlayerAccountItem>(),
			chests = new PlayerAccountChestCollection { chestSlots = slotChests.Select(id => new PlayerAccountChest { chestId = id }).ToList() },
		};
		account.AddToInventory("Commando_Card", 1);
		return account;
	}

	[Fact]
	public void ASlotChestOpensWhenItsTimeIsUpOrForGemsAndFreeChestsComeTwoAtMost()
	{
		PlayerAccount account = NewAccount("Chest_Silver_1");
		PlayerAccountChest slot = account.chests.chestSlots[0];

		// A slot chest that hasn't been unlocked doesn't open instantly; CheckOpenChest returns a
		// reason string on refusal and null when allowed.
		Assert.NotNull(ChestManager.CheckOpenChest(account, 0, ChestManager.ChestMethod.Instant, "Chest_Silver_1"));
		// Timed here is paid in gems, so with none it is refused.
		Assert.Equal("not enough gems", ChestManager.CheckOpenChest(account, 0, ChestManager.ChestMethod.Timed, "Chest_Silver_1"));
		int gems = PlayerAccount.GetUnlockGems(slot);
		Assert.Equal(18, gems);
		// Worked: 18 gems are needed and 23 given, so paying leaves 5 and empties the slot.
		account.AddToInventory("Gems", gems + 5);
		Assert.Null(ChestManager.CheckOpenChest(account, 0, ChestManager.ChestMethod.Timed, "Chest_Silver_1"));
		ChestManager.PayForChest(account, 0, ChestManager.ChestMethod.Timed, "Chest_Silver_1");
		Assert.Equal(5, account.inventory["Gems"]);
		Assert.True(string.IsNullOrEmpty(slot.chestId));

		slot.chestId = "Chest_Gold_1";
		// A timestamp a minute in the past makes the gold chest ready for an instant open, but
		// only under the chest id actually in the slot.
		slot.timestamp = DateTime.UtcNow.AddMinutes(-1);
		Assert.Null(ChestManager.CheckOpenChest(account, 0, ChestManager.ChestMethod.Instant, "Chest_Gold_1"));
		Assert.NotNull(ChestManager.CheckOpenChest(account, 0, ChestManager.ChestMethod.Instant, "Chest_Silver_1"));
		// OpenPaid with slot -1 is refused, since 5 gems are not enough.
		Assert.Equal("not enough gems", ChestManager.CheckOpenChest(account, -1, ChestManager.ChestMethod.OpenPaid, "Chest_Gold_1"));

		// Two free chests are available; once two are paid for, a third is refused.
		Assert.Equal(2, account.chests.NumFreeChestsAvailable());
		ChestManager.PayForChest(account, -1, ChestManager.ChestMethod.Free, "Chest_Free_1");
		ChestManager.PayForChest(account, -1, ChestManager.ChestMethod.Free, "Chest_Free_1");
		Assert.NotNull(ChestManager.CheckOpenChest(account, -1, ChestManager.ChestMethod.Free, "Chest_Free_1"));
		// An inventory chest the account doesn't hold is refused.
		Assert.NotNull(ChestManager.CheckOpenChest(account, -1, ChestManager.ChestMethod.Inventory, "Chest_Epic_1"));
	}

	[Fact]
	public void AChestDropsWhatItsDataNamesAtItsLevel()
	{
		PlayerAccount account = NewAccount();
		ProtoChest chest = ProtoDatabase.Get<ProtoChest>("Chest_Silver_1");
		var drops = new List<PlayerAccountChestDrop>();
		// Earlier drops are passed in, so each draw sees what came before; the distinct-card check
		// below relies on this.
		for (int i = 0; i < 200; i++)
			drops.Add(ProtoMetagameTuning.inst.GetRandomDrop(chest, account, drops));

		List<string> commons = AvailableLoadoutHelper.AllAvailableHeroIdsWithRarity(Rarity.Common, 1).ConvertAll(h => h + "_Card");
		Assert.All(drops, d => Assert.Contains(d.dropData, chest.drops));
		Assert.All(drops.Where(d => d.dropData.type == ProtoChest.DropType.CoinsSmall), d => Assert.Equal(("Coins", 10), (d.reward, d.amount)));
		Assert.All(drops.Where(d => d.dropData.type == ProtoChest.DropType.Gems), d => Assert.Equal(("Gems", 2), (d.reward, d.amount)));
		// Common card drops come from the heroes available at Common rarity and level 1.
		Assert.All(drops.Where(d => d.dropData.type == ProtoChest.DropType.HeroCardCommon), d => Assert.Contains(d.reward, commons));
		int coins = drops.Count(d => d.reward == "Coins");
		// Coins make up 90 to 150 of the 200 draws, a range that leaves room for randomness.
		Assert.InRange(coins, 90, 150);
		// The first card drops, as many as there are common heroes, are all different.
		Assert.Equal(commons.Count, drops.Where(d => d.reward.EndsWith("_Card")).Take(commons.Count).Distinct().Count());

		// A duplicate card of a rarity the player owns no hero of falls back to coins.
		var dupes = new ProtoChest { id = "Chest_Silver_2", drops = new[] { new ProtoChest.ChestDrop { type = ProtoChest.DropType.HeroCardDuplicateRare, chance = 1 } } };
		PlayerAccountChestDrop fallback = ProtoMetagameTuning.inst.GetRandomDrop(dupes, account, null);
		// 20 coins replace the duplicate rare card.
		Assert.Equal(("Coins", 20), (fallback.reward, fallback.amount));
	}

	[Fact]
	public void TheDeepCopierCopiesAGraphKeepingSharedAndCircularReferences()
	{
		var shared = new GuildPlayerInfo { playerId = "A" };
		var data = new GuildInfoFull();
		data.guildName = "Squad";
		data.guildMembers["A"] = shared;
		data.cardRequests["A"] = new GuildCardRequest { playerId = "A", completedDonations = new Dictionary<string, int> { { "B", 2 } } };
		// pair holds the shared member and itself, a cycle the copier has to keep.
		var pair = new object[2];
		pair[0] = shared;
		pair[1] = pair;

		GuildInfoFull copy = DeepCopy.DeepCopy.Copy(data);
		object[] pairCopy = DeepCopy.DeepCopy.Copy(pair);

		Assert.Equal("Squad", copy.guildName);
		// Members are copied rather than shared with the original.
		Assert.NotSame(data.guildMembers["A"], copy.guildMembers["A"]);
		// Changing the copy's nested dictionary leaves the original's value at 2, so nested
		// collections are copied too.
		copy.cardRequests["A"].completedDonations["B"] = 5;
		Assert.Equal(2, data.cardRequests["A"].completedDonations["B"]);
		// The cycle survives: the copied array's second element is the copy itself.
		Assert.Same(pairCopy, pairCopy[1]);
		Assert.NotSame(shared, pairCopy[0]);
		// A default-built GuildCreationData keeps its countryCode through a copy.
		Assert.Equal(new GuildCreationData().countryCode, DeepCopy.DeepCopy.Copy(new GuildCreationData()).countryCode);
	}

	[Fact]
	public void AChestInASlotUnlocksThenOpensIntoTheAccount()
	{
		using (var player = new Player(port))
		{
			player.Ok<TutorialChestAward>(ClientRpcMethods.AwardTutorialChest("MetagameTutorial_2", "Chest_Tutorial_1"));
			// Before unlocking, an instant open of slot 0 is refused with no error code.
			Assert.Equal(ServerErrorCode.None, player.Refused<PlayerAccountChestDrop[]>(ClientRpcMethods.OpenChest(0, ChestManager.ChestMethod.Instant, "Chest_Tutorial_1")));
			Assert.True(player.Ok<bool>(ClientRpcMethods.StartUnlockingChest(0)));
			// Sleeps half a second past the minimum unlock time so the open below finds the chest
			// ready.
			Thread.Sleep(PlayerAccountChest.MinUnlockTime + TimeSpan.FromSeconds(0.5));
			PlayerAccountChestDrop[] drops = player.Ok<PlayerAccountChestDrop[]>(ClientRpcMethods.OpenChest(0, ChestManager.ChestMethod.Instant, "Chest_Tutorial_1"));

			PlayerAccountChestDrop drop = Assert.Single(drops);
			PlayerAccount account = player.Account;
			Assert.True(string.IsNullOrEmpty(account.chests.chestSlots[0].chestId));
			// A card drop must have added its hero; any other drop is checked against the grant,
			// 3000 coins or else 100 gems, plus the amount.
			if (drop.reward.EndsWith("_Card"))
				Assert.NotNull(account.GetHero(drop.RewardId));
			else
				Assert.Equal((drop.reward == "Coins" ? 3000 : 100) + drop.amount, account.inventory[drop.reward]);
		}
	}

	[Fact]
	public void AHeroIsSelectedForAnEventAndUpgradedForItsCardsAndCoins()
	{
		using (var player = new Player(port))
		{
			MetaEvent first = player.Ok<List<MetaEvent>>(ClientRpcMethods.GetMetaEvents()).Find(e => e.order == 0);
			// Titan is refused with false, while Commando, whose cards the grant gives, is
			// accepted.
			Assert.False(player.Ok<bool>(ClientRpcMethods.UpdateSelectedHeroId("Titan", first.eventId)));
			Assert.True(player.Ok<bool>(ClientRpcMethods.UpdateSelectedHeroId("Commando", first.eventId)));
			Assert.True(player.Ok<bool>(ClientRpcMethods.UpgradeHero("Commando", PlayerAccountHero.UpgradeCategory.Health)));

			PlayerAccount account = player.Account;
			Assert.Equal("Commando", account.selectedHeroId);
			// Worked: one health upgrade takes 2 of the 10 granted cards and 20 of the 3000 coins.
			Assert.Equal(1, account.GetHero("Commando").upgrades[PlayerAccountHero.UpgradeCategory.Health]);
			Assert.Equal(10 - 2, account.inventory["Commando_Card"]);
			Assert.Equal(3000 - 20, account.inventory["Coins"]);
		}
	}

	[Fact]
	public void TheEventsRunOnePerOrderWithTheModesTheDataHolds()
	{
		using (var player = new Player(port))
		{
			List<MetaEvent> events = player.Ok<List<MetaEvent>>(ClientRpcMethods.GetMetaEvents());
			// Exactly four events, one for each order from 0 to 3.
			Assert.Equal(new[] { 0, 1, 2, 3 }, events.Select(e => e.order).OrderBy(o => o));
			// Every event's mode and first map resolve in this process's data.
			Assert.All(events, e => Assert.True(e.IsActive && e.ShouldDisplay && ProtoGameMode.GetDataForMode(e.mode) != null && ProtoDatabase.Get<ProtoMapData>(e.mapIds[0]) != null));
		}
	}

	[Fact]
	public void AGuildIsCreatedFoundAndJoinedAndItsChatReachesEveryMember()
	{
		using (var ann = new Player(port))
		using (var bob = new Player(port))
		{
			GuildInfoFull created = ann.Ok<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(new GuildCreationData { guildName = "Night Owls" })).guildInfoFull;
			Assert.Equal(GuildRole.Leader, created.guildMembers[ann.id].role);
			// Creating a guild costs 1000 coins.
			Assert.Equal(3000 - 1000, ann.Account.inventory["Coins"]);

			// A lower-case part of the name finds exactly one guild on this shared master.
			GuildBaseInfo found = Assert.Single(bob.Ok<List<GuildBaseInfo>>(ClientRpcMethods.GuildSearch("owls")));
			GuildInfoFull joined = bob.Ok<GuildInfoFullResult>(ClientRpcMethods.JoinGuild(found.guildId)).guildInfoFull;
			Assert.Equal(2, joined.memberCount);
			// The master notifies the existing member; the second parameter carries the new
			// member's info.
			Assert.Equal(bob.id, ann.Hears("NotifyPlayerNewGuildMemberJoined")[1].ToObject<GuildPlayerInfo>().playerId);

			bob.Ok<bool>(ClientRpcMethods.GuildChat("hello squad"));
			foreach (Player member in new[] { ann, bob })
			{
				// Only Normal chat lines are matched, so other kinds of guild chat are skipped;
				// the sender hears its own line too.
				var line = member.Hears("NotifyGuildChat", c => c[0].ToObject<GuildChatMessage>().chatType == GuildChatType.Normal)[0].ToObject<GuildChatMessage>();
				Assert.Equal("hello squad", ((JObject)line.customObject).ToObject<GuildChatMessageNormal>().message);
			}

			List<LeaderboardPlayerSearchResult> board = ann.Ok<List<LeaderboardPlayerSearchResult>>(ClientRpcMethods.FetchPlayerLeaderboard(null, 100));
			// Both players appear in the top 100 fetched, and the joiner's entry shows the guild
			// name.
			Assert.Subset(new HashSet<string>(board.Select(r => r.playerId)), new HashSet<string> { ann.id, bob.id });
			Assert.All(board.Where(r => r.playerId == bob.id), r => Assert.Equal("Night Owls", r.guildName));
		}
	}

	[Fact]
	public void APartyAdvertisedInTheGuildInvitesAMateWhoJoinsIt()
	{
		using (var ann = new Player(port))
		using (var bob = new Player(port))
		{
			string guildId = ann.Ok<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(new GuildCreationData { guildName = "Larks" })).guildInfoFull.guildId;
			bob.Ok<GuildInfoFullResult>(ClientRpcMethods.JoinGuild(guildId));
			string eventId = ann.Ok<List<MetaEvent>>(ClientRpcMethods.GetMetaEvents())[0].eventId;
			PartyData party = ann.Ok<PartyData>(ClientRpcMethods.CreateParty(eventId, new PlayerAccountMatchHero("Commando")));
			// Advertising in the guild reaches the other member twice: as an invitation naming the
			// creator and as a party ad.
			ann.Ok<bool>(ClientRpcMethods.SetAdvertisePartyInGuild(party.partyId, true));

			Assert.Equal(ann.Account.playerName, (string)bob.Hears("NotifyPlayerPartyInvitation")[0]);
			PartyAdvertisement ad = bob.Hears("NotifyGuildMembersNewPartyAd")[0].ToObject<PartyAdvertisement>();
			// The join uses the party and event ids from the ad.
			PartyData joined = bob.Ok<PartyData>(ClientRpcMethods.JoinParty(ad.partyId, ad.eventId, new PlayerAccountMatchHero("Commando")));

			Assert.Equal(2, joined.members.Count);
			Assert.Equal(bob.id, ann.Hears("NotifyPartyMemberNewMemberJoined")[0].ToObject<PartyMember>().pamh.playerId);
			bob.Ok<bool>(ClientRpcMethods.SendPartyMsg("ready?"));
			// The party message text is the second parameter.
			Assert.Equal("ready?", (string)ann.Hears("NotifyPartyMemberMsg")[1]);
		}
	}

	[Fact]
	public void GuildsNeedAFreeNameAndTheirPriceKeepTheLeadersSettingsAndStopAtFiftyMembers()
	{
		int port;
		// Own master with a grant of 1000 coins, exactly the price of one guild.
		using (MasterRun master = StartMaster(out port, "Coins:1000"))
		{
			var players = new List<Player>();
			try
			{
				players.Add(new Player(port));
				// MAX_NUM_MEMBERS more players log in in parallel; AsOrdered keeps them in range
				// order.
				players.AddRange(Enumerable.Range(0, GuildBaseInfo.MAX_NUM_MEMBERS).AsParallel().AsOrdered().Select(i => new Player(port)));
				// The leader plus players 1 to MAX_NUM_MEMBERS - 1 fill the guild; late is the one
				// too many.
				Player leader = players[0], member = players[1], late = players[GuildBaseInfo.MAX_NUM_MEMBERS];
				// A blank name is refused with no error code.
				Assert.Equal(ServerErrorCode.None, leader.Refused<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(new GuildCreationData { guildName = "  " })));
				string guildId = leader.Ok<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(new GuildCreationData { guildName = "Owls" })).guildInfoFull.guildId;
				// Names compare without case, so OWLS is taken by Owls.
				Assert.Equal(ServerErrorCode.GuildCreateNameTaken, member.Refused<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(new GuildCreationData { guildName = "OWLS" })));

				for (int i = 1; i < GuildBaseInfo.MAX_NUM_MEMBERS; i++)
					players[i].Ok<GuildInfoFullResult>(ClientRpcMethods.JoinGuild(guildId));
				Assert.Equal(ServerErrorCode.GuildJoinFullAlready, late.Refused<GuildInfoFullResult>(ClientRpcMethods.JoinGuild(guildId)));

				var inviteOnly = new GuildCreationData { guildName = "Owls", guildType = GuildType.InviteOnly, description = "night" };
				// Only the leader may update the guild, and the members are notified.
				Assert.Equal(ServerErrorCode.GuildCouldntUpdateGuild, member.Refused<bool>(ClientRpcMethods.UpdateGuild(inviteOnly)));
				leader.Ok<bool>(ClientRpcMethods.UpdateGuild(inviteOnly));
				Assert.Equal("night", member.Hears("NotifyGuildUpdated")[0].ToObject<GuildCreationData>().description);
				// Even invite-only, a join request is refused while the roster is full.
				Assert.Equal(ServerErrorCode.GuildNewJoinRequestFullRoster, late.Refused<bool>(ClientRpcMethods.SendGuildJoinRequest(guildId, "me too")));

				leader.Ok<bool>(ClientRpcMethods.LeaveGuild());
				Assert.Equal(leader.id, (string)member.Hears("NotifyPlayerGuildMemberRemoved")[0]);
				// After the leader leaves, a remaining member holds the Leader role, seen through
				// a non-member's GetGuild.
				Assert.Equal(GuildRole.Leader, late.Ok<GuildInfoResult>(ClientRpcMethods.GetGuild(guildId)).guildInfo.guildMembers.Values.Max(m => m.role));
				// The leader's 1000 coins went on the first guild, so a second can't be paid for.
				Assert.Equal(ServerErrorCode.GuildCreateNotEnufCurrency, leader.Refused<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(new GuildCreationData { guildName = "Larks" })));
			}
			finally
			{
				// Every connection is closed even when an assert fails, before the master is
				// disposed.
				players.ForEach(p => p.Dispose());
			}
		}
	}
}
