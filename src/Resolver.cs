using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match server's rules engine. It sets up the GameState from the mode and the heroes, and
/// each step applies the heroes' commands, moves bodies and projectiles, resolves hits, status
/// effects, deaths, respawns, pickups and cells, ticks the mode and queues the game events.
/// </summary>
public class Resolver : KTSingleton<Resolver>
{
	/// <summary>
	/// Super charge gained per hit landed; the super is ready at 1.
	/// </summary>
	public const float SuperChargePerHit = 0.25f;

	public bool gameConcluded { get; private set; }
	public int winningTeam { get; private set; }

	private AIManager _ai;
	private int _nextProjectileId;
	private Dictionary<int, int> _killStreaks;
	/// <summary>
	/// Teams whose heroes are all out for good, the first out first.
	/// </summary>
	private List<int> _eliminatedTeams;

	private GameState State
	{
		get
		{
			return GameStateManager.inst.GameState;
		}
	}

	public void InitialSetup()
	{
		GameStateManager.inst.ResetGameState(new GameState());
		_ai = new AIManager();
		_nextProjectileId = 0;
		_killStreaks = new Dictionary<int, int>();
		_eliminatedTeams = new List<int>();
		gameConcluded = false;
		winningTeam = -1;
	}

	public void SetGameMode(GameModeWithOptions mode, GameModifierSet modifiers)
	{
		State.gameModeState = GameModeState.Create(mode.modeId);
		State.gameModeState.SetOptions(mode.options);
		if (KTSingleton<GameModifierMgr>.inst != null)
		{
			KTSingleton<GameModifierMgr>.inst.CurrentModifierSet = modifiers;
		}
	}

	public void AddHero(int matchId, string name, int team, Coord2 coord, PlayerAccountMatchHero heroData, bool isAI, AIManager.EDifficultyLevel difficulty)
	{
		HeroState hs = new HeroState();
		hs.matchId = matchId;
		hs.playerName = name;
		hs.team = team;
		hs.heroData = heroData;
		hs.isAiControlled = isAI;
		hs.difficultyLevel = difficulty;
		hs.SetCharacterData();
		hs.InitializeHPAndAmmo();
		hs.spawnCoord = coord;
		hs.pos = KTTransform.CoordToGame(coord);
		State.heroStates.Add(hs);
	}

	public void FinishSetup()
	{
		GameStateManager.inst.MapHelper.EnsureCache();
		State.gameModeState.Init();
	}

	/// <summary>
	/// Once per frame: the bots choose their commands.
	/// </summary>
	public void PreTick(float dtime)
	{
		foreach (HeroState hs in State.heroStates)
		{
			if (hs.isAiControlled && hs.Alive)
			{
				_ai.Think(hs, State, dtime);
			}
		}
	}

	/// <summary>
	/// Nothing moves before the start; commands given in the countdown are dropped.
	/// </summary>
	public void CountdownTick(float dtime)
	{
		foreach (HeroState hs in State.heroStates)
		{
			hs.Control.ActionQueue.Clear();
		}
		UpdateVisibility(State);
	}

	public void MainTick(float dtime)
	{
		GameState state = State;
		foreach (HeroState hs in state.heroStates)
		{
			if (hs.Alive)
			{
				TickStatusEffects(hs, dtime);
				hs.ammo = Mathf.Min(hs.characterData.maxAmmo, hs.ammo + hs.characterData.ammoRegenRate * dtime);
				hs.attackCooldownLeft = Mathf.Max(0.0f, hs.attackCooldownLeft - dtime);
				hs.activeTime += dtime;
				// Idle time: a hero given neither a move nor an ability counts up, any command resets it.
				hs.afkTimer = hs.Control.MoveControl == GameVec.zero && hs.Control.ActionQueue.Count == 0 ? hs.afkTimer + dtime : 0.0f;
				UseAbilities(hs);
				MoveHero(hs, dtime);
			}
			else
			{
				TickRespawn(hs, dtime);
			}
		}

		// By index: a hit can add projectiles (the gems a killed hero drops) while they are ticked.
		for (int i = 0; i < state.projectiles.Count; i++)
		{
			ProjectileState ps = state.projectiles[i];
			if (!ps.HasFinished)
			{
				TickProjectile(ps, dtime);
			}
		}
		state.projectiles.RemoveAll(ps => ps.HasFinished);

		TickCells(dtime);
		UpdateVisibility(state);

		GameModeState mode = state.gameModeState;
		mode.Tick(dtime);
		if (mode.TimeLeft() <= 0.0f)
		{
			winningTeam = mode.Result();
			gameConcluded = true;
			RecordResult();
		}
	}

