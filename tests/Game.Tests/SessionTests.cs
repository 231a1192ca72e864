using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The client session: the start's ClientBoot logs in to the master stand-in on 127.0.0.1 and
/// carries the account's calls; and the account arithmetic that the session's screens rest on.
/// </summary>
[Collection("Engine")]
public class SessionTests
{
	static readonly int Port = FreePort();

	/// <summary>A port free on 127.0.0.1 now (other runs of these tests may be going on beside).</summary>
	static int FreePort()
	{
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>Starts the client's ClientBoot against the master on Port, its PlayerPrefs in the folder.</summary>
	static void StartClient(string prefsFolder)
	{
		EnginePlayer.Reset();
		Application.SetPersistentDataPath(prefsFolder);
		Resources.Load<BuildSettingsData>("BuildSettingsData").serverPort = Port;
		Scenes.Register();
		// The main menu's screens are other tests'; here the session alone goes through the scenes.
		EnginePlayer.RegisterScene("MainMenu", () => { });
		EnginePlayer.Start("ClientBoot");
	}

	static bool FrameUntil(Func<bool> condition, int seconds = 20)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end) return false;
			EnginePlayer.Frame();
			Thread.Sleep(16);
		}
		return true;
	}

	static PlayerAccount Account { get { return PlayerAccountManager.inst != null ? PlayerAccountManager.inst.Account : null; } }

	/// <summary>
	/// Frames until the login took the game out of Boot, loaded the account and entered the main menu.
	/// </summary>
	static void LogIn()
	{
		bool mainMenu = false;
		MetagameManager.inst.StateEntered[MetagameManager.State.MainMenu] += () => mainMenu = true;
		Assert.True(FrameUntil(() => mainMenu && Account != null));
	}

	/// <summary>
	/// A new device gets a new account and leaves Boot; a name set through the queue is kept by
	/// the master, and the next start logs in to the same account.
	/// </summary>
	[Fact]
	public void LoginLoadsANewAccountAndTheMasterKeepsItsChanges()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			string prefs = Directory.CreateTempSubdirectory("session").FullName;
			StartClient(prefs);
			LogIn();
			string playerId = ClientMetagameNetworkManager.inst.playerId;
			Assert.Contains("new account " + playerId, master.Output);
			Assert.Equal(playerId, Account.playerId);
			Assert.Equal(4, Account.chests.chestSlots.Count);
			Assert.NotNull(Account.GetHero(PlayerAccount.StartingHero.Id));

			PlayerAccountManager.inst.SetPlayerName("Ann");
			Assert.True(FrameUntil(() => master.Output.Contains("is now named Ann")));

			StartClient(prefs);
			LogIn();
			Assert.Equal(playerId, ClientMetagameNetworkManager.inst.playerId);
			Assert.Equal("Ann", Account.playerName);
			EnginePlayer.Reset();
		}
	}

	/// <summary>
	/// The back key's leave dialog reloads: the session starts over, its login goes through
	/// Prepare to the main menu again, as the first login did.
	/// </summary>
	[Fact]
	public void AReloadFromTheBackKeysDialogGoesThroughPrepareToTheMainMenu()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			// The tutorial (its match at once) is off, as with -isFreshPlayerAccount.
			typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, true);
			StartClient(Directory.CreateTempSubdirectory("session").FullName);
			LogIn();
			typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, false);
			Program.Handle("key Escape");
			Assert.True(FrameUntil(() => DialogManager.currentDialogs.Exists(d => d is DialogButtonTwo)));
			bool prepared = false;
			MetagameManager.inst.StateEntered[MetagameManager.State.Prepare] += () => prepared = true;
			Program.Handle("tap DialogCanvas/Dialogs/DialogButtonTwo(Clone)/buttonTwo");
			LogIn();
			Assert.True(prepared);
			EnginePlayer.Reset();
		}
	}

	/// <summary>
	/// A refused call hands on its error's localized message and changes nothing; a client of
	/// another version than the master's is told so in a one-button dialog and goes offline.
	/// </summary>
	[Fact]
	public void ARefusedCallGivesItsLocalizedMessageAndAnOldClientAOneButtonDialog()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient(Directory.CreateTempSubdirectory("session").FullName);
			LogIn();
			string name = Account.playerName, error = null;
			ClientMetagameNetworkManager.inst.QueueRpc<bool>(ClientRpcMethods.SetPlayerName(new string('a', InputFieldConstraints.maxCharactersUserName + 1)), false, null, e => error = e);
			Assert.True(FrameUntil(() => error != null));
			Assert.Equal(ProtoDatabase.Get<ProtoLocalizedString>("ErrorMsg_NameEnterTooLong").GetValue(), error);
			Assert.Equal(name, Account.playerName);

			var build = Resources.Load<GeneratedBuildData>("GeneratedBuildData");
			string buildNumber = GeneratedBuildData.BuildNumber;
			Newtonsoft.Json.JsonConvert.PopulateObject("{\"buildNumber\":\"old\"}", build, Resources.Settings);
			try
			{
				StartClient(Directory.CreateTempSubdirectory("session").FullName);
				string info = ProtoDatabase.Get<ProtoLocalizedString>("UI_VersionMismatch").GetValue();
				Assert.True(FrameUntil(() => DialogManager.currentDialogs.Exists(d => d is DialogButtonOne && Array.Exists(d.GetComponentsInChildren<UnityEngine.UI.Text>(), l => l.text == info))));
				Assert.False(ClientMetagameNetworkManager.inst.Online);
			}
			finally
			{
				Newtonsoft.Json.JsonConvert.PopulateObject("{\"buildNumber\":\"" + buildNumber + "\"}", build, Resources.Settings);
				EnginePlayer.Reset();
				DialogManager.currentDialogs.Clear();
			}
		}
	}

	static PlayerAccount NewAccount()
	{
		var account = new PlayerAccount
		{
			inventory = new Dictionary<string, int>(),
			heroes = new List<PlayerAccountHero>(),
			items = new List<PlayerAccountItem>(),
			accountLevel = 1,
		};
		return account;
	}

	/// <summary>
	/// Cards of a new hero unlock it for one card; a skin of a hero not owned yet gets its notices;
	/// cards over the hero's cap become coins; costs are paid all or nothing.
	/// </summary>
	[Fact]
	public void InventoryUnlocksHeroesConvertsOverflowAndPaysAllOrNothing()
	{
		PlayerAccount account = NewAccount();
		account.AddToInventory("Commando_Card", 5);
		Assert.NotNull(account.GetHero("Commando"));
		Assert.Equal(4, account.inventory["Commando_Card"]);
		account.AddToInventory("Skin_Sniper_Default", account.GetInventoryMax("Skin_Sniper_Default"));
		Assert.Contains(account.notifsUnseen, n => n.id == "skinNewSniperSkin_Sniper_Default");
		Assert.Contains(account.notifsUnseen, n => n.id == "skinReadySniperSkin_Sniper_Default");

		int cap = account.GetInventoryMax("Commando_Card");
		var tuning = ProtoSingleton<ProtoMetagameTuning>.inst;
		account.AddToInventory("Commando_Card", cap);
		Assert.Equal(cap, account.inventory["Commando_Card"]);
		Assert.Equal(4 * tuning.coinsPerExtraCard[(int)Rarity.Common], account.inventory[PlayerAccount.Coins.Id]);

		int coins = account.inventory[PlayerAccount.Coins.Id];
		var costs = new Dictionary<string, int> { { PlayerAccount.Coins.Id, 1 }, { PlayerAccount.Gems.Id, 1 } };
		Assert.False(account.CanAffordCosts(costs));
		Assert.False(account.RemoveFromInventory(costs));
		Assert.Equal(coins, account.inventory[PlayerAccount.Coins.Id]);
		Assert.True(account.RemoveFromInventory(PlayerAccount.Coins.Id, coins));
		Assert.Equal(0, account.inventory[PlayerAccount.Coins.Id]);
	}

	/// <summary>
	/// The XP needed for a level adds the tuning's caps up to it; past the last level it is the XP held.
	/// </summary>
	[Fact]
	public void XpCapsAddUpToTheLevelAndStopAtTheLastLevel()
	{
		var tuning = ProtoSingleton<ProtoMetagameTuning>.inst;
		PlayerAccount account = NewAccount();
		Assert.Equal(tuning.accountLevelXpCaps[0] + tuning.accountLevelXpCaps[1] + tuning.accountLevelXpCaps[2], account.XpCap);
		account.accountXp = 12345;
		Assert.Equal(12345, account.CalculateXpCap(tuning.maxAccountLevel + 1));
	}

	/// <summary>
	/// An upgrade needs its cards and coins, raises the hero's level, and the next one costs more;
	/// a maxed category can't be upgraded.
	/// </summary>
	[Fact]
	public void AnUpgradeIsPaidInCardsAndCoinsUntilTheCategoryIsMaxed()
	{
		PlayerAccount account = NewAccount();
		account.AddToInventory("Commando_Card", 1);
		PlayerAccountHero hero = account.GetHero("Commando");
		var category = PlayerAccountHero.UpgradeCategory.Health;
		Assert.False(account.CanUpgradeHero("Commando", category));

		account.AddToInventory("Commando_Card", 100);
		account.AddToInventory(PlayerAccount.Coins, 50000);
		Assert.True(account.CanUpgradeHero("Commando", category));
		var costs = new Dictionary<string, int>(hero.GetUpgradeCosts(category));
		int cards = account.inventory["Commando_Card"];
		Assert.True(account.RemoveFromInventory(costs));
		account.UpgradeHero("Commando", category);
		Assert.Equal(2, hero.GetHeroLevel());
		Assert.Equal(cards - costs["Commando_Card"], account.inventory["Commando_Card"]);

		while (hero.upgrades[category] < hero.maxUpgradeLevel) hero.Upgrade(category);
		Assert.False(account.CanUpgradeHero("Commando", category));
	}
}
