using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The start's touch screen: `tap`, `type` and `dump` lines, on objects of a scene built here and on the game's screens.</summary>
[Collection("Engine")]
public class UiInputTests
{
	static GameObject Add(GameObject parent, string name, params System.Type[] components)
	{
		var go = new GameObject(name, components);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	[Fact]
	public void TapPressesReleasesAndClicksWhatIsUnderThePointer()
	{
		var canvas = new GameObject("TapCanvas", typeof(Canvas), typeof(GraphicRaycaster));
		GameObject panel = Add(canvas, "Panel");
		var button = Add(panel, "Button", typeof(Button)).GetComponent<Button>();
		Add(button.gameObject, "Label", typeof(Text));
		int clicks = 0;
		button.onClick.AddListener(() => clicks++);
		var card = Add(panel, "Card", typeof(EventTrigger)).GetComponent<EventTrigger>();
		var release = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
		GameObject releasedOver = null;
		release.callback.AddListener(data => releasedOver = ((PointerEventData)data).pointerPress);
		card.triggers.Add(release);

		Program.Handle("tap TapCanvas/Panel/Button/Label");
		Program.Handle("tap TapCanvas/Panel/Card");
		button.interactable = false;
		Program.Handle("tap TapCanvas/Panel/Button");

		Assert.Equal(1, clicks);
		Assert.Same(card.gameObject, releasedOver);
		Object.DestroyImmediate(canvas);
	}

	[Fact]
	public void TypeFillsAFieldThroughTheGamesCharacterRules()
	{
		var field = new GameObject("GuildNameField", typeof(InputField)).GetComponent<InputField>();
		field.text = "old";
		field.onValidateInput += InputFieldConstraints.ValidateChar;
		field.characterLimit = 8;
		string ended = null;
		field.onEndEdit.AddListener(text => ended = text);

		Program.Handle("type GuildNameField  Guild\u00a7Name!");

		Assert.Equal("GuildNam", field.text);
		Assert.Equal("GuildNam", ended);
		Object.DestroyImmediate(field.gameObject);
	}

	/// <summary>A client of the master on the port (a new account, the tutorial off), on the device given, in its main menu.</summary>
	static void StartClient(int port, RuntimePlatform device, bool tutorial = false)
	{
		EnginePlayer.Reset();
		Application.SetPersistentDataPath(System.IO.Directory.CreateTempSubdirectory("input").FullName);
		Application.SetPlatform(device);
		Resources.Load<BuildSettingsData>("BuildSettingsData").serverPort = port;
		typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, !tutorial);
		Scenes.Register();
		EnginePlayer.Start("ClientBoot");
	}