	/// <summary>
	/// What each team sees of each hero: a hero in stealth grass is in stealth to its own team and
	/// hidden from the others; anywhere else every team sees it.
	/// </summary>
	private void UpdateVisibility(GameState state)
	{
		int numTeams = state.gameModeState.ProtoGameMode.numTeams;
		foreach (HeroState hs in state.heroStates)
		{
			Coord2 coord = KTTransform.GameToCoord(hs.pos);
			CellState cell = GameStateManager.inst.MapHelper.GetCellStateSafe(coord.x, coord.y);
			bool inStealth = cell != null && cell.IsStealth;
			for (int team = 0; team < numTeams; team++)
			{
				hs.visibility[team] = !inStealth ? CharacterState.Visibility.Visible
					: team == hs.team ? CharacterState.Visibility.Stealth : CharacterState.Visibility.Invisible;
			}
		}
	}

	/// <summary>
	/// The match statistics get the winner and each team's place: the winner first, the teams
	/// knocked out last to first after it, the other teams second (first too in a draw).
	/// </summary>
	private void RecordResult()
	{
		MatchStatsTracker stats = KTSingleton<MatchStatsTracker>.inst;
		if (stats == null)
		{
			return;
		}
		stats.SetResult(winningTeam);
		List<int> teams = new List<int>();
		foreach (HeroState hs in State.heroStates)
		{
			if (!teams.Contains(hs.team))
				teams.Add(hs.team);
		}
		foreach (int team in teams)
		{
			int order = winningTeam == -1 ? 0 : 1;
			if (team == winningTeam)
				order = 0;
			else if (_eliminatedTeams.Contains(team))
				order = teams.Count - 1 - _eliminatedTeams.IndexOf(team);
			stats.SetResultOrder(team, order);
		}
	}

	/// <summary>
	/// A pickup flies from startPos to endPos in landTime, then waits there until grabbed.
	/// </summary>
	public void SpawnPickup(ProtoProjectile proto, GameVec startPos, GameVec endPos, float landTime, int srcMatchId, int team)
	{
		ProjectileState ps = NewProjectile(proto.id, null, srcMatchId, team, 0, 0);
		ps.A = startPos;
		ps.B = endPos;
		ps.pos = startPos;
		ps.timeLeft = landTime;
		ps.vel = landTime > 0.0f ? (endPos - startPos) / landTime : GameVec.zero;
		StartProjectile(ps);
	}

	/// <summary>
	/// Puts a status effect on a character, or one more stack of it if the same source already
	/// applied it; then the effects on the character that trigger on apply fire.
	/// </summary>
	public void ApplyStatusEffect(CharacterState target, StatusAffector affector, int sourceMatchId, GameVec sourcePos)
	{
		ProtoStatusEffect data = affector.effectId.Data<ProtoStatusEffect>();
		StatusEffect effect = target.statusEffects.Find(e => e.protoEffectId == data.id && e.sourceMatchId == sourceMatchId);
		if (effect == null)
		{
			effect = new StatusEffect { protoEffectId = data.id, sourceMatchId = sourceMatchId };
			target.statusEffects.Add(effect);
		}
		for (int i = 0; i < affector.stacks; ++i)
		{
			effect.stackDurations.Add(data.duration);
		}
		foreach (StatusEffect triggered in ResolverTriggerHelper.GetTriggeredEffectsForCharacter(target, ProtoStatusEffect.EffectTrigger.OnApply))
		{
			FireEffect(target, triggered, sourcePos);
		}
		target.RefreshTargetable();
	}

	/// <summary>
	/// A fired effect puts its stat changes on the character until its last stack ends; firing
	/// again while they are on does nothing. Knockbacks push the target away from sourcePos at the
	/// effect's addMod speed.
	/// </summary>
	private void FireEffect(CharacterState target, StatusEffect effect, GameVec sourcePos)
	{
		if (target.activeBuffs.Exists(b => b.sourceEffect == effect))
		{
			return;
		}
		foreach (ProtoStatusEffect.StatProperty prop in effect.Data.statProperties)
		{
			target.AddStatBuff(new StatBuff { stat = prop.stat, addMod = prop.addMod, multMod = prop.multMod, sourceEffect = effect });
			if (prop.stat == ProtoStatusEffect.StatProperty.Stat.Knockback)
			{
				target.velControl = (target.pos - sourcePos).normalized * prop.addMod;
			}
		}
	}

