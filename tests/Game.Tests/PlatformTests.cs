/*
 * Runs the game client inside the test process through EnginePlayer. StartClient resets the
 * engine, points persistent data and PlayerPrefs at a folder, picks the platform and master port,
 * hooks the log and boots ClientBoot for one frame. FrameUntil then advances 20 ms frames until a
 * condition holds. Most checks read logged lines, such as FMOD play and volume lines, or find UI
 * objects by path and tap them through Program.Handle. Tests that need an account start a master
 * process on Port first, and Stop unhooks the log and resets the engine and platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Area730.Notifications;
using Facebook.Unity;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>
/// Platform services, audio and the debug UI, on the client as the start builds it (ClientBoot),
/// logged in to the master stand-in on 127.0.0.1 where a test needs the account.
/// </summary>
[Collection("Engine")]
public class PlatformTests
{
	/// <summary>
	/// Tied to the process id so test processes running together are likely to differ: id 1234
	/// gives 18400 + 234 = 18634, within 18400 to 18899.
	/// </summary>
	static readonly int Port = 18400 + Environment.ProcessId % 500;
	const string Gems0 = "com.ixnelix.blastsquad.gems0";

	/// <summary>
	/// Filled from the engine's log callback, so every read and write locks it.
	/// </summary>
	readonly List<string> log = new List<string>();

	void Logged(string condition, string stackTrace, LogType type) { lock (log) log.Add(condition); }

	bool WasLogged(string text) { lock (log) return log.Exists(l => l.Contains(text)); }

	/// <summary>Starts the client's ClientBoot (master on Port), its PlayerPrefs in the folder, logging into `log`.</summary>
	void StartClient(string prefsFolder, RuntimePlatform device = RuntimePlatform.LinuxPlayer)
	{
		EnginePlayer.Reset();
		Application.SetPersistentDataPath(prefsFolder);
		Application.SetPlatform(device);
		Resources.Load<BuildSettingsData>("BuildSettingsData").serverPort = Port;
		// Removing first keeps a single subscription when a test starts the client twice.
		Application.logMessageReceived -= Logged;
		Application.logMessageReceived += Logged;
		Scenes.Register();
		EnginePlayer.Start("ClientBoot");
		// One frame runs ClientBoot's start before the test goes on.
		EnginePlayer.Frame(0.02f);
	}

	void Stop()
	{
		Application.logMessageReceived -= Logged;
		Application.SetPlatform(RuntimePlatform.LinuxPlayer);
		EnginePlayer.Reset();
	}

	static bool FrameUntil(Func<bool> condition, int seconds = 20)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end) return false;
			EnginePlayer.Frame(0.02f);
			// Each pass advances one 20 ms engine frame and sleeps 5 ms.
			Thread.Sleep(5);
		}
		return true;
	}

	/// <summary>
	/// Null until the account manager exists.
	/// </summary>
	static PlayerAccount Account { get { return PlayerAccountManager.inst != null ? PlayerAccountManager.inst.Account : null; } }

	static string NewFolder() { return Directory.CreateTempSubdirectory("platform").FullName; }

	[Fact]
	public void TheMainMenuPlaysItsMusicAndTapsTheirSound()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			// The tutorial off (a fresh player account), so the menu stays: an event's button, tapped.
			typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, true);
			StartClient(NewFolder());
			// Waits for both the menu state and the music line the audio layer logs.
			Assert.True(FrameUntil(() => MetagameManager.inst.MetagameState == MetagameManager.State.MainMenu && WasLogged("[FMOD] play event:/Music_MainMenu on bus:/Master/Music")));
			const string button = "MainMenuCanvas/PanelMaster/Pages/Content/Page2/TabMain(Clone)/listRoot/ElementEvent(Clone)/buttonEvent";
			Assert.True(FrameUntil(() => GameObject.Find(button) != null));
			Program.Handle("tap " + button);
			Assert.True(WasLogged("[FMOD] play event:/UI_Menu_Simple_Click_01 on bus:/Master/SFX"));
			typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, false);
			Stop();
		}
	}

	[Fact]
	public void SoundTogglesMuteTheirBusesAndPersist()
	{
		string prefs = NewFolder();
		StartClient(prefs);
		// Turning both toggles off sets the music and SFX bus volumes to 0, which the log shows.
		KTSingleton<AudioMgr>.inst.IsMusicPlaying = false;
		KTSingleton<AudioMgr>.inst.IsSfxPlaying = false;
		Assert.True(WasLogged("[FMOD] bus:/Master/Music volume 0"));
		Assert.True(WasLogged("[FMOD] bus:/Master/SFX volume 0"));

		// Effects off: the optional sounds don't start, the required ones do.
		KTSingleton<AudioMgr>.inst.MaybeTrigger("event:/UI_Menu_Simple_Click_01");
		// MaybeTrigger plays nothing while effects are off, but Trigger still plays, at volume 0.
		Assert.False(WasLogged("[FMOD] play event:/UI_Menu_Simple_Click_01"));
		KTSingleton<AudioMgr>.inst.Trigger("event:/UI_Game_Match_End_01");
		Assert.True(WasLogged("[FMOD] play event:/UI_Game_Match_End_01 on bus:/Master/SFX (volume 0)"));

		// A second start in the same folder reads the saved toggles back as off.
		StartClient(prefs);
		Assert.False(KTSingleton<AudioMgr>.inst.IsMusicPlaying);
		Assert.False(KTSingleton<AudioMgr>.inst.IsSfxPlaying);
		KTSingleton<AudioMgr>.inst.IsMusicPlaying = true;
		Assert.Equal(1f, KTSingleton<AudioMgr>.inst.MusicVolume);
		Stop();
	}

	[Fact]
	public void MusicStartsOnceTakesItsParametersAndStops()
	{
		StartClient(NewFolder());
		AudioMgr audio = KTSingleton<AudioMgr>.inst;
		audio.TriggerMusic("event:/Music_MainMenu");
		// Triggering the same music again doesn't restart it, so there is exactly one play line.
		audio.TriggerMusic("event:/Music_MainMenu");
		audio.SetMusicCountdown(10f);
		lock (log) Assert.Single(log, l => l.StartsWith("[FMOD] play event:/Music_MainMenu"));
		audio.StopMusic();
		Assert.True(WasLogged("[FMOD] stop event:/Music_MainMenu"));
		Stop();
	}

	/// <summary>
	/// The store refuses an unpaid purchase; a paid one goes to the master, whose receipt check
	/// refuses it: the product is consumed and nothing is granted.
	/// </summary>
	[Fact]
	public void APurchaseIsRefusedAndGrantsNothing()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient(NewFolder());
			Assert.True(FrameUntil(() => Account != null && PaymentMgr.Instance.Products != null));
			int gems = InventoryHelper.Count(PlayerAccount.Gems);

			// What a shop's in-app purchase button does.
			PaymentMgr.Instance.MakePurchase(Gems0);
			// With no paid purchase set, the store refuses the purchase and logs why.
			Assert.True(FrameUntil(() => WasLogged("[billing] purchase of " + Gems0 + " refused: unpaid")));

			// The next MakePurchase takes up this paid purchase; its clearing to null marks the
			// product consumed.
			GoogleIAB.paidPurchase = new GooglePurchase { productId = Gems0, orderId = "order-1", originalJson = "{}", signature = "signed" };
			PaymentMgr.Instance.MakePurchase(Gems0);
			Assert.True(FrameUntil(() => GoogleIAB.paidPurchase == null));
			// The master's own output shows its receipt check refused, and the gem count is
			// unchanged.
			Assert.Contains("receipt for " + Gems0 + " refused", master.Output);
			Assert.Equal(gems, InventoryHelper.Count(PlayerAccount.Gems));
			Stop();
		}
	}

	/// <summary>
	/// A shop offer the account lacks the gems for opens the not-enough-gems dialog; its labelled buy
	/// button scrolls the shop to the gem offers.
	/// </summary>
	[Fact]
	public void TheNotEnoughGemsBuyButtonScrollsTheShopToTheGemOffers()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, true);
			StartClient(NewFolder());
			const string shop = "MainMenuCanvas/PanelMaster/Pages/Content/Page0/TabShop(Clone)";
			Assert.True(FrameUntil(() => MetagameManager.inst.MetagameState == MetagameManager.State.MainMenu && GameObject.Find("MainMenuCanvas/PanelMaster/TabBar/TabShop") != null));
			Program.Handle("tap MainMenuCanvas/PanelMaster/TabBar/TabShop");
			Assert.True(FrameUntil(() => GameObject.Find(shop) != null));
			// An offer in the group marked #3, which the new account can't afford, opens the
			// two-button dialog whose label is checked next.
			Program.Handle("tap " + shop + "/rootList/ElementShopGroup(Clone)#3/rootList/ElementShopTransaction(Clone)#0/buttonTransaction/ButtonKillteam(Clone)");
			Assert.Equal(ProtoDatabase.Get<ProtoLocalizedString>("UI_NotEnoughGems_BuyButton").GetValue(), GameObject.Find("DialogCanvas/Dialogs/DialogButtonTwo(Clone)/buttonTwoText").GetComponent<UnityEngine.UI.Text>().text);

			Program.Handle("tap DialogCanvas/Dialogs/DialogButtonTwo(Clone)/buttonTwo");
			UnityEngine.UI.ScrollRect scroll = GameObject.Find(shop + "/scrollView").GetComponent<UnityEngine.UI.ScrollRect>();
			// The buy button scrolls the shop away from its start, while the master scroll snap
			// stays on page 0.
			Assert.True(FrameUntil(() => scroll.horizontalNormalizedPosition > 0f));
			Assert.Equal(0, PanelMaster.Instance.scrollSnapRect.CurrentPage);
			typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, false);
			Stop();
		}
	}

	/// <summary>
	/// On a phone the start tries the automatic sign-in: it fails, the account stays unbound and the
	/// failure is remembered. On an iPhone a forced attempt from the settings tells the player.
	/// </summary>
	[Fact]
	public void SignInFailsCleanlyAndIsRemembered()
	{
		string prefs = NewFolder();
		StartClient(prefs, RuntimePlatform.Android);
		// On Android the automatic sign-in fails and writes SocialFailed = 1 to PlayerPrefs, with
		// no dialog.
		Assert.True(FrameUntil(() => PlayerPrefs.GetInt("SocialFailed") == 1));
		Assert.False(SocialMgr.Instance.connected);
		Assert.Equal(0, DialogManager.currentDialogs.Count);

		// The same PlayerPrefs folder carries the remembered failure into the iPhone start, which
		// shows no dialog on its own.
		StartClient(prefs, RuntimePlatform.IPhonePlayer);
		EnginePlayer.Frame(0.02f);
		Assert.Equal(0, DialogManager.currentDialogs.Count);
		// A forced attempt shows exactly one dialog, and SocialFailed stays 1.
		SocialMgr.Instance.ConnectToSocial(true);
		Assert.True(FrameUntil(() => DialogManager.currentDialogs.Count == 1));
		Assert.Equal(1, PlayerPrefs.GetInt("SocialFailed"));
		Stop();
	}

	/// <summary>Leaving the app schedules the reminders from the account; coming back clears them.</summary>
	[Fact]
	public void LeavingTheAppSchedulesTheFreeChestReminder()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient(NewFolder());
			Assert.True(FrameUntil(() => Account != null));
			// Starts the wait for the next free chest, which the reminder's delay is checked
			// against.
			Account.chests.FreeChestUnlocked();

			// Pausing plays the part of leaving the app; the reminder is then found by its
			// localized text.
			EnginePlayer.SetPaused(true);
			string freeChest = new ProtoDataRef("UI_FreeChest_Notification").Data<ProtoLocalizedString>().GetValueWithReplacements(new Dictionary<string, object>());
			Notification reminder = AndroidNotifications.Scheduled.Single(n => n.body == freeChest);
			// The delay must lie between a minute before the next free chest is ready and four
			// hours.
			Assert.InRange(reminder.delay, (long)Account.chests.TimeToNextFreeChestReady().TotalMilliseconds - 60000, (long)TimeSpan.FromHours(4).TotalMilliseconds);

			EnginePlayer.SetPaused(false);
			// Resuming clears every scheduled notification.
			Assert.Empty(AndroidNotifications.Scheduled);
			Stop();
		}
	}

	[Fact]
	public void ThreeFingersOpenTheDebugMenuOnceAndOnlyInDebugBuilds()
	{
		StartClient(NewFolder());
		// Three touches on two frames open the menu only once.
		Input.Touch(3);
		EnginePlayer.Frame(0.02f);
		Input.Touch(3);
		EnginePlayer.Frame(0.02f);
		Transform dialogs = DebugCanvasManager.Instance.DialogRoot;
		Assert.Equal(1, dialogs.childCount);
		DialogDebug menu = dialogs.GetChild(0).GetComponent<DialogDebug>();
		// The fps button adds one indicator; closing empties the dialog root after a frame.
		menu.fpsButton.onClick.Invoke();
		Assert.Equal(1, DebugCanvasManager.Instance.IndicatorRoot.childCount);
		menu.closeButton.onClick.Invoke();
		EnginePlayer.Frame(0.02f);
		Assert.Equal(0, dialogs.childCount);

		BuildSettingsData settings = Resources.Load<BuildSettingsData>("BuildSettingsData");
		// With debug features off, a three-finger touch opens nothing; the flag is restored before
		// the assert so other tests keep it on.
		settings.debugFeatures = false;
		Input.Touch(3);
		EnginePlayer.Frame(0.02f);
		settings.debugFeatures = true;
		Assert.Equal(0, dialogs.childCount);
		Stop();
	}

	[Fact]
	public void TheNativeAlertShowsItsLocalizedTexts()
	{
		// No client is started, and the log is hooked only around the spawn.
		Application.logMessageReceived += Logged;
		DialogNative.Spawn(new ProtoDataRef("UI_Payments_FailedHeader"), new ProtoDataRef("UI_Payments_FailedInfo"));
		Application.logMessageReceived -= Logged;
		string ok = new ProtoDataRef("UI_Global_Ok").Data<ProtoLocalizedString>().GetValueWithReplacements(new Dictionary<string, object>());
		Assert.True(WasLogged("Alert: " + new ProtoDataRef("UI_Payments_FailedHeader").Data<ProtoLocalizedString>().GetValueWithReplacements(new Dictionary<string, object>())));
		// The alert logs its localized header and its OK button text in brackets.
		Assert.True(WasLogged("[" + ok + "]"));
	}

	/// <summary>A production phone reports each account level to Facebook once per device.</summary>
	[Fact]
	public void ALevelIsReportedOncePerDevice()
	{
		Application.SetPersistentDataPath(NewFolder());
		Application.SetPlatform(RuntimePlatform.Android);
		BuildSettingsData settings = Resources.Load<BuildSettingsData>("BuildSettingsData");
		// Production on Android; both flags are restored before the asserts.
		settings.production = true;
		int before = FB.LoggedEvents.Count;
		PlayerAccountManager.SetLevelAnalytics(5);
		// Reporting level 5 a second time adds no event, so only one is logged after before.
		PlayerAccountManager.SetLevelAnalytics(5);
		settings.production = false;
		Application.SetPlatform(RuntimePlatform.LinuxPlayer);
		FB.AppEvent levelEvent = Assert.Single(FB.LoggedEvents.Skip(before));
		Assert.Equal(AppEventName.AchievedLevel, levelEvent.name);
		Assert.Equal(5, levelEvent.parameters[AppEventParameterName.Level]);
	}
}