	static void Stop()
	{
		typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, false);
		Application.SetPlatform(RuntimePlatform.LinuxPlayer);
		EnginePlayer.Reset();
	}

	/// <summary>
	/// The tutorial's enemy is shot by a touch on the match screen at the point `dump` shows for its view
	/// (the hero first stepped right, out of the wall's way); a touch anywhere in the screen's left half
	/// is the move joystick's.
	/// </summary>
	[Fact]
	public void ATapAtTheScreenPointThatDumpShowsShootsTheTutorialsEnemy()
	{
		int port = 18300 + System.Environment.ProcessId % 500;
		using (MasterRun master = MasterRun.Master("-port=" + port))
		{
			StartClient(port, RuntimePlatform.LinuxPlayer, true);
			Assert.True(ClientMatchTests.FrameUntil(() => GameObject.Find("TutorialMovementRing(Clone)") != null, 60));
			for (int i = 0; i < 300 && GameStateManager.inst.GameState.heroStates.Count < 2; i++)
			{
				Program.Handle("key W");
				EnginePlayer.Frame(0.02f);
			}
			for (int i = 0; i < 300 && GameStateManager.inst.GetHeroState(0).pos.x < 2f; i++)
			{
				Program.Handle("key D");
				EnginePlayer.Frame(0.02f);
			}
			Program.Handle("tap ClientCanvas/InputCatcher 480 800");
			EnginePlayer.Frame(0.02f);
			Assert.Equal(new Vector2(480, 800), Interaction.inst.MoveState.Control.StartPos);
			ClientMatchTests.FrameUntil(() => false, 1);
			var dump = new System.IO.StringWriter();
			Program.Dump(dump);
			string at = System.Text.RegularExpressions.Regex.Match(dump.ToString(), @"PlayerView 10 \[PlayerView at (\d+ \d+)\]").Groups[1].Value;

			Program.Handle("tap ClientCanvas/InputCatcher " + at);

			Assert.True(ClientMatchTests.FrameUntil(() => !GameStateManager.inst.GetHeroState(10).Alive, 5));
			Stop();
		}
	}

	/// <summary>
	/// On a phone the guild's chat button opens the on-screen keyboard; a `type` line types on it and
	/// presses Done, and the line goes to the guild (the master prints it). A party made before the
	/// guild is advertised in it from the party panel. An unknown guild's info dialog closes with its
	/// status overlay.
	/// </summary>
	[Fact]
	public void OnAPhoneAGuildChatLineIsTypedOnTheKeyboardAndSent()
	{
		const string friends = "MainMenuCanvas/PanelMaster/Pages/Content/Page3/TabFriends(Clone)";
		const string settings = friends + "/previewContents/ElementGuildSettings(Clone)";
		const string party = "MainMenuCanvas/PanelMaster/Pages/Content/Page2/TabMain(Clone)/listRoot/ElementPartyMode(Clone)";
		int port = 18300 + System.Environment.ProcessId % 500;
		using (MasterRun master = MasterRun.Master("-port=" + port + " -grant=Coins:3000"))
		{
			StartClient(port, RuntimePlatform.IPhonePlayer);
			Assert.True(ClientMatchTests.FrameUntil(() => GameObject.Find("MainMenuCanvas/PanelMaster/TabBar/TabFriends") != null));
			Program.Handle("tap MainMenuCanvas/PanelMaster/Pages/Content/Page2/TabMain(Clone)/listRoot/ElementEvent(Clone)#0/buttonEvent");
			Program.Handle("tap DialogCanvas/Dialogs/DialogStartMatch(Clone)/buttonParty");
			Assert.True(ClientMatchTests.FrameUntil(() => GameObject.Find(party) != null));
			Program.Handle("tap MainMenuCanvas/PanelMaster/TabBar/TabFriends");
			ClientMatchTests.FrameUntil(() => false, 1);
			Program.Handle("tap " + friends + "/previewTabs/ElementGuildTab(Clone)#1/tabButton");
			ClientMatchTests.FrameUntil(() => false, 1);
			Program.Handle("type " + settings + "/inputFieldGuildName Squad");
			Program.Handle("tap " + settings + "/buttonAction");
			Assert.True(ClientMatchTests.FrameUntil(() => GameObject.Find(friends + "/previewContents/ElementGuild(Clone)") != null));

			Program.Handle("tap " + friends + "/previewContents/ElementGuild(Clone)/buttonChat");
			Program.Handle("type hello squad");

			Assert.True(ClientMatchTests.FrameUntil(() => master.Output.Contains(": hello squad"), 10));
			Program.Handle("tap MainMenuCanvas/PanelMaster/TabBar/TabMain");
			ClientMatchTests.FrameUntil(() => false, 1);
			Program.Handle("tap " + party + "/toggleAdvertiseButton");
			Assert.True(ClientMatchTests.FrameUntil(() => GameObject.Find(party + "/toggleAdvertiseCheckRoot") != null, 10));

			// A guild the master doesn't know closes its info dialog and the status overlay with it.
			DialogGuildInfo.Spawn("no-such-guild", null);
			Assert.True(DialogStatus.StatusDialogActive());
			Assert.True(ClientMatchTests.FrameUntil(() => !DialogStatus.StatusDialogActive(), 10));
			Stop();
		}
	}

	/// <summary>
	/// A chat row is measured by the guild's sample row (ElementGuild's, told its own message first): a short
	/// line still gets a row at least one line (14) high, so the scroller keeps it and the later rows in view.
	/// </summary>
	[Fact]
	public void AShortChatLineGetsARowAtLeastOneLineHigh()
	{
		EnginePlayer.Reset();
		Scenes.Register();
		EnginePlayer.Start("Empty");
		Scenes.Add<PoolsManager>("PoolsManager");
		ElementPartyChat sample = PoolsManager.Instance.Spawn<ElementPartyChat>(ElementPartyChat.PartyChatYou,
			p => ElementPartyChat.Init(p, "Robin", SharedMath.Now, "message text", GuildRole.Member, true)).poolObject;

		Assert.True(sample.GetPreferredHeightForMessage("hi there") >= 14f);
		EnginePlayer.Reset();
	}
}