	private void TickStatusEffects(CharacterState cs, float dtime)
	{
		for (int i = cs.statusEffects.Count - 1; i >= 0; --i)
		{
			StatusEffect effect = cs.statusEffects[i];
			for (int s = effect.stackDurations.Count - 1; s >= 0; --s)
			{
				effect.stackDurations[s] -= dtime;
				if (effect.stackDurations[s] <= 0.0f)
				{
					effect.stackDurations.RemoveAt(s);
				}
			}
			if (effect.stackDurations.Count == 0)
			{
				cs.RemoveStatBuffs(effect);
				cs.statusEffects.RemoveAt(i);
			}
		}
		cs.RefreshTargetable();
	}

	private void UseAbilities(HeroState hs)
	{
		List<ActionMsg> queue = hs.Control.ActionQueue;
		if (queue.Count == 0)
		{
			return;
		}
		ActionMsg msg = queue[0];
		queue.RemoveAt(0);

		if (hs.IsDisrupted || hs.HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Disarm))
		{
			return;
		}

		bool isSuper = msg.ProtoId == hs.characterData.superAbility.id;
		ProtoAbility ability = hs.characterData.GetAbilityData(isSuper);
		if (isSuper)
		{
			if (hs.superCharge < 1.0f)
			{
				return;
			}
			hs.superCharge = 0.0f;
		}
		else
		{
			if (hs.ammo < 1.0f || hs.attackCooldownLeft > 0.0f)
			{
				return;
			}
			hs.ammo -= 1.0f;
		}

		hs.lastCombatTime = State.matchTime;
		int abilityHandle = KTHash.Combine(hs.matchId, msg.ActionHandle, _nextProjectileId);
		GameStateManager.inst.QueueGameEvent(new GameEvent_CharacterAbility(hs.matchId, ability.id, msg.Target, msg.ActionHandle, abilityHandle));

		foreach (StatusAffector affector in ability.onUseEffects)
		{
			ApplyStatusEffect(hs, affector, hs.matchId, hs.pos);
		}

