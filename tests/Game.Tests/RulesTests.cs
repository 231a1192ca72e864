/*
 * Drives the match rules straight through the Resolver, without views. RulesTests covers hero
 * stats from data and upgrades, stacked status effects, grid movement and pathfinding, volleys,
 * bush regeneration, and event and object serialization. RuleBranchTests covers wins and draws,
 * respawn, knockback and bot timing. Each test builds a fresh match with MatchTests.Setup and
 * calls MainTick or PreTick itself with chosen steps, so elapsed times are exact. The helpers take
 * the hero under test out of AI control and queue its actions straight into its control.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The match rules of the first commit, driven through the Resolver on the shipped data (Map1:
/// team 0 at (1,0) Sniper, (3,0) Commando, (5,0) Brawler; team 1 at (1,8), (3,8), (5,8); walls
/// at (1,4) and (5,4)).
/// </summary>
[Collection("Engine")]
public class RulesTests
{
	static Resolver Active()
	{
		Resolver resolver = MatchTests.Setup("Deathmatch", "Map1");
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		return resolver;
	}

	static HeroState Hero(int matchId)
	{
		HeroState hs = GameStateManager.inst.GetHeroState(matchId);
		// The hero is taken out of AI control, so only the actions a test queues drive it.
		hs.isAiControlled = false;
		return hs;
	}

	static void Fire(HeroState hs, GameVec target, bool super = false)
	{
		// The super flag picks which of the hero's abilities is fired.
		ProtoAbility ability = hs.characterData.GetAbilityData(super);
		hs.Control.ActionQueue.Add(new ActionMsg { ProtoId = ability.id, Target = target, ActionHandle = 7 });
	}

	[Fact]
	public void HeroStatsComeFromItsDataAndUpgradeLevel()
	{
		Resolver resolver = Active();
		var heroData = new PlayerAccountMatchHero("Commando");
		heroData.upgrades[PlayerAccountHero.UpgradeCategory.Health] = 3;
		heroData.upgrades[PlayerAccountHero.UpgradeCategory.PrimaryAttack] = 2;
		resolver.AddHero(9, "Upgraded", 0, new Coord2(3, 1), heroData, false, AIManager.EDifficultyLevel.Normal);
		HeroState plain = GameStateManager.inst.GetHeroState(1);
		HeroState upgraded = GameStateManager.inst.GetHeroState(9);

		// Stats_Commando: 3600 health, 3 ammo, speed 3; 5% of base health per level.
		Assert.Equal(3600, plain.hp.ValI);
		// 5% of 3600 is 180 per level, so Health level 3 adds 540 for a max of 4140. A newly added
		// hero starts at that max.
		Assert.Equal(3600 + 540, upgraded.characterData.maxHP.ValI);
		Assert.Equal(upgraded.characterData.maxHP.ValI, upgraded.hp.ValI);
		Assert.Equal(3, upgraded.characterData.maxAmmo);
		Assert.Equal(3.0f, upgraded.characterData.moveSpeed);
		// PrimaryAttack level 2 gives a bonus of 0.1, while the plain hero at level 0 has none.
		Assert.Equal(0.1f, upgraded.characterData.primaryBonus, 4);
		Assert.Equal(0.0f, plain.characterData.primaryBonus);
	}

	[Fact]
	public void BuffsAddScaleAndStack()
	{
		Resolver resolver = Active();
		HeroState hs = Hero(1);
		var slow = new StatusAffector { effectId = new ProtoDataRef("Effect_Slow") };
		System.Func<float> speed = () => Combat.GetModdedStat(hs, ProtoStatusEffect.StatProperty.Stat.MoveSpeed, hs.characterData.moveSpeed);

		resolver.ApplyStatusEffect(hs, slow, 3, hs.pos);
		// Hero 1 is the Commando with base speed 3, and one slow halves it to 1.5.
		Assert.Equal(1.5f, speed(), 4);
		resolver.ApplyStatusEffect(hs, slow, 3, hs.pos);   // same source: one more stack, the same buff
		Assert.Equal(1.5f, speed(), 4);
		resolver.ApplyStatusEffect(hs, slow, 4, hs.pos);   // another source: slows compound
		// Two sources compound: 3 × 0.5 × 0.5 = 0.75.
		Assert.Equal(0.75f, speed(), 4);
		hs.AddStatBuff(new StatBuff { stat = ProtoStatusEffect.StatProperty.Stat.MoveSpeed, addMod = 1, multMod = 50 });
		// The add modifier applies before the multipliers: 3 + 1 = 4, multMod 50 gives ×1.5, and
		// the two slows give ×0.25, so the result is 1.5.
		Assert.Equal((3 + 1) * 1.5f * 0.25f, speed(), 4);
	}

	[Fact]
	public void AStatusEffectChangesStatsOnlyWhenItsTriggerFires()
	{
		Resolver resolver = Active();
		HeroState hs = Hero(1);
		var slow = new StatusAffector { effectId = new ProtoDataRef("Effect_Slow") };
		ProtoStatusEffect data = ProtoDatabase.Get<ProtoStatusEffect>("Effect_Slow");
		var triggers = data.triggers;
		// With the trigger list emptied, applying the effect adds it but no buff. The list is
		// restored in finally, so the shared prototype keeps its triggers for the later call and
		// for other tests.
		data.triggers = new List<ProtoStatusEffect.EffectTriggerRef>();
		try
		{
			resolver.ApplyStatusEffect(hs, slow, 3, hs.pos);
		}
		finally
		{
			data.triggers = triggers;
		}
		Assert.Single(hs.statusEffects);
		Assert.Empty(hs.activeBuffs);

		// With the triggers back, a second application from the same source adds a second stack
		// and, this time, the buff.
		resolver.ApplyStatusEffect(hs, slow, 3, hs.pos);
		Assert.Equal(2, hs.statusEffects[0].stackDurations.Count);
		Assert.Single(hs.activeBuffs);
	}

	[Fact]
	public void ABodyMovesOnTheGridAndStopsAtAWall()
	{
		Active();
		MapHelper map = GameStateManager.inst.MapHelper;
		GameVec pos = new GameVec(1, 3);
		bool collided, hitEdge;
		// Thirty 0.05 s steps at (0,3) would cover 4.5 units from y=3. Instead, the body stops
		// short of the wall cell at (1,4), ending with y in (3.0, 3.1].
		for (int i = 0; i < 30; ++i)
			pos = map.MoveBodySquare(pos, new GameVec(0, 3), 0.4f, 0.05f, false, out collided, out hitEdge);
		Assert.True(pos.y > 3.0f && pos.y <= 3.1f + 0.001f, "stopped below the wall at (1,4): " + pos);
		Assert.Equal(1.0f, pos.x, 3);

		// Column 3 has no wall, so one 0.5 s step at speed 3 moves 1.5 units, from y=3 to 4.5,
		// with no collision.
		pos = map.MoveBodySquare(new GameVec(3, 3), new GameVec(0, 3), 0.4f, 0.5f, false, out collided, out hitEdge);
		Assert.Equal(4.5f, pos.y, 3);
		Assert.False(collided);
	}

	[Fact]
	public void FindPathGoesAroundAWallAndFindsNoWayIntoAClosedRoom()
	{
		Active();
		MapHelper map = GameStateManager.inst.MapHelper;
		// The path from (1,3) to (1,5) must end at the goal and must not pass through the wall
		// cell (1,4).
		MovementPath path = map.FindPath(new Coord2(1, 3), new Coord2(1, 5), 40);
		Assert.Equal(new Coord2(1, 5), path[path.Count - 1]);
		Assert.DoesNotContain(new Coord2(1, 4), path.path);

		// Walls at (5,0), (5,1) and (6,1) close off (6,0). HandleChangedCell is called after each
		// change, and FindPath then returns null.
		foreach (Coord2 c in new[] { new Coord2(5, 0), new Coord2(5, 1), new Coord2(6, 1) })
		{
			CellState cell = map.GetCellState(c);
			cell.state = CellState.State.Wall;
			map.HandleChangedCell(cell);
		}
		Assert.Null(map.FindPath(new Coord2(3, 3), new Coord2(6, 0), 40));
	}

	[Fact]
	public void AVolleyGivesTheShotsItsAbilityDescribes()
	{
		Resolver resolver = Active();
		HeroState commando = Hero(1);
		Fire(commando, commando.pos + new GameVec(0, 5));
		// A MainTick with dt 0 fires the queued action without moving the shots, so all three are
		// still at the shooter.
		resolver.MainTick(0.0f);

		// Ability_Commando_Primary: 3 shots in a 20 degree cone, speed 11, range 6.
		List<ProjectileState> shots = GameStateManager.inst.GameState.projectiles;
		Assert.Equal(3, shots.Count);
		// Firing a volley costs one ammo, leaving 2 of 3.
		Assert.Equal(2.0f, commando.ammo, 3);
		float[] angles = { -10, 0, 10 };
		for (int i = 0; i < 3; ++i)
		{
			Assert.Equal(11.0f, shots[i].vel.magnitude, 3);
			// The angle is measured from +y with -x taken as positive, giving -10, 0 and 10
			// degrees in creation order.
			Assert.Equal(angles[i], Mathf.Atan2(-shots[i].vel.x, shots[i].vel.y) * Mathf.Rad2Deg, 2);
			// Lifetime is range over speed: 6 / 11 ≈ 0.545 s.
			Assert.Equal(6.0f / 11.0f, shots[i].timeLeft, 3);
			Assert.Equal(commando.pos, shots[i].pos);
		}
	}

	[Fact]
	public void ADestroyedBushRegenerates()
	{
		Resolver resolver = Active();
		MapHelper map = GameStateManager.inst.MapHelper;
		CellState bush = map.GetCellState(new Coord2(1, 2));
		// Cell (1,2) is made a bush between the Sniper at (1,0) and the team 1 hero at (1,8).
		bush.state = CellState.State.Stealth;
		map.HandleChangedCell(bush);
		// Events are counted from here on and read after ConsumeGameEvents.
		var events = MatchTests.CountEvents();

		HeroState sniper = Hero(0);
		Fire(sniper, new GameVec(1, 8));
		for (int i = 0; i < 10; ++i)
			resolver.MainTick(0.05f);
		Assert.True(bush.IsDestroyed && !bush.CollidesWithProjectiles);
		Assert.Equal(3000, GameStateManager.inst.GetHeroState(3).hp.ValI);   // the bush took the shot, not the enemy behind it

		// A single tick of RegenerateTime restores the bush, and each of the two events is counted
		// exactly once.
		resolver.MainTick(CellState.RegenerateTime);
		Assert.True(!bush.IsDestroyed && bush.IsStealth);
		GameStateManager.inst.ConsumeGameEvents();
		Assert.Equal(1, events[GameEvent.EType.CellDestroyed]);
		Assert.Equal(1, events[GameEvent.EType.CellRegenerated]);
	}

	[Fact]
	public void AGameEventAndASerializableObjectGoOutAndBackEqual()
	{
		// Every field gets a distinct value, so a field lost in writing or reading would break the
		// equality below.
		var ps = new ProjectileState { id = 5, protoId = "Projectile_Grenade", abilityId = "Ability_Grenadier_Primary", srcMatchId = 3, team = 1, actionHandle = 77, projectileHandle = 2, collisionId = -9, A = new GameVec(1, 2), B = new GameVec(4, 6), pos = new GameVec(2, 3), vel = new GameVec(0.5f, -6), timeLeft = 0.75f };
		var stream = new MemoryStream();
		new GameEvent_Projectile_Start(ps).Write(new BinaryWriter(stream));
		stream.Position = 0;
		GameEvent back = GameEvent.ReadFactory(new BinaryReader(stream));
		Assert.Equal(GameEvent.EType.ProjectileStart, back.type);
		Assert.Equal(new GameEvent_Projectile_Start(ps), back);
		// Reading must stop exactly at the stream's end, leaving no bytes unread.
		Assert.Equal(stream.Length, stream.Position);

		var cell = new CellState(new Coord2(4, 2), CellState.State.Stealth) { IsDestroyed = true, edgeState = CellState.EdgeState.SouthWall, timeToRegenerate = 3 };
		var output = new SerializationOutput();
		// The cell is passed as object to pick that overload of Serialize.
		output.Serialize((object)cell);
		var input = new SerializationInput(new MemoryStream(output.GetStream().ToArray()));
		var cellBack = (CellState)input.Serialize(typeof(CellState));
		Assert.Equal(cell.ToString(), cellBack.ToString());
		Assert.True(cellBack.IsDestroyed);
		Assert.Equal(CellState.EdgeState.SouthWall, cellBack.edgeState);
		Assert.Equal(0.0f, cellBack.timeToRegenerate);   // [NonSerialized]
	}
}

[Collection("Engine")]
public class RuleBranchTests
{
	static void Kill(Resolver resolver, int killed, int killer)
	{
		GameStateManager gsm = GameStateManager.inst;
		// 100000 damage kills the hero in every use in these tests.
		resolver.DamageCharacter(gsm.GetHeroState(killed), gsm.GetHeroState(killer), 100000);
	}

	[Fact]
	public void DeathmatchIsWonAtKillsToWinAndDrawnOnEqualScoresWhenTimeIsUp()
	{
		// The last two Setup arguments here are 60 and 2. The draw after UpdatePhaseTime(60) and
		// the win on the second enemy kill line up with them.
		Resolver resolver = MatchTests.Setup("Deathmatch", "Map1", AIManager.EDifficultyLevel.Normal, 60, 2);
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		Kill(resolver, 3, 0);
		Kill(resolver, 1, 0);   // a team kill scores nothing
		resolver.MainTick(0.1f);
		Assert.False(resolver.gameConcluded);
		Kill(resolver, 4, 0);
		resolver.MainTick(0.1f);
		// The second enemy kill concludes the match on the next MainTick, with team 0 winning.
		Assert.True(resolver.gameConcluded);
		Assert.Equal(0, resolver.winningTeam);

		resolver = MatchTests.Setup("Deathmatch", "Map1", AIManager.EDifficultyLevel.Normal, 60, 2);
		GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
		Kill(resolver, 3, 0);
		Kill(resolver, 0, 3);
		GameStateManager.inst.UpdatePhaseTime(60);
		resolver.MainTick(0.1f);
		Assert.True(resolver.gameConcluded);
		// After one kill each and phase time set to 60, the equal scores end as a draw with
		// winningTeam -1.
		Assert.Equal(-1, resolver.winningTeam);
	}

	[Fact]
	public void AKilledHeroRespawnsAfterItsModesTimeAtItsStartWithFullHealth()
	{
		Resolver resolver = MatchTests.Setup("Deathmatch", "Map1");
		HeroState hs = GameStateManager.inst.GetHeroState(3);
		// The hero is moved off its start, so the check shows it respawns at (1,8) and not where
		// it died.
		hs.pos = new GameVec(2, 5);
		Kill(resolver, 3, 0);
		resolver.MainTick(4.9f);
		Assert.True(hs.Dead);
		// It is still dead after 4.9 s and alive after 5.1 s, so the respawn time lies between
		// those values.
		resolver.MainTick(0.2f);
		Assert.True(hs.Alive);
		Assert.Equal(new GameVec(1, 8), hs.pos);
		Assert.Equal(hs.characterData.maxHP.ValI, hs.hp.ValI);

		resolver = MatchTests.Setup("SoleSurvivor", "Map_SoleSurvivor1");
		hs = GameStateManager.inst.GetHeroState(3);
		Kill(resolver, 3, 0);
		// In SoleSurvivor, a killed hero stays dead even after 60 s.
		resolver.MainTick(60.0f);
		Assert.True(hs.Dead);
	}

	[Fact]
	public void KnockbackPushesAHeroAwayFromTheHitAndDisruptsItUntilItWearsOff()
	{
		Resolver resolver = MatchTests.Setup("Deathmatch", "Map1");
		HeroState hs = GameStateManager.inst.GetHeroState(1);
		hs.isAiControlled = false;
		hs.pos = new GameVec(3, 3);
		// The knockback comes from (3,2) with the hero at (3,3), so it pushes along +y. The move
		// input (1,0) is ignored while the hero is disrupted.
		resolver.ApplyStatusEffect(hs, new StatusAffector { effectId = new ProtoDataRef("Effect_Knockback") }, 4, new GameVec(3, 2));
		hs.Control.MoveControl = new GameVec(1, 0);
		Assert.True(hs.IsDisrupted);
		resolver.MainTick(0.1f);
		// One 0.1 s tick moves the hero 0.6, from y=3 to 3.6, with x unchanged.
		Assert.Equal(new GameVec(3, 3.6f), hs.pos);

		resolver.MainTick(0.25f);
		resolver.MainTick(0.1f);
		// After 0.45 s in all, the disruption is over and the held input moves the hero along +x.
		Assert.False(hs.IsDisrupted);
		Assert.True(hs.pos.x > 3.0f);
	}

	[Theory]
	[InlineData(AIManager.EDifficultyLevel.Normal, 0.5f)]
	[InlineData(AIManager.EDifficultyLevel.Easy, 0.9f)]
	public void ABotsAimAndShotDelayFollowItsDifficulty(AIManager.EDifficultyLevel difficulty, float shotDelay)
	{
		Resolver resolver = MatchTests.Setup("Deathmatch", "Map1", difficulty);
		GameState state = GameStateManager.inst.GameState;
		HeroState bot = GameStateManager.inst.GetHeroState(4);   // the team 1 Sniper at (3,8)
		HeroState target = GameStateManager.inst.GetHeroState(1);
		target.pos = new GameVec(3, 2);
		target.vel = new GameVec(2, 0);
		foreach (HeroState hs in state.heroStates)
			hs.isAiControlled = hs == bot;

		resolver.PreTick(0.0f);
		ActionMsg shot = Assert.Single(bot.Control.ActionQueue);
		// A zero-length PreTick makes the bot queue one shot. On Easy it targets the moving
		// target's current position, and on Normal some other point.
		Assert.Equal(difficulty == AIManager.EDifficultyLevel.Easy, shot.Target == target.pos);
		resolver.PreTick(shotDelay - 0.05f);
		Assert.Single(bot.Control.ActionQueue);
		resolver.PreTick(0.1f);
		// Just under the delay there is still one shot, and 0.05 s past it a second shot is
		// queued.
		Assert.Equal(2, bot.Control.ActionQueue.Count);
	}
}
