using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// The master stand-in's side of a server match, through its process and a match server's: a
/// player (MetagameTests.Player, speaking as the game client does) enters an event's matchmaking
/// and stays away from the match, so the match server plays its hero and counts it a human
/// earning rewards. The master hands the match the account's name and the event's modifiers, and
/// the finished match's rewards to the account.
/// </summary>
public class MasterMatchTests
{
	sealed class Run : IDisposable
	{
		public readonly MasterRun master;
		public readonly MetagameTests.Player player;
		readonly MasterRun server;

		/// <summary>The master with the options, its match server idle, and a new player logged in.</summary>
		public Run(string options)
		{
			int port = ServerTests.FreePort();
			master = MasterRun.Master("-port=" + port + " -matchPort=" + ServerTests.FreePort() + " " + options);
			server = new MasterRun("Host.dll", "-server -masterAddr=127.0.0.1 -masterPort=" + port + " -instanceId=1");
			Assert.True(master.WaitFor("is idle", 60));
			player = new MetagameTests.Player(port);
		}

		public MetaEvent FirstEvent
		{
			get { return player.Ok<List<MetaEvent>>(ClientRpcMethods.GetMetaEvents())[0]; }
		}

		/// <summary>The player's n-th match in the event, once it finished and the match server is idle again.</summary>
		public MatchStats Play(int n, string eventId)
		{
			Assert.True(player.Ok<bool>(ClientRpcMethods.EnterMatchmaking(eventId, PlayerAccount.StartingHero.Id)));
			string matchId = (string)player.Hears("ConnectToGame", p => (string)p[0] == "ClientMatch" + n)[0];
			player.Hears("NotifyMatchFinished", p => (string)p[0] == matchId, 90);
			Assert.True(SpinWait.SpinUntil(() => Regex.Matches(master.Output, "terminating the match").Count >= n, 30000));
			return player.Ok<MatchStats>(ClientRpcMethods.GetMatchStats(matchId));
		}

		public void Dispose()
		{
			player.Dispose();
			master.Dispose();
			server.Dispose();
		}
	}

	/// <summary>
	/// Each rewarded human gets the game's coins for the result (PlayerAccount.CalculateCoinsForMatch),
	/// coinsEarned running from the coins before to those after, and a winner the cycle's next chest
	/// (AdvanceChestCycle) in the first empty slot; the stored account keeps both. The bots decide
	/// the matches: the player plays until one is won.
	/// </summary>
	[Fact]
	public void AFinishedMatchPaysTheRewardedHumansCoinsAndAWinnerTheCyclesChest()
	{
		using (var run = new Run("-options=45,1"))
		{
			string eventId = run.FirstEvent.eventId;
			for (int n = 1; ; n++)
			{
				PlayerAccount before = run.player.Account;
				MatchStats stats = run.Play(n, eventId);
				MatchPlayer me = stats.GetPlayer(run.player.id);
				Assert.True(me.earnedRewards);
				int coins = before.inventory[PlayerAccount.Coins.Id];
				Assert.Equal(coins, me.coinsEarned.min);
				Assert.Equal(coins + before.CalculateCoinsForMatch(null, me, stats), me.coinsEarned.max);
				PlayerAccount after = run.player.Account;
				Assert.Equal(me.coinsEarned.max, after.inventory[PlayerAccount.Coins.Id]);
				Assert.Equal(0, me.trophiesEarned.max);
				if (me.IsWinnerInMatch(stats))
				{
					Assert.Equal("Chest_Silver_1", me.chestReward);
					Assert.Equal(me.chestReward, after.chests.chestSlots[0].chestId);
					Assert.Equal(1, after.chests.chestCycleIndex);
					break;
				}
				Assert.Null(me.chestReward);
				Assert.True(n < 8, "no match won in 8");
			}
		}
	}

	/// <summary>The master starts a player's match under the account's name, which the match's stats carry back.</summary>
	[Fact]
	public void AMatchNamesItsPlayerByTheAccountsName()
	{
		using (var run = new Run("-options=45,1"))
		{
			run.player.Ok<bool>(ClientRpcMethods.SetPlayerName("Zed"));
			MatchStats stats = run.Play(1, run.FirstEvent.eventId);
			Assert.Equal("Zed", stats.GetPlayer(run.player.id).playerName);
			Assert.Contains(" Zed (" + PlayerAccount.StartingHero.Id + ", human)", run.master.Output);
		}
	}

	/// <summary>
	/// -modifiers= gives the master's events and matches their modifiers: Mod_Mirror's hero is the
	/// event's only choice (MetaEvent.FilterAllowedCharacterSelection), and the event's match, which
	/// matchmaking hands the modifier, puts every player on it (ServerNetworkHandler.LockHeroId).
	/// The account may select that hero for the event without owning it, not for no event.
	/// </summary>
	[Fact]
	public void AnEventsModifierReachesItsMatch()
	{
		using (var run = new Run("-options=45,1 -modifiers=Mod_Mirror:Sniper"))
		{
			MetaEvent metaEvent = run.FirstEvent;
			Assert.Equal("[Mod_Mirror:Sniper]", metaEvent.modifiers.Single().ToString());
			Assert.Equal(new[] { "Sniper" }, metaEvent.FilterAllowedCharacters(run.player.Account));
			Assert.False(run.player.Ok<bool>(ClientRpcMethods.UpdateSelectedHeroId("Sniper", null)));
			Assert.False(run.player.Ok<bool>(ClientRpcMethods.UpdateSelectedHeroId(PlayerAccount.StartingHero.Id, metaEvent.eventId)));
			Assert.True(run.player.Ok<bool>(ClientRpcMethods.UpdateSelectedHeroId("Sniper", metaEvent.eventId)));
			MatchStats stats = run.Play(1, metaEvent.eventId);
			Assert.Equal("Mod_Mirror", stats.gameModifiers.Single().id);
			Assert.All(stats.players, p => Assert.Equal("Sniper", p.hero.heroId));
		}
	}
}