		switch (ability.abilityType)
		{
			case ProtoAbility.AbilityType.FireProjectile:
				FireVolley(hs, ability, msg, abilityHandle);
				break;
			case ProtoAbility.AbilityType.Charge:
				GameVec to = msg.Target - hs.pos;
				float dist = Mathf.Min(to.magnitude, ability.chargeRange);
				hs.velControl = to.normalized * ability.chargeSpeed;
				hs.velControlTime = dist / ability.chargeSpeed;
				break;
		}
	}

	private void FireVolley(HeroState hs, ProtoAbility ability, ActionMsg msg, int abilityHandle)
	{
		ProtoProjectile proto = ability.projectile.Data<ProtoProjectile>();
		Combat.ProjectileGroupData group = Combat.CalcProjectileGroupData(ability, proto, hs.pos, msg.Target, msg.ActionHandle, abilityHandle);
		for (int i = 0; i < group.numProjectiles; ++i)
		{
			GameVec pos, vel;
			float lifeSpan;
			int collisionId;
			Combat.CalculateProjectileParams(group, i, out pos, out vel, out lifeSpan, out collisionId);

			ProjectileState ps = NewProjectile(proto.id, ability.id, hs.matchId, hs.team, msg.ActionHandle, i);
			ps.collisionId = collisionId;
			ps.A = pos;
			ps.B = pos + vel * (lifeSpan - proto.fuseTime);
			ps.pos = pos;
			ps.vel = vel;
			ps.timeLeft = lifeSpan;
			StartProjectile(ps);
		}
	}

	private ProjectileState NewProjectile(string protoId, string abilityId, int srcMatchId, int team, int actionHandle, int projectileHandle)
	{
		return new ProjectileState
		{
			id = _nextProjectileId++,
			protoId = protoId,
			abilityId = abilityId,
			srcMatchId = srcMatchId,
			team = team,
			actionHandle = actionHandle,
			projectileHandle = projectileHandle,
		};
	}

	private void StartProjectile(ProjectileState ps)
	{
		State.projectiles.Add(ps);
		GameStateManager.inst.QueueGameEvent(new GameEvent_Projectile_Start(ps));
	}

	/// <summary>
	/// Knockbacks and charges move the body at velControl; a stunned or rooted hero stands;
	/// otherwise it walks at its (buffed) move speed. Walls stop it.
	/// </summary>
	private void MoveHero(HeroState hs, float dtime)
	{
		bool collided, hitEdge;
		MapHelper map = GameStateManager.inst.MapHelper;
		if (hs.HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Knockback))
		{
			hs.vel = hs.velControl;
		}
		else if (hs.velControlTime > 0.0f)
		{
			hs.velControlTime -= dtime;
			hs.vel = hs.velControl;
			hs.pos = map.MoveBody_Charge(hs.pos, hs.vel, hs.radius, dtime, false, out collided, out hitEdge);
			if (collided || hitEdge)
			{
				hs.velControlTime = 0.0f;
			}
			return;
		}
		else if (hs.IsMovementForced())
		{
			hs.vel = GameVec.zero;
		}
		else
		{
			GameVec move = hs.Control.MoveControl;
			if (move.magnitude > 1.0f)
			{
				move = move.normalized;
			}
			hs.vel = move * Combat.GetModdedStat(hs, ProtoStatusEffect.StatProperty.Stat.MoveSpeed, hs.characterData.moveSpeed);
		}
		hs.pos = map.MoveBodySquare(hs.pos, hs.vel, hs.radius, dtime, false, out collided, out hitEdge);
	}

	private void TickProjectile(ProjectileState ps, float dtime)
	{
		ProtoProjectile data = ps.Data;
		Director.Predict_Projectile(ps, dtime, true);

		if (ps.IsPickup)
		{
			if (ps.vel == GameVec.zero)
			{
				foreach (HeroState hs in State.heroStates)
				{
					if (hs.Alive && GameVec.DistanceCompare(hs.pos, ps.pos, hs.radius + ps.radius))
					{
						State.gameModeState.OnPickupGrabbed(hs, ps);
					}
				}
			}
			return;
		}

		bool lobbed = data.type == ProtoProjectile.Type.Lobbed;
		if (!lobbed && !ps.isFuse)
		{
			HitCharacters(ps, data);
			if (!ps.HasFinished && !data.PenetratesTerrain)
			{
				HitCell(ps);
			}
		}

		if (!ps.HasFinished && ps.timeLeft <= 0.0f)
		{
			// A lobbed shot lands and hits everyone in its radius.
			if (lobbed)
			{
				HitCharacters(ps, data);
			}
			GameStateManager.inst.FinishProjectile(ps, true);
		}
	}

	private void HitCharacters(ProjectileState ps, ProtoProjectile data)
	{
		HeroState src = GameStateManager.inst.GetHeroState(ps.srcMatchId);
		foreach (HeroState target in State.heroStates)
		{
			if (target.team == ps.team || target.Dead || !target.targetable || ps.hitIds.Contains(target.matchId))
			{
				continue;
			}
			if (!GameVec.DistanceCompare(target.pos, ps.pos, target.radius + ps.radius))
			{
				continue;
			}

			ps.hitIds.Add(target.matchId);
			ps.hasImpactedSomething = true;
			GameStateManager.inst.QueueGameEvent(new GameEvent_Projectile_ImpactCharacter(ps.id, target.matchId, data.damage));
			DamageCharacter(target, src, data.damage);
			if (target.Alive)
			{
				foreach (StatusAffector affector in data.onHitEffects)
				{
					ApplyStatusEffect(target, affector, ps.srcMatchId, ps.pos);
				}
			}
			if (data.type != ProtoProjectile.Type.Lobbed)
			{
				GameStateManager.inst.FinishProjectile(ps, true);
				return;
			}
		}
	}

	/// <summary>
	/// A wall stops the shot; a bush is destroyed by it and grows back later.
	/// </summary>
	private void HitCell(ProjectileState ps)
	{
		MapHelper map = GameStateManager.inst.MapHelper;
		Coord2 coord = KTTransform.GameToCoord(ps.pos);
		CellState cell = map.GetCellStateSafe(coord.x, coord.y);
		if (cell == null || !cell.CollidesWithProjectiles || ps.Data.HasProperty(ProtoProjectile.Properties.RicochetOffTerrain))
		{
			return;
		}

		ps.hasImpactedSomething = true;
		GameStateManager.inst.QueueGameEvent(new GameEvent_Projectile_ImpactCell(ps.id, coord, true));
		if (cell.Regenerates)
		{
			DestroyCell(cell);
		}
		GameStateManager.inst.FinishProjectile(ps, true);
	}

	public void DestroyCell(CellState cell)
	{
		cell.IsDestroyed = true;
		cell.timeToRegenerate = CellState.RegenerateTime;
		if (!State.modifiedCellStates.Contains(cell))
		{
			State.modifiedCellStates.Add(cell);
		}
		GameStateManager.inst.MapHelper.HandleChangedCell(cell);
		GameStateManager.inst.QueueGameEvent(new GameEvent_CellDestroyed(cell.coord));
	}

	private void TickCells(float dtime)
	{
		foreach (CellState cell in State.modifiedCellStates)
		{
			if (!cell.IsDestroyed || !cell.Regenerates)
			{
				continue;
			}
			cell.timeToRegenerate -= dtime;
			if (cell.timeToRegenerate <= 0.0f)
			{
				cell.IsDestroyed = false;
				GameStateManager.inst.MapHelper.HandleChangedCell(cell);
				GameStateManager.inst.QueueGameEvent(new GameEvent_CellRegenerated(cell.coord));
			}
		}
	}

	/// <summary>
	/// Damage is dealt in whole points; the hit that empties hp kills.
	/// </summary>
	public void DamageCharacter(HeroState target, HeroState src, int damage)
	{
		target.hp -= new StatScalar(damage);
		target.lastCombatTime = State.matchTime;
		int srcId = src != null ? src.matchId : -1;
		GameStateManager.inst.QueueGameEvent(new GameEvent_CharacterHit(target.matchId, srcId, damage, 0));
		if (src != null)
		{
			src.superCharge = Mathf.Min(1.0f, src.superCharge + SuperChargePerHit);
		}
		if (target.Dead)
		{
			KillHero(target, src);
		}
	}

	private void KillHero(HeroState killed, HeroState killer)
	{
		killed.hp.Set(0);
		killed.vel = GameVec.zero;
		killed.velControlTime = 0.0f;
		foreach (StatusEffect effect in killed.statusEffects)
		{
			killed.RemoveStatBuffs(effect);
		}
		killed.statusEffects.Clear();
		killed.Control.ActionQueue.Clear();

		GameModeState mode = State.gameModeState;
		killed.respawnTimeLeft = mode.PlayerRespawnTime(killed);
		string deathInfo = mode.OnHeroKill(killer, killed);
		if (killed.respawnTimeLeft < 0.0f && !State.heroStates.Exists(hs => hs.team == killed.team && hs.Alive))
			_eliminatedTeams.Add(killed.team);
		RecordKill(killed, killer);
		GameStateManager.inst.QueueGameEvent(new GameEvent_CharacterDeath(killed.matchId, false));
		GameStateManager.inst.QueueGameEvent(new GameEvent_CharacterKill(killed.matchId, killer != null ? killer.matchId : -1, deathInfo));
	}

	/// <summary>
	/// Kills, unique takedowns and the best kill streak of the killer, and the death of the killed,
	/// go to the match statistics.
	/// </summary>
	private void RecordKill(HeroState killed, HeroState killer)
	{
		_killStreaks[killed.matchId] = 0;
		MatchStatsTracker stats = KTSingleton<MatchStatsTracker>.inst;
		if (stats == null)
		{
			return;
		}
		stats.IncrementStat(MatchStatType.Deaths, killed.matchId);
		if (killer != null && killer != killed)
		{
			int streak;
			_killStreaks.TryGetValue(killer.matchId, out streak);
			_killStreaks[killer.matchId] = ++streak;
			stats.AddKill(killer.matchId, killed.matchId);
			stats.SetToMax(MatchStatType.BestKillStreak, killer.matchId, streak);
		}
	}

	private void TickRespawn(HeroState hs, float dtime)
	{
		if (hs.respawnTimeLeft < 0.0f)
		{
			return;
		}
		hs.respawnTimeLeft -= dtime;
		if (hs.respawnTimeLeft <= 0.0f)
		{
			hs.respawnTimeLeft = 0.0f;
			hs.InitializeHPAndAmmo();
			hs.superCharge = 0.0f;
			hs.pos = KTTransform.CoordToGame(hs.spawnCoord);
			GameStateManager.inst.QueueGameEvent(new GameEvent_CharacterRespawn(hs.matchId));
		}
	}
}
