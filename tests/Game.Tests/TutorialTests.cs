using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The tutorial: its phases and steps, the sequence runner and its saved progress.</summary>
[Collection("Engine")]
public class TutorialTests
{
	/// <summary>
	/// A phase starts its steps in order, one at a time: a later step whose condition already holds
	/// waits for the one before it, which finishes only when its own condition holds.
	/// </summary>
	[Fact]
	public void APhaseRunsItsStepsInOrderAndEachFinishesOnItsCondition()
	{
		MatchTests.Setup("Deathmatch", "TDMOLD_M1");
		var go = new GameObject("Phase");
		Scenes.BuildTutorialPhase(go, "{\"steps\": [{\"m_Script\": \"TSWaitForEnemyDeath\", \"_matchId\": 3}, {\"m_Script\": \"TSWaitForEnemyDeath\", \"_matchId\": 4}]}");
		var phase = go.GetComponent<TutorialPhase>();
		TSWaitForEnemyDeath[] steps = go.GetComponents<TSWaitForEnemyDeath>();

		GameStateManager.inst.GetHeroState(4).hp = new StatScalar(0);
		for (int i = 0; i < 5; i++) phase.UpdatePhase();
		Assert.False(steps[0].Finished);
		Assert.False(steps[1].Started);

		GameStateManager.inst.GetHeroState(3).hp = new StatScalar(0);
		for (int i = 0; i < 3; i++) phase.UpdatePhase();
		Assert.True(steps[0].Finished && steps[1].Finished);
		Assert.True(phase.Finished);
		UnityEngine.Object.DestroyImmediate(go);
	}

	/// <summary>The step of the running sequence's phases (finished phases stay, inactive, until the sequence ends).</summary>
	static T Step<T>() where T : TutorialStep
	{
		return ClientMetagameNetworkManager.inst.GetComponentsInChildren<T>(true).FirstOrDefault();
	}

	static bool Finished<T>() where T : TutorialStep
	{
		return Step<T>() != null && Step<T>().Finished;
	}

	static void StartClient(int port, string folder)
	{
		EnginePlayer.Reset();
		Application.SetPersistentDataPath(folder);
		Resources.Load<BuildSettingsData>("BuildSettingsData").serverPort = port;
		Scenes.Register();
		EnginePlayer.Start("ClientBoot");
	}

	/// <summary>Presses the key, a frame at a time, until the local hero has arrived (at most 300 frames).</summary>
	static void Walk(KeyCode key, Func<HeroState, bool> arrived)
	{
		for (int i = 0; i < 300 && !arrived(GameStateManager.inst.GetHeroState(0)); i++)
		{
			Program.Handle("key " + key);
			EnginePlayer.Frame(0.02f);
		}
	}

