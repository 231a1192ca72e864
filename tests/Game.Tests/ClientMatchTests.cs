using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The client's match: a practice match with bots in this process, a server match joined through
/// the master stand-in, the post-match account update and replays; the client logs in as
/// SessionTests does, with the tutorial off (-isFreshPlayerAccount).
/// </summary>
[Collection("Engine")]
public class ClientMatchTests
{
	static readonly int Port = 18400 + Environment.ProcessId % 500;
	static readonly int MatchPort = 19000 + Environment.ProcessId % 500;

	static void StartClient()
	{
		EnginePlayer.Reset();
		Application.SetPersistentDataPath(Directory.CreateTempSubdirectory("clientmatch").FullName);
		Resources.Load<BuildSettingsData>("BuildSettingsData").serverPort = Port;
		typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, true);
		Scenes.Register();
		EnginePlayer.Start("ClientBoot");
		Assert.True(FrameUntil(() => MetagameManager.inst.MetagameState == MetagameManager.State.MainMenu && PlayerAccountManager.inst.Account != null));
	}

	static void Stop()
	{
		typeof(CommandLineManager).GetProperty("isFreshPlayerAccount").SetValue(CommandLineManager.Instance, false);
		EnginePlayer.Reset();
	}

	internal static bool FrameUntil(Func<bool> condition, int seconds = 30)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end) return false;
			EnginePlayer.Frame(0.02f);
			Thread.Sleep(2);
		}
		return true;
	}

	static bool InPhase(GameStateManager.GamePhase phase)
	{
		return GameStateManager.inst != null && GameStateManager.inst.GameState != null && GameStateManager.inst.CurrentGamePhase == phase;
	}

	static HeroState LocalHero
	{
		get { return GameStateManager.inst != null && GameStateManager.inst.GameState != null ? GameStateManager.inst.GetHeroState(PlayerManager.inst.LocalPlayerId) : null; }
	}

	/// <summary>Holds W for the frames given (a key is held one frame per press).</summary>
	static void HoldW(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			Input.PressKey(KeyCode.W);
			EnginePlayer.Frame(0.02f);
			Thread.Sleep(2);
		}
	}

	/// <summary>
	/// The practice event's Play starts a standalone match with bots on the event's map; the W key
	/// moves nothing before the Active phase, then steers the local hero through Interaction and its
	/// Player, and the super button aims a charged super.
	/// </summary>
	[Fact]
	public void APracticeMatchFillsWithBotsAndTheKeysMoveTheHero()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient();
			ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.StartStandaloneMatch(ElementTutorialEvent.TutorialEvent);
			// Before the Active phase the joystick is suppressed, keys and all.
			Assert.True(FrameUntil(() => InPhase(GameStateManager.GamePhase.Countdown) && KTSingletonSpawned<Interaction>.inst != null && KTSingletonSpawned<Interaction>.inst.MoveState.Control.OutOfGamePhase));
			HoldW(1);
			Assert.Equal(Interaction.EMoveState.Suppressed, KTSingletonSpawned<Interaction>.inst.MoveState.State);
			Assert.True(FrameUntil(() => InPhase(GameStateManager.GamePhase.Active)));

			Assert.Equal(KTNetworkManager.EMode.Standalone, KTNetworkManager.Mode);
			Assert.Equal("TDMOLD_M1", MetagameNetworkManager.inst.ActiveMatch.map);
			Assert.Equal(ProtoGameMode.GetDataForMode("Deathmatch").totalPlayers, GameStateManager.inst.GameState.heroStates.Count);
			Assert.False(LocalHero.isAiControlled);
			Assert.NotNull(KTSingleton<PlayerViewManager>.inst.LocalPlayerView);
			float y = LocalHero.pos.y;
			HoldW(10);
			Assert.True(LocalHero.pos.y > y);

			// The super button's tap shows a tip until the super is charged, then aims the super.
			var superButton = UnityEngine.Object.FindObjectOfType<AbilityButtonUlt_Simple>();
			superButton.OnPointerClick(null);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<TipText>());
			LocalHero.superCharge = 100f;
			EnginePlayer.Frame(0.02f);
			superButton.OnPointerClick(null);
			Assert.Equal(Interaction.EAbilityState.SuperPrepped, KTSingletonSpawned<Interaction>.inst.AbilityState.State);
			Assert.Equal(AbilityButtonUlt_Simple.EState.Engaged, superButton.State.State);
			Stop();
		}
	}

	/// <summary>
	/// Matchmaking asks the master, which starts a match on its match server and sends
	/// ConnectToGame: the client connects to that address and port, binds its player (a human in
	/// the server's heartbeat, though it joins a fresh server at its match's start), receives the
	/// server's state (its hero among the bots, viewed with its character's data, which the state
	/// does not carry) and its game events, and its input moves the hero on the server. When
	/// the match server goes away mid-match, the client leaves for the main menu.
	/// </summary>
	[Fact]
	public void AServerMatchIsJoinedItsStateReceivedAndALostServerReturnsToTheLobby()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port + " -matchPort=" + MatchPort))
		using (Process server = StartMatchServer())
		{
			Assert.True(master.WaitFor("is idle"));
			StartClient();
			PlayerAccount account = PlayerAccountManager.inst.Account;
			ClientMetagameNetworkManager.SubManager<MatchmakingManager>.inst.EnterMatchmaking(ElementTutorialEvent.TutorialEvent);
			Assert.True(FrameUntil(() => PlayerManager.inst != null && PlayerManager.inst.LocalPlayer != null && LocalHero != null, 60));

			Assert.Equal(KTNetworkManager.EMode.Client, KTNetworkManager.Mode);
			Assert.Equal("127.0.0.1", MetagameNetworkManager.inst.ActiveMatch.networkAddress);
			Assert.Equal(MatchPort, MetagameNetworkManager.inst.ActiveMatch.networkPort);
			Assert.Equal(account.playerId, LocalHero.heroData.playerId);
			Assert.Equal(ProtoGameMode.GetDataForMode("Deathmatch").totalPlayers, GameStateManager.inst.GameState.heroStates.Count);
			Assert.True(FrameUntil(() => master.Output.Contains("\"NumHumanPlayers\":1")));

			Assert.True(FrameUntil(() => InPhase(GameStateManager.GamePhase.Active), 60));
			Assert.Equal(LocalHero.characterData.maxHP.ValI, KTSingleton<PlayerViewManager>.inst.LocalPlayerView.HP.ValI);
			float y = LocalHero.pos.y;
			HoldW(30);
			Assert.True(FrameUntil(() => LocalHero.pos.y > y));

			// The server's game events follow its state: a shot's start, then its finish ends its view.
			var events = new System.Collections.Generic.List<GameEvent.EType>();
			GameStateManager.inst.OnGameEvent += e => events.Add(e.type);
			int finished = 0;
			GameStateManager.inst.OnAnyProjectileFinished += ps => finished++;
			Assert.True(FrameUntil(() => events.Contains(GameEvent.EType.ProjectileStart) && finished > 0));

			server.Kill(true);
			Assert.True(FrameUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu"));
			Assert.Null(MetagameNetworkManager.inst.ActiveMatch);
			Stop();
		}
	}

	static Process StartMatchServer()
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" -server -masterAddr=127.0.0.1 -masterPort=" + Port)
		{
			WorkingDirectory = Directory.CreateTempSubdirectory("matchserver").FullName,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		Process process = Process.Start(info);
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		return process;
	}

	/// <summary>
	/// The master's NotifyMatchFinished brings the match's stats; a win moves the hero's trophies,
	/// the lifetime stats and the streak, and the results dialog opens. A match the client did not
	/// ask about changes nothing.
	/// </summary>
	[Fact]
	public void TheFinishedMatchsStatsUpdateTheAccount()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient();
			PlayerAccount account = PlayerAccountManager.inst.Account;
			PlayerAccountHero hero = account.GetSelectedHero();
			int trophies = hero.trophies;
			MetaEventManager events = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst;
			Assert.True(FrameUntil(() => events.GetActiveEventForOrder(0) != null));
			MetaEvent metaEvent = events.GetActiveEventForOrder(0);
			var me = new MatchPlayer { id = 0, team = 0, playerId = account.playerId, playerName = "me", hero = new PlayerAccountMatchHero(hero, account), trophiesEarned = new IntRange { min = 0, max = 8 } };
			me.data[MatchStatType.Kills] = 3;
			var stats = new MatchStats { matchId = "Won", eventId = metaEvent.eventId, gameMode = "Deathmatch", result = 0, players = new[] { me } };
			MetagameStatsManager statsManager = ClientMetagameNetworkManager.SubManager<MetagameStatsManager>.inst;

			statsManager.SetStandaloneStats(stats);
			Assert.Equal(0, account.lifetimeStats.kills);
			ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.NotifyMatchFinished("Won");
			FrameUntil(() => false, 1);

			Assert.Equal(trophies + 8, account.GetSelectedHero().trophies);
			Assert.Equal(3, account.lifetimeStats.kills);
			Assert.Equal(1, account.lifetimeStats.winLossStreak);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<DialogMatchResults>());
			Stop();
		}
	}

	/// <summary>
	/// A replay file as ReplayRecorder writes it plays back as a standalone match of the recorded
	/// heroes: from the Active phase the recorded input steers them, live input is ignored. A
	/// missing file starts nothing.
	/// </summary>
	[Fact]
	public void ARecordedReplayPlaysBackAndAMissingFileStartsNothing()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient();
			ReplayPlaybackManager.inst.LoadReplay(Path.Combine(Application.persistentDataPath, "none.lsr"));
			FrameUntil(() => false, 1);
			Assert.False(ReplayPlaybackManager.ReplayRunning);
			Assert.Equal(MetagameManager.State.MainMenu, MetagameManager.inst.MetagameState);

			PlayerAccount account = PlayerAccountManager.inst.Account;
			var replay = new ReplayData { matchInfo = new ReplayMatchInfo { id = "Recorded", map = "TDMOLD_M1", mode = "Deathmatch" } };
			string[] heroes = { "Sniper", "Commando", "Brawler", "Grenadier", "Sniper", "Commando" };
			replay.matchInfo.players = new ReplayPlayerInfo[heroes.Length];
			for (int i = 0; i < heroes.Length; i++)
			{
				var hero = new PlayerAccountMatchHero(heroes[i]) { playerId = i == 0 ? account.playerId : "bot" + i, playerName = "P" + i };
				replay.matchInfo.players[i] = new ReplayPlayerInfo { matchId = i, team = i % 2, hero = hero };
			}
			var move = new ReplayMessage(0.1f, 3) { type = ReplayMessage.Type.MoveControlChange, moveControl = new GameVec(0f, -1f) };
			replay.messages.Add(move);
			string path = Path.Combine(Application.persistentDataPath, "recorded.lsr");
			File.WriteAllText(path, JsonConvert.SerializeObject(replay, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));

			ReplayPlaybackManager.inst.LoadReplay(path);
			Assert.True(FrameUntil(() => InPhase(GameStateManager.GamePhase.Active) && GameStateManager.inst.PhaseTime > 0.2f));

			Assert.True(ReplayPlaybackManager.ReplayRunning);
			Assert.Equal("Recorded", MetagameNetworkManager.inst.ActiveMatch.id);
			HeroState recorded = GameStateManager.inst.GetHeroState(3);
			Assert.Equal("Grenadier", recorded.heroData.heroId);
			Assert.Equal(1, recorded.team);
			Assert.False(recorded.isAiControlled);
			Assert.Equal(move.moveControl, recorded.Control.MoveControl);
			Stop();
		}
	}

	/// <summary>
	/// A replay's match starts its Active phase from the random state recorded in the replay file,
	/// so its recorded moves play out as they did.
	/// </summary>
	[Fact]
	public void AReplayStartsFromItsRecordedRandomState()
	{
		using (MasterRun master = MasterRun.Master("-port=" + Port))
		{
			StartClient();
			var replay = new ReplayData { matchInfo = new ReplayMatchInfo { map = "TDMOLD_M1" } };
			UnityEngine.Random.State recorded = replay.matchInfo.randomState;
			UnityEngine.Random.Range(0, 10); // the generator moves on after the recording
			string[] heroes = { "Sniper", "Commando", "Brawler", "Grenadier", "Sniper", "Commando" };
			replay.matchInfo.players = new ReplayPlayerInfo[heroes.Length];
			for (int i = 0; i < heroes.Length; i++)
			{
				var hero = new PlayerAccountMatchHero(heroes[i]) { playerId = i == 0 ? PlayerAccountManager.inst.Account.playerId : "bot" + i };
				replay.matchInfo.players[i] = new ReplayPlayerInfo { matchId = i, team = i % 2, hero = hero };
			}
			string path = Path.Combine(Application.persistentDataPath, "random.lsr");
			File.WriteAllText(path, JsonConvert.SerializeObject(replay, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));

			ReplayPlaybackManager.inst.LoadReplay(path);
			Assert.True(FrameUntil(() => InPhase(GameStateManager.GamePhase.Countdown)));
			UnityEngine.Random.State atStart = default(UnityEngine.Random.State);
			GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Active] += () => atStart = UnityEngine.Random.state;
			Assert.True(FrameUntil(() => InPhase(GameStateManager.GamePhase.Active)));
			Assert.Equal(recorded, atStart);
			Stop();
		}
	}
}
