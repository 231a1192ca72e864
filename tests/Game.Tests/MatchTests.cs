/*
 * Runs whole matches inside the test process, with no network. Setup builds a server object with
 * the state, modifier and resolver components and sets an active match through a trimmed manager.
 * It then adds a bot hero for each start position of the map and enters the countdown. Run steps
 * the phases at 30 frames a second, calling the resolver and GameStateManager in a fixed order for
 * each phase, and the tests read results back through the GameStateManager singleton. CountEvents
 * keeps a running tally of events as they fire.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchTests
{
	/// <summary>
	/// The match server's manager as far as a match needs it: StartGameServerMatch sets the active
	/// match the master hands it (without the master link and the scene load).
	/// </summary>
	class MatchServer : MetagameNetworkManager
	{
		public void StartMatch(MatchInfo match)
		{
			// Only the active match is set; Setup reads it back below through
			// MetagameNetworkManager.inst.
			ActiveMatch = match;
		}

		protected override RpcReferenceMap GetRpcMessageHandler()
		{
			return null;
		}
	}

	/// <summary>
	/// Sets a match up the way ServerNetworkHandler does: InitialSetup, SetGameMode with the active
	/// match's mode, a hero per start position of its map, FinishSetup; then the countdown phase.
	/// </summary>
	internal static Resolver Setup(string mode, string map, AIManager.EDifficultyLevel difficulty = AIManager.EDifficultyLevel.Normal, params float[] options)
	{
		var go = new GameObject("ServerMgr");
		go.AddComponent<GameStateManager>();
		go.AddComponent<GameModifierMgr>();
		Resolver resolver = go.AddComponent<Resolver>();
		// The mode name and options come straight from the caller, and the modifier list is empty.
		go.AddComponent<MatchServer>().StartMatch(new MatchInfo("0.0.0.0", 7777, "match", map, new GameModeWithOptions(mode, options), new GameModifier[0]));
		// Heroes cycle by id: on a map with six start positions, ids 0 to 5 get Sniper, Commando,
		// Brawler, Grenadier, Sniper, Commando.
		string[] heroes = { "Sniper", "Commando", "Brawler", "Grenadier" };
		resolver.InitialSetup();
		MatchInfo match = MetagameNetworkManager.inst.ActiveMatch;
		resolver.SetGameMode(match.mode, match.modifiers);
		int id = 0;
		foreach (ProtoMapData.ProtoStartPosition start in ProtoMapData.GetMap().startPositions)
		{
			// Each bot takes its start position's team and coordinate; the same flag and
			// difficulty apply to every one.
			resolver.AddHero(id, "Bot" + id, start.team, start.coord, new PlayerAccountMatchHero(heroes[id % heroes.Length]), true, difficulty);
			id++;
		}
		resolver.FinishSetup();
		GameStateManager.inst.UpdateGameState();
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Countdown);
		return resolver;
	}

	/// <summary>
	/// Drives the phases in Conductor's order with fixed frames until Finished (or maxSeconds).
	/// </summary>
	internal static void Run(Resolver resolver, float maxSeconds)
	{
		GameStateManager gsm = GameStateManager.inst;
		// Fixed step of 1/30 s, so a maxSeconds of 400 allows at most 12 000 frames; the loop also
		// stops once the phase is Finished.
		float dt = 1.0f / 30.0f;
		for (float t = 0; t < maxSeconds && gsm.CurrentGamePhase != GameStateManager.GamePhase.Finished; t += dt)
		{
			// A phase changed inside a frame is picked up by the next frame's switch; Finished has
			// no case because the loop condition ends on it.
			switch (gsm.CurrentGamePhase)
			{
				case GameStateManager.GamePhase.Countdown:
					resolver.PreTick(dt);
					resolver.CountdownTick(dt);
					gsm.UpdateGameState();
					gsm.ConsumeGameEvents();
					gsm.TickGameState(dt);
					// PhaseTime is compared after TickGameState, so the frame that reaches
					// CountdownTime moves straight on to Active.
					if (gsm.PhaseTime >= gsm.CountdownTime)
						gsm.UpdateGamePhase(GameStateManager.GamePhase.Active);
					break;
				case GameStateManager.GamePhase.Active:
					resolver.PreTick(dt);
					resolver.MainTick(dt);
					gsm.UpdateGameState();
					gsm.ConsumeGameEvents();
					gsm.TickGameState(dt);
					// The resolver decides when play ends; the phase only moves once it reports
					// the game concluded.
					if (resolver.gameConcluded)
						gsm.UpdateGamePhase(GameStateManager.GamePhase.Conclusion);
					break;
				// No resolver ticks run in Conclusion; only the phase clock advances until
				// ConclusionTime.
				case GameStateManager.GamePhase.Conclusion:
					gsm.TickGameState(dt);
					if (gsm.PhaseTime >= gsm.ConclusionTime)
						gsm.UpdateGamePhase(GameStateManager.GamePhase.Finished);
					break;
			}
		}
	}

	internal static Dictionary<GameEvent.EType, int> CountEvents()
	{
		var counts = new Dictionary<GameEvent.EType, int>();
		// The handler stays attached and fills the returned dictionary live, so callers set it up
		// before Run; a type's first event stores 0 + 1.
		GameStateManager.inst.OnGameEvent += e => counts[e.type] = (counts.TryGetValue(e.type, out int n) ? n : 0) + 1;
		return counts;
	}

	[Fact]
	public void BotDeathmatchRunsThroughEveryPhaseToAWinner()
	{
		Resolver resolver = Setup("Deathmatch", "Map1", AIManager.EDifficultyLevel.Normal, 300, 6);
		var phases = new List<GameStateManager.GamePhase>();
		// The countdown was entered inside Setup, before this handler existed, so the recorded
		// phases start at Active.
		GameStateManager.inst.GamePhaseChanged += () => phases.Add(GameStateManager.inst.CurrentGamePhase);
		var events = CountEvents();

		Run(resolver, 400);

		Assert.Equal(new[] { GameStateManager.GamePhase.Active, GameStateManager.GamePhase.Conclusion, GameStateManager.GamePhase.Finished }, phases);
		var dm = (DeathmatchModeState)GameStateManager.inst.GameState.gameModeState;
		// The winning team's score must equal the second option passed to Setup, 6; the losing
		// score is not checked.
		Assert.Equal(6, Mathf.Max(dm.teamScores[0], dm.teamScores[1]));
		Assert.Equal(dm.teamScores[0] > dm.teamScores[1] ? 0 : 1, resolver.winningTeam);
		Assert.True(events[GameEvent.EType.ProjectileStart] > 0 && events[GameEvent.EType.CharacterHit] > 0);
		Assert.True(events[GameEvent.EType.CharacterKill] >= 6 && events[GameEvent.EType.CharacterRespawn] > 0);
	}

	[Theory]
	[InlineData("SoleSurvivor", "Map_SoleSurvivor1")]
	[InlineData("CaptureTheFlag", "Map_CaptureTheFlag1")]
	public void OtherModesRunToAResult(string mode, string map)
	{
		Resolver resolver = Setup(mode, map);

		Run(resolver, 600);

		Assert.Equal(GameStateManager.GamePhase.Finished, GameStateManager.inst.CurrentGamePhase);
		if (mode == "SoleSurvivor")
			Assert.Single(GameStateManager.inst.GameState.heroStates, h => h.Alive);
	}

	/// <summary>
	/// The tutorial match has no clock: it runs until the tutorial's steps end it. Here the steps'
	/// game-side work is done as they do it: an enemy spawned mid-match (TSSpawnEnemy), waited on
	/// until dead (TSWaitForEnemyDeath), then done set (TSFinishTutorialMatch); the player's team 0 wins.
	/// </summary>
	[Fact]
	public void TutorialMatchRunsUntilTheTutorialFinishesItAndTeam0Wins()
	{
		Resolver resolver = Setup("Tutorial", "Map1");
		// After a minute of frames the tutorial is still Active, since it has no clock.
		Run(resolver, 60);
		Assert.Equal(GameStateManager.GamePhase.Active, GameStateManager.inst.CurrentGamePhase);

		// Hero 10 joins team 1 after setup, as TSSpawnEnemy does mid-match.
		resolver.AddHero(10, "", 1, Coord2.zero, new PlayerAccountMatchHero("Brawler"), true, AIManager.EDifficultyLevel.VeryEasy);
		HeroState enemy = GameStateManager.inst.GetHeroState(10);
		// With 1 HP and placed on hero 0's position, the enemy dies to its first hit.
		enemy.hp = new StatScalar(1);
		enemy.characterData.maxHP = new StatScalar(1);
		enemy.pos = GameStateManager.inst.GetHeroState(0).pos;
		// Up to 60 one-second runs, stopping as soon as the enemy is dead; each Run resumes from
		// the current phase, which is Active here.
		for (int i = 0; i < 60 && enemy.Alive; i++)
			Run(resolver, 1);
		Assert.True(enemy.Dead);
		// The enemy's death alone doesn't end the tutorial; only setting done below does.
		Assert.False(resolver.gameConcluded);

		((TutorialModeState)GameStateManager.inst.GameState.gameModeState).done = true;
		Run(resolver, 30);
		Assert.Equal(GameStateManager.GamePhase.Finished, GameStateManager.inst.CurrentGamePhase);
		Assert.Equal(0, resolver.winningTeam);
	}

	[Fact]
	public void StunStopsAHeroAndRootKeepsItFiringAndBothWearOff()
	{
		Resolver resolver = Setup("Deathmatch", "Map1");
		// The phase is set to Active directly and MainTick is called by hand, with no countdown
		// and no PreTick.
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		HeroState hs = GameStateManager.inst.GetHeroState(0);
		GameVec start = hs.pos;
		// With AI control off, the MoveControl and ActionQueue set below are the only inputs the
		// hero acts on.
		hs.isAiControlled = false;
		resolver.ApplyStatusEffect(hs, new StatusAffector { effectId = new ProtoDataRef("Effect_Stun") }, 3, hs.pos);
		hs.Control.MoveControl = new GameVec(0, 1);
		hs.Control.ActionQueue.Add(new ActionMsg { ProtoId = hs.characterData.primaryAttack.id, Target = hs.pos + new GameVec(0, 5) });
		// While stunned, neither the move nor the queued primary attack happens: the position is
		// unchanged and there is no projectile.
		resolver.MainTick(0.5f);
		Assert.Equal(start, hs.pos);
		Assert.Empty(GameStateManager.inst.GameState.projectiles);

		// After 1.1 s of ticks in total the stun is over, and the move control still set from
		// before carries the hero up.
		resolver.MainTick(0.6f);
		Assert.True(hs.pos.y > start.y);
		start = hs.pos;
		resolver.ApplyStatusEffect(hs, new StatusAffector { effectId = new ProtoDataRef("Effect_Root") }, 3, hs.pos);
		hs.Control.ActionQueue.Add(new ActionMsg { ProtoId = hs.characterData.primaryAttack.id, Target = hs.pos + new GameVec(0, 5) });
		// Rooted, the hero stays in place, but the attack still fires one projectile.
		resolver.MainTick(0.1f);
		Assert.Equal(start, hs.pos);
		Assert.Single(GameStateManager.inst.GameState.projectiles);

		// Another 1.6 s lets the root wear off: the hero moves again and no buffs remain.
		resolver.MainTick(1.5f);
		resolver.MainTick(0.1f);
		Assert.True(hs.pos.y > start.y);
		Assert.Empty(hs.activeBuffs);
	}
}

