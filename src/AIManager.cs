using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the bots: each frame a bot picks the nearest enemy it can target, walks a path toward
/// it until it is in range, and fires when it sees it. How long it waits between shots and how
/// well it leads a moving target depend on its difficulty and its ProtoCharacterAI data.
/// </summary>
public class AIManager
{
	public enum EDifficultyLevel
	{
		VeryEasy,
		Easy,
		Normal,
		Count,
	}

	/// <summary>
	/// How far, in cells, a bot searches for a path to its target.
	/// </summary>
	private const int MaxPathDistance = 40;

	private Dictionary<int, float> _shotTimers = new Dictionary<int, float>();

	public void Think(HeroState bot, GameState state, float dtime)
	{
		PlayerControl control = bot.Control;
		control.MoveControl = GameVec.zero;

		HeroState target = FindTarget(bot, state);
		if (target == null)
		{
			return;
		}

		ProtoCharacterAI ai = bot.characterData.aiData.Data<ProtoCharacterAI>();
		bool useSuper = bot.superCharge >= 1.0f;
		ProtoAbility ability = bot.characterData.GetAbilityData(useSuper);
		float range = ability.TargettingRange * ai.preferredRange;
		float dist = GameVec.Distance(bot.pos, target.pos);
		MapHelper map = GameStateManager.inst.MapHelper;
		bool inSight = map.RaycastShootableClamped(bot.pos, target.pos);

		if (dist > range || !inSight)
		{
			control.MoveControl = MoveToward(bot, target, map);
		}

		float timer;
		_shotTimers.TryGetValue(bot.matchId, out timer);
		timer -= dtime;
		if (timer <= 0.0f && inSight && dist <= ability.TargettingRange && (useSuper || bot.ammo >= 1.0f))
		{
			control.ActionQueue.Add(new ActionMsg
			{
				ProtoId = ability.id,
				Src = bot.pos,
				Target = Aim(bot, target, ability),
				ActionHandle = Random.Range(0, int.MaxValue),
			});
			timer = ai.shotDelay[(int)bot.difficultyLevel];
		}
		_shotTimers[bot.matchId] = timer;
	}

	private static HeroState FindTarget(HeroState bot, GameState state)
	{
		HeroState best = null;
		float bestDist = float.MaxValue;
		foreach (HeroState hs in state.heroStates)
		{
			if (hs.team == bot.team || hs.Dead || !hs.targetable)
			{
				continue;
			}
			float dist = GameVec.DistanceSqr(bot.pos, hs.pos);
			if (dist < bestDist)
			{
				best = hs;
				bestDist = dist;
			}
		}
		return best;
	}

	/// <summary>
	/// Toward the next cell of the path to the target, or straight at it with no path.
	/// </summary>
	private static GameVec MoveToward(HeroState bot, HeroState target, MapHelper map)
	{
		GameVec goal = target.pos;
		MovementPath path = map.FindPath(bot.coord, target.coord, MaxPathDistance);
		if (path != null && path.Count > 1)
		{
			goal = KTTransform.CoordToGame(path[1]);
		}
		GameVec dir = goal - bot.pos;
		return dir.magnitude > 0.01f ? dir.normalized : GameVec.zero;
	}

	/// <summary>
	/// Normal bots lead a moving target; Easy ones shoot where it stands; VeryEasy ones also
	/// miss by up to a cell.
	/// </summary>
	private static GameVec Aim(HeroState bot, HeroState target, ProtoAbility ability)
	{
		switch (bot.difficultyLevel)
		{
			case EDifficultyLevel.VeryEasy:
				return target.pos + GameVec.GenRandom_UnitCircle() * Random.Range(0.0f, 1.0f);
			case EDifficultyLevel.Easy:
				return target.pos;
			default:
				return Combat.ProjectAimPos(bot.pos, target.pos, target.vel, ability);
		}
	}
}