	/// <summary>
	/// A new account plays the intro tutorial as a user does: its Tutorial-mode match starts at
	/// once; the keys walk the hero into the movement ring; the spawned enemy is shot with a tap on
	/// it; the super, charged by the tutorial, is aimed from its button; the match finishes and the
	/// tutorial chest is awarded. Back in the main menu after the results, the chest flies into its
	/// slot and the name dialog refuses an empty name; a start then resumes at the name, which the
	/// master keeps. The next start goes on with the sequence that required the
	/// finished one: the tutorial event's match, whose camera tour goes on at each tap until the
	/// match plays.
	/// </summary>
	[Fact]
	public void ANewAccountPlaysTheTutorialMatchGetsTheTutorialChestEntersItsNameAndResumesWithTheTutorialEvent()
	{
		const string dialog = "DialogCanvas/Dialogs/DialogNameEnter(Clone)";
		int port = 18900 + Environment.ProcessId % 500;
		string folder = Directory.CreateTempSubdirectory("tutorial").FullName;
		using (MasterRun master = MasterRun.Master("-port=" + port))
		{
			StartClient(port, folder);
			Assert.True(ClientMatchTests.FrameUntil(() => Finished<TSStartTutorialMatch>(), 60));
			Assert.Equal("Tutorial", MetagameNetworkManager.inst.ActiveMatch.mode.modeId);
			Assert.Single(GameStateManager.inst.GameState.heroStates);

			Walk(KeyCode.W, hero => Finished<TSWaitForMovement>());
			Assert.True(Finished<TSWaitForMovement>());

			Assert.True(ClientMatchTests.FrameUntil(() => Finished<TSSpawnEnemy>()));
			Walk(KeyCode.D, hero => hero.pos.x >= 2f);
			Walk(KeyCode.W, hero => (GameStateManager.inst.GetHeroState(10).pos - hero.pos).magnitude <= 2f);
			Camera camera = KTSingleton<GameCamera>.inst.Camera;
			var tap = new UnityEngine.EventSystems.PointerEventData { pointerId = 1, position = camera.WorldToScreenPoint(KTTransform.GameToWorld(GameStateManager.inst.GetHeroState(10).pos)) };
			InputCatcher.inst.OnPointerDown(tap);
			EnginePlayer.Frame(0.02f);
			InputCatcher.inst.OnPointerUp(tap);
			Assert.True(ClientMatchTests.FrameUntil(() => Finished<TSWaitForEnemyDeath>(), 5));

			Assert.True(ClientMatchTests.FrameUntil(() => Step<TSWaitForInputState>() != null && Step<TSWaitForInputState>().Started));
			UnityEngine.Object.FindObjectOfType<AbilityButtonUlt_Simple>().OnPointerClick(null);
			Assert.True(ClientMatchTests.FrameUntil(() => PlayerAccountManager.inst.Account.chests.chestSlots[0].chestId == "Chest_Tutorial_1"));
			Assert.Equal(GameStateManager.GamePhase.Conclusion, GameStateManager.inst.CurrentGamePhase);

			// The results time out into the main menu: there the chest flies into its slot, and the name is asked.
			Assert.True(ClientMatchTests.FrameUntil(() => UnityEngine.Object.FindObjectOfType<DialogNameEnter>() != null && !PlayerAccountManager.inst.Account.chests.chestSlots[0].newCrate, 60));
			Assert.Equal(MetagameManager.State.MainMenu, MetagameManager.inst.MetagameState);
			Program.Handle("type " + dialog + "/inputFieldName");
			Program.Handle("tap " + dialog + "/buttonConfirm");
			ClientMatchTests.FrameUntil(() => false, 1);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<DialogNameEnter>());

			// A start part-way through the sequence resumes at its saved phase: the name, in the menu.
			StartClient(port, folder);
			Assert.True(ClientMatchTests.FrameUntil(() => MetagameManager.inst.MetagameState == MetagameManager.State.MainMenu && UnityEngine.Object.FindObjectOfType<DialogNameEnter>() != null));
			Assert.Null(MetagameNetworkManager.inst.ActiveMatch);
			Program.Handle("type " + dialog + "/inputFieldName Ann");
			Program.Handle("tap " + dialog + "/buttonConfirm");
			Assert.True(ClientMatchTests.FrameUntil(() => MetagameManager.inst.MetagameState == MetagameManager.State.MainMenu && TutorialSequenceManager.inst.IsSequenceFinished(TutorialState.IntroTutorial)));
			ClientMatchTests.FrameUntil(() => false, 1);

			StartClient(port, folder);
			Assert.True(ClientMatchTests.FrameUntil(() => Step<TSHandleTutorialMatchIntro>() != null && PanelMaster.Instance?.GetTab<TabMain>()?.TutorialEventUI != null));
			PlayerAccount account = PlayerAccountManager.inst.Account;
			Assert.Equal("Ann", account.playerName);
			Assert.Equal("Chest_Tutorial_1", account.chests.chestSlots[0].chestId);
			Assert.Contains("IntroTutorial", account.tutorialState.finishedSequences);
			Assert.Equal("MetagameTutorial_2", account.tutorialState.currentSequence);

			// The tutorial event's match: the countdown holds while the camera tour goes on at each tap, then the match plays.
			ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.StartStandaloneMatch(ElementTutorialEvent.TutorialEvent);
			Assert.True(ClientMatchTests.FrameUntil(() => TutorialEventCatcher.eventCatcherEnabled, 60));
			Assert.Equal(GameStateManager.GamePhase.Countdown, GameStateManager.inst.CurrentGamePhase);
			for (int i = 0; i < 60 && GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Countdown; i++)
			{
				Program.Handle("tap UICanvas/TutorialEventCatcher");
				ClientMatchTests.FrameUntil(() => GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Countdown, 1);
			}
			Assert.Equal(GameStateManager.GamePhase.Active, GameStateManager.inst.CurrentGamePhase);
			Assert.True(ClientMatchTests.FrameUntil(() => TutorialSequenceManager.inst.IsSequenceFinished("MetagameTutorial_2")));
			EnginePlayer.Reset();
		}
	}
}
