/*
 * Provides static combat math: stat values resolved against the active buffs of source and target,
 * projectile volley generation, ricochet off a boolean wall grid, and aim-lead prediction. A
 * ProjectileGroupData is built once per volley by CalcProjectileGroupData.
 * CalculateProjectileParams is then called for each projectile index and reads the group's shared
 * geometry and seeded random generator. Because that generator is seeded from abilityHandle and
 * advanced by each call, the same handle and call order produce the same spread.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Combat : KTSingleton<Combat>
{
	/// <summary>
	/// Shared across all calls and cleared at the start of each resolution. It only gathers the
	/// buffs that matched during that call.
	/// </summary>
	private static HashSet<StatBuff> sActivatedBuffs = new HashSet<StatBuff>();

	/// <summary>
	/// Find the modded stat and return the value.  Takes all buffs into consideration.
	/// </summary>
	/// <returns>The modded stat.</returns>
	/// <param name="character">Character.</param>
	/// <param name="stat">Stat.</param>
	/// <param name="baseStatVal">Base stat value.</param>
	public static float GetModdedStat(CharacterState character, ProtoStatusEffect.StatProperty.Stat stat, float baseStatVal)
	{
		List<string> dummy = null;

		return GetModdedStat(character, character, stat, baseStatVal, null, ref dummy, false);
	}


	public static float GetModdedStat(CharacterState sourceCharacter, CharacterState targetCharacter, ProtoStatusEffect.StatProperty.Stat stat,
	                                  float baseStatVal, string abilityId)
	{
		List<string> dummy = null;

		return GetModdedStat(sourceCharacter, targetCharacter, stat, baseStatVal, abilityId, ref dummy, false);
	}

	public static float GetModdedStat(CharacterState sourceCharacter, CharacterState targetCharacter, ProtoStatusEffect.StatProperty.Stat stat,
	                                  float baseStatVal, string abilityId, bool isPrediction)
	{
		List<string> dummy = null;

		return GetModdedStat(sourceCharacter, targetCharacter, stat, baseStatVal, abilityId, ref dummy, isPrediction);
	}



	/// <summary>
	/// Flat mods are summed first. Positive percentage mods then add together, while negative ones
	/// multiply. Base 100 with +10 flat, +20 percent and -50 percent gives (100 + 10) * 1.2 * 0.5 =
	/// 66.
	/// </summary>
	public static float GetModdedStat(CharacterState sourceCharacter, CharacterState targetCharacter, ProtoStatusEffect.StatProperty.Stat stat, float baseStatVal,
	                                  string abilityId, ref List<string> modFlags, bool isPrediction)
	{
		if (MiscConsts.kVeryVerboseResolverLogging)
		{
			float a = GameStateManager.inst.TotalGameTime;
		}

		sActivatedBuffs.Clear();


		float totalAdd = 0.0f;
		if (sourceCharacter != null)
		{
			foreach (StatBuff buff in sourceCharacter.activeBuffs)
			{
				if (buff.addMod != 0.0f && buff.CheckMod(stat, sourceCharacter, targetCharacter, abilityId, isPrediction))
				{
					totalAdd += buff.addMod;
					sActivatedBuffs.Add(buff);
				}
			}
		}

		// Target buffs are skipped when target and source are the same character, so self-targeted
		// lookups do not count a buff twice.
		if (targetCharacter != null && targetCharacter != sourceCharacter)
		{
			foreach (StatBuff buff in targetCharacter.activeBuffs)
			{
				if (buff.addMod != 0.0f && buff.CheckMod(stat, sourceCharacter, targetCharacter, abilityId, isPrediction))
				{
					totalAdd += buff.addMod;
					sActivatedBuffs.Add(buff);
				}
			}
		}

		float totalMult = 1.0f;
		float totalDemult = 1.0f;

		if (sourceCharacter != null)
		{
			foreach (StatBuff buff in sourceCharacter.activeBuffs)
			{
				if (buff.multMod != 0.0f && buff.CheckMod(stat, sourceCharacter, targetCharacter, abilityId, isPrediction))
				{
					if (buff.multMod > 0.0f)
					{
						// Positive mods stack additively: +20 and +30 give 1.5.
						totalMult += buff.multMod / 100.0f;
					}
					else if (buff.multMod < 0.0f)
					{
						float val = Mathf.Abs(buff.multMod);

						// Negative mods stack multiplicatively: -20 and -50 give 0.8 * 0.5 = 0.4,
						// so the product never drops below zero for mods up to -100.
						totalDemult *= ((100.0f - val) / 100.0f);
					}

					sActivatedBuffs.Add(buff);
				}
			}
		}

		if (targetCharacter != null && targetCharacter != sourceCharacter)
		{
			foreach (StatBuff buff in targetCharacter.activeBuffs)
			{
				if (buff.multMod != 0.0f && buff.CheckMod(stat, sourceCharacter, targetCharacter, abilityId, isPrediction))
				{
					if (buff.multMod > 0.0f)
					{
						totalMult += buff.multMod / 100.0f;
					}
					else if (buff.multMod < 0.0f)
					{
						float val = Mathf.Abs(buff.multMod);

						totalDemult *= ((100.0f - val) / 100.0f);
					}

					sActivatedBuffs.Add(buff);
				}
			}
		}

		float result = (baseStatVal + totalAdd) * totalMult * totalDemult;

		if (MiscConsts.kVeryVerboseResolverLogging)
		{
			List<string> bufflist = new List<string>();

			foreach (StatBuff buff in sActivatedBuffs)
			{
				bufflist.Add(buff.sourceEffect.protoEffectId);
			}

			float a = GameStateManager.inst.TotalGameTime;
		}

		return result;
	}



	public static StatScalar GetModdedStatScalar(CharacterState sourceCharacter, CharacterState targetCharacter, ProtoStatusEffect.StatProperty.Stat stat,
	                                             StatScalar baseStatVal, string abilityId, ref List<string> modFlags, bool isPrediction)
	{
		return new StatScalar(GetModdedStat(sourceCharacter, targetCharacter, stat, baseStatVal.Val, abilityId, ref modFlags, isPrediction));
	}

	public static ProjectileGroupData CalcProjectileGroupData(ProtoAbility protoAbility, ProtoProjectile protoProj, GameVec sourcePos, GameVec targetPos, int actionHandle, int abilityHandle)
	{
		ProjectileGroupData groupData = new ProjectileGroupData();
		groupData.Generate(protoAbility, protoProj, sourcePos, targetPos, actionHandle, abilityHandle);
		return groupData;
	}



	public class ProjectileGroupData
	{
		public ProtoAbility protoAbility;
		public ProtoProjectile protoProj;
		public int actionHandle;
		public int abilityHandle;

		public GameVec A;
		public GameVec B;
		public GameVec BA;
		public GameVec BAN;
		public float dist;
		public float lifespan;
		public float speed;
		public GameVec vel;
		public int numProjectiles;

		public System.Random random;
		public int[] orderRandomization;

		public ProjectileGroupData()
		{
		}

		public void Generate(ProtoAbility protoAbility, ProtoProjectile protoProj, GameVec sourcePos, GameVec targetPos, int actionHandle, int abilityHandle)
		{
			this.protoAbility = protoAbility;
			this.protoProj = protoProj;
			this.actionHandle = actionHandle;
			this.abilityHandle = abilityHandle;

			A = sourcePos;
			B = targetPos;

			BA = B - A;
			BAN = BA.normalized;

			// With StopsAtTargetPosition the shot ends at the aim point, capped at range.
			// Otherwise it always flies the full range. B is then recomputed as the true endpoint.
			if (protoAbility.HasProperty(ProtoAbility.Properties.StopsAtTargetPosition))
			{
				dist = Mathf.Min(BA.magnitude, protoProj.range);
			}
			else
			{
				dist = protoProj.range;
			}

			BA = BAN * dist;

			B = A + BA;

			// FixedTravelTime treats proto speed as a flight time: speed = dist / time, so
			// lifespan equals that time at any distance. A non-positive value is replaced with 1
			// on protoProj itself, so later reads see 1.
			if (protoProj.HasProperty(ProtoProjectile.Properties.FixedTravelTime))
			{
				if (protoProj.speed <= 0.0f)
				{
					protoProj.speed = 1.0f;
				}

				speed = dist / protoProj.speed;
			}
			else if (protoProj.HasProperty(ProtoProjectile.Properties.ScalingTravelTime))
			{
				if (protoProj.speed <= 0.0f)
				{
					protoProj.speed = 1.0f;
				}

				// ScalingTravelTime shortens flight time for short shots. With range 10 and time
				// 1, a 5-unit shot gets lerp 0.625, speed 8 and lifespan 0.625, while a full-range
				// shot takes exactly 1.
				speed = dist / (protoProj.speed * Mathf.Lerp(0.25f, 1.0f, dist / protoProj.range));
			}
			else
			{
				speed = protoProj.speed;
			}

			if (speed <= 0.0f)
			{
				// A zero speed, for example from a zero-distance fixed-time shot, gets a tiny
				// lifespan instead of dividing by zero.
				lifespan = 0.01f;
			}
			else
			{
				lifespan = dist / speed;
			}

			lifespan += protoProj.fuseTime;

			vel = BAN * speed;

			numProjectiles = protoAbility.numProjectiles;

			if (protoAbility.doThetaRandomization || protoAbility.doVelRandomization || protoAbility.doTargetRandomization || protoAbility.doOrderRandomization || protoAbility.thetaRandomization != 0.0f)
			{
				// Seeding with abilityHandle makes every draw reproducible for the same ability
				// instance. The generator is created only when some randomization is enabled.
				random = new System.Random(abilityHandle);
			}

			if (protoAbility.doOrderRandomization)
			{
				// Do the knuth shuffle.
				// shuffle indexes from 0 -> numProjectiles.
				orderRandomization = new int[numProjectiles];

				for (int j = 0; j < numProjectiles; ++j)
				{
					orderRandomization[j] = j;
				}

				// Fisher-Yates shuffle: each step swaps the last unshuffled slot with a random
				// slot at or below it, giving a permutation of 0 to numProjectiles - 1.
				int testIndex = numProjectiles;

				while (testIndex > 1)
				{
					testIndex -= 1;
					int rand = random.Next(testIndex + 1);

					int temp = orderRandomization[rand];
					orderRandomization[rand] = orderRandomization[testIndex];
					orderRandomization[testIndex] = temp;
				}
			}
		}
	}

	public static void CalculateProjectileParams(ProjectileGroupData pgp, int index, out GameVec pos, out GameVec vel, out float lifeSpan, out int collisionId)
	{
		// The shuffled index replaces the caller's index and is used for spread and the collision
		// id alike.
		if (pgp.protoAbility.doOrderRandomization)
		{
			index = pgp.orderRandomization[index];
		}

		pos = pgp.A;
		vel = pgp.BAN * pgp.speed;
		lifeSpan = pgp.lifespan;

		if (pgp.protoAbility.doVelRandomization)
		{
			// velRandomization 0.2 scales the velocity by a factor between 0.9 and 1.1.
			vel = vel * (1.0 + (pgp.random.NextDouble() - 0.5) * pgp.protoAbility.velRandomization);
		}

		if (pgp.protoAbility.doTargetRandomization)
		{
			// The flight goal is displaced in a random direction by up to targetRandomization.
			// Velocity is then re-aimed at the displaced goal at the base speed, and lifespan is
			// recomputed from the new distance.
			GameVec goal = vel * pgp.lifespan;
			goal += GameVec.CreateRandomUnity().normalized * (float)(pgp.random.NextDouble()) * pgp.protoAbility.targetRandomization;

			vel = goal.normalized * pgp.speed;
			lifeSpan = goal.magnitude / pgp.speed;
		}

		switch (pgp.protoAbility.spread)
		{
			case ProtoAbility.SpreadPattern.None:
			default:
				break;
			case ProtoAbility.SpreadPattern.Alternating:
				// Even indices shift by half of spreadAmount to one side of the aim line and odd
				// indices by half to the other, so the spawn points are spreadAmount apart.
				float alternateOffset = pgp.protoAbility.spreadAmount / 2.0f * (index % 2 == 0 ? -1 : 1);
				GameVec offsetVector = pgp.BAN.RotatedCCW * alternateOffset;
				
				pos = pgp.A + offsetVector;
				break;
			case ProtoAbility.SpreadPattern.Cone:
				// Five projectiles over 40 degrees are placed 10 degrees apart, from -20 to +20. A
				// single projectile gets an offset of half the spread, which cancels out to a
				// delta of 0, straight ahead.
				float angle = pgp.protoAbility.numProjectiles > 1 ? pgp.protoAbility.spreadAmount / (pgp.protoAbility.numProjectiles - 1) : 0.0f; // Total arc / (numProj - 1)
				float thetaOffset = pgp.protoAbility.numProjectiles > 1 ? angle * index : pgp.protoAbility.spreadAmount / 2.0f;
				float thetaBeginDelta = pgp.protoAbility.spreadAmount / -2.0f + thetaOffset;

				if (pgp.protoAbility.thetaRandomization != 0.0f)
				{
					thetaBeginDelta += ((float)(pgp.random.NextDouble()) - 0.5f) * pgp.protoAbility.thetaRandomization;
				}

				vel.Rotate(thetaBeginDelta);
				break;
			case ProtoAbility.SpreadPattern.Circle:
				// Spreads evenly around the full circle: four projectiles go at 0, 90, 180 and 270
				// degrees.
				float baseTheta = 360.0f / pgp.protoAbility.numProjectiles; // 360 / numProj total
				float thetaBase = baseTheta * index;
				float thetaDelta = thetaBase;
				
				if (pgp.protoAbility.doThetaRandomization)
				{
					thetaDelta += (float)(pgp.random.NextDouble()) * pgp.protoAbility.thetaRandomization;
				}
				
				vel.Rotate(thetaDelta);
				break;
		}
		
		// The offset is measured from the source, so it replaces any Alternating spawn shift
		// rather than adding to it.
		if (pgp.protoAbility.doOffset)
		{
			GameVec offsetVector = pgp.BAN * pgp.protoAbility.offsetForward + pgp.BAN.RotatedCW * pgp.protoAbility.offsetRight;
			pos = pgp.A + offsetVector;
		}
		
		if (pgp.protoAbility.HasProperty(ProtoAbility.Properties.FireInFront))
		{
			pos = pos + pgp.BAN * pgp.protoProj.RadiusSoft;
		}

		bool projectilesShareHits = pgp.protoAbility.HasProperty(ProtoAbility.Properties.ProjectilesShareHits);
		// With shared hits every projectile in the action gets the same id. Otherwise the ability
		// handle and index make each projectile's id distinct.
		collisionId = KTHash.Combine(pgp.actionHandle, (projectilesShareHits ? 0 : pgp.abilityHandle), (projectilesShareHits ? 0 : index));
	}

	public static void DoRicochet(GameVec pos, GameVec vel, float radius, bool[,] grid, out GameVec pos2, out GameVec vel2)
	{
		int rows = grid.GetLength(0);
		int cols = grid.GetLength(1);

		pos2 = pos;
		vel2 = vel;

		// Positions are shifted by 0.5 so that cell i covers [i - 0.5, i + 0.5). The grid is
		// indexed [row = y, column = x], and cells outside the grid count as walls.
		float x0 = pos.x + 0.5f;
		float y0 = pos.y + 0.5f;
		float x0lef = x0 - radius;
		float x0rig = x0;
		float x0far = x0 + radius;
		float y0bot = y0 - radius;
		float y0top = y0;
		float y0hig = y0 + radius;

		int xlef = Mathf.FloorToInt(x0lef);
		int xrig = Mathf.FloorToInt(x0rig);
		int xfar = Mathf.FloorToInt(x0far);
		int ybot = Mathf.FloorToInt(y0bot);
		int ytop = Mathf.FloorToInt(y0top);
		int yhig = Mathf.FloorToInt(y0hig);

		// Clamping keeps the probe indices inside the grid, or pointing just outside it, so the
		// border checks treat the map edge as a wall.
		if (xrig < 0)
		{
			xlef = -1;
			xrig = 0;
			xfar = 0;
		}

		if (xrig >= cols)
		{
			xlef = cols - 1;
			xrig = cols - 1;
			xfar = cols;
		}

		if (ytop < 0)
		{
			ybot = -1;
			ytop = 0;
			yhig = 0;
		}

		if (ytop >= rows)
		{
			ybot = rows - 1;
			ytop = rows - 1;
			yhig = rows;
		}

		int hits = 0;

		// The sides are checked left, right, bottom, top, and at most one side is corrected. For
		// example, x 1.8 with radius 0.4 probes cell 1, where dx = 1 - 0.9 = 0.1 pushes x to 1.9,
		// and the x velocity is forced positive.
		if (xlef < 0 || grid[ytop, xlef])
		{
			float dx = 1.0f - MathUtils.Frac(x0lef);
			hits++;
			pos2 = pos2 + new GameVec(dx, 0.0f);
			vel2.x = Mathf.Abs(vel2.x);
		}
		else if (xfar >= cols || grid[ytop, xfar])
		{
			float dx = MathUtils.Frac(x0far);
			hits++;
			pos2 = pos2 - new GameVec(dx, 0.0f);
			vel2.x = -Mathf.Abs(vel2.x);
		}
		else if (ybot < 0 || grid[ybot, xrig])
		{
			float dy = 1.0f - MathUtils.Frac(y0bot);
			hits++;
			pos2 = pos2 + new GameVec(0.0f, dy);
			vel2.y = Mathf.Abs(vel2.y);
		}
		else if (yhig >= rows || grid[yhig, xrig])
		{
			float dy = MathUtils.Frac(y0hig);
			hits++;
			pos2 = pos2 - new GameVec(0.0f, dy);
			vel2.y = -Mathf.Abs(vel2.y);
		}


		// When no side overlaps, the diagonal neighbours are checked. The push goes along
		// whichever axis has the smaller penetration, and only that velocity component is
		// reflected.
		if (hits == 0)
		{
			if (grid[ybot, xlef])
			{
				float dx = 1.0f - MathUtils.Frac(x0lef);
				float dy = 1.0f - MathUtils.Frac(y0bot);
				if (dx < dy)
				{
					pos2 = pos2 + new GameVec(dx, 0.0f);
					vel2.x = Mathf.Abs(vel2.x);
				}
				else {
					pos2 = pos2 + new GameVec(0.0f, dy);
					vel2.y = Mathf.Abs(vel2.y);
				}
			}
			else if (grid[ybot, xfar])
			{
				float dx = MathUtils.Frac(x0far);
				float dy = 1.0f - MathUtils.Frac(y0bot);
				if (dx < dy)
				{
					pos2 = pos2 - new GameVec(dx, 0.0f);
					vel2.x = -Mathf.Abs(vel2.x);
				}
				else {
					pos2 = pos2 + new GameVec(0.0f, dy);
					vel2.y = Mathf.Abs(vel2.y);
				}
			}
			else if (grid[yhig, xlef])
			{
				float dx = 1.0f - MathUtils.Frac(x0lef);
				float dy = MathUtils.Frac(y0hig);
				if (dx < dy)
				{
					pos2 = pos2 + new GameVec(dx, 0.0f);
					vel2.x = Mathf.Abs(vel2.x);
				}
				else {
					pos2 = pos2 - new GameVec(0.0f, dy);
					vel2.y = -Mathf.Abs(vel2.y);
				}
			}
			else if (grid[yhig, xfar])
			{
				float dx = MathUtils.Frac(x0far);
				float dy = MathUtils.Frac(y0hig);
				if (dx < dy)
				{
					pos2 = pos2 - new GameVec(dx, 0.0f);
					vel2.x = -Mathf.Abs(vel2.x);
				}
				else {
					pos2 = pos2 - new GameVec(0.0f, dy);
					vel2.y = -Mathf.Abs(vel2.y);
				}
			}
		}
	}


	public static GameVec ProjectAimPos(GameVec A, GameVec B, GameVec BVel, ProtoAbility abilityData, float maxProjectTime = -1.0f)
	{
		// Predicts where a moving target B will be by extrapolating its velocity over an estimated
		// flight time.
		GameVec BA = B - A;
		float dist = BA.magnitude;
		float projectileTime = 1.0f;

		switch (abilityData.abilityType)
		{
			case ProtoAbility.AbilityType.FireProjectile:
				ProtoProjectile proj = abilityData.projectile.Data<ProtoProjectile>();

				if (proj.HasProperty(ProtoProjectile.Properties.FixedTravelTime))
				{
					if (proj.speed <= 0.0f)
					{
						proj.speed = 1.0f;
					}

					// The value stored in projectileTime is used as the divisor for dist. For a
					// plain projectile with speed 10 at distance 5, the lead time is 0.5 s. For
					// Charge abilities, chargeSpeed plays the same role.
					projectileTime = dist / proj.speed;
				}
				else if (proj.HasProperty(ProtoProjectile.Properties.ScalingTravelTime))
				{
					if (proj.speed <= 0.0f)
					{
						proj.speed = 1.0f;
					}

					projectileTime = dist / (proj.speed * Mathf.Lerp(0.25f, 1.0f, dist / proj.range));
				}
				else
				{
					projectileTime = proj.speed;
				}
				break;
			case ProtoAbility.AbilityType.Charge:
				projectileTime = abilityData.chargeSpeed;
				break;
		}

		float aimPositionTime = dist / projectileTime;

		// A positive maxProjectTime caps the lead, while the default of -1 leaves it unbounded.
		if (maxProjectTime > 0.0f && aimPositionTime > maxProjectTime)
		{
			aimPositionTime = maxProjectTime;
		}

		GameVec ballTarget = B + BVel * aimPositionTime;

		return ballTarget;
	}
}
