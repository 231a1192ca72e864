/*
 * Holds one character's match state: health, ammo, position and velocity, per-index visibility,
 * and active stat buffs. Base stats come from GameCharacterData, which is built from proto data.
 * characterData must be set before InitializeHPAndAmmo or ApplyUpgrade runs, because both read it.
 * Write and Read pack and unpack a compact binary snapshot and must stay field-for-field in the
 * same order. Set and CopyCharacterStateInfo copy state between instances, and the buff queries
 * feed IsDisrupted, IsMovementForced and the targetable flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class VisibilityState : SerializedMap<int, CharacterState.Visibility>
{
}


[System.Serializable]
public class CharacterState : System.ICloneable
{
	public enum Visibility
	{
		Visible,
		Stealth,
		Invisible,

		_NUM,
		_INVALID,
	}

	public int matchId;
	public int team;
	public StatScalar hp;
	public float ammo;
	public float attackCooldownLeft;

	public GameVec pos;
	public GameVec vel;

	public GameVec velControl;
	public float velControlTime;
    /// <summary>
    /// Maps an int index to how this character appears at that index. Write and Read carry only
    /// indices 0 to 3.
    /// </summary>
    public VisibilityState visibility = new VisibilityState();
	public float radius;
	public float radiusSoft;
	public float radiusSoft2;

	public List<StatBuff> activeBuffs = new List<StatBuff>();

	[NonSerialized]
	public bool targetable = true;

    [NonSerialized]
    public List<StatusEffect> statusEffects = new List<StatusEffect>();

    [NonSerialized]
    public List<ProjectileState> projectileQueue = new List<ProjectileState>();

	[NonSerialized]
	public GameCharacterData characterData;

	public int liveProjectileCount = 0;

	[NonSerialized]
	public float lastCombatTime;

	[NonSerialized]
	public bool modifiedByTutorial;

	[NonSerialized]
	public bool isAiControlled = false;

	[NonSerialized]
	public AIManager.EDifficultyLevel difficultyLevel = AIManager.EDifficultyLevel.Normal;

	public Coord2 coord
	{
		get
		{
			return KTTransform.GameToCoord(pos);
		}
	}

	public void InitializeHPAndAmmo()
	{
		// Resets hp and ammo to their maxima. The three radii are scaled by the global hero scale,
		// so a proto radius of 0.5 with a scale of 1.2 gives 0.6.
		hp = characterData.maxHP;

		ammo = characterData.maxAmmo;

		radius = characterData.character.radius * ProtoSingleton<ProtoGameTuning>.inst.GlobalHeroScale;
		radiusSoft = characterData.character.radiusSoft * ProtoSingleton<ProtoGameTuning>.inst.GlobalHeroScale;
		radiusSoft2 = characterData.character.radiusSoft2 * ProtoSingleton<ProtoGameTuning>.inst.GlobalHeroScale;

		targetable = true;
	}

	public bool Alive
	{
		get
		{
			// Zero or negative hp counts as dead, so Dead is simply the negation.
			return hp > 0.0f;
		}
	}

	public bool Dead
	{
		get
		{
			return !Alive;
		}
	}

	public virtual bool HasHealRegen
	{
		get
		{
			return false;
		}
	}

	public virtual bool ChargesSuperOnHit
	{
		get
		{
			return false;
		}
	}

	public bool NeedsHealing
	{
		get
		{
			// Compares the integer values, so a fractional difference that rounds to the same
			// integer does not count as needing healing.
			return (hp.ValI != characterData.maxHP.ValI);
		}
	}

	public virtual HeroState Hero
	{
		get
		{
			return null;
		}
	}

	public virtual PlayerControl Control
	{
		get
		{
			return null;
		}
	}

	public static bool OnSameTeam(CharacterState cs1, CharacterState cs2)
	{
		return cs1.team == cs2.team;
	}

	public void AddStatBuff(StatBuff buff)
	{
		activeBuffs.Add(buff);
	}

	public bool HasStatBuff(ProtoStatusEffect.StatProperty.Stat stat)
	{
		bool hasBuff = false;

		// Stops at the first buff for the stat. Multiple buffs for the same stat are not counted.
		foreach (StatBuff buff in activeBuffs)
		{
			if (buff.stat == stat)
			{
				hasBuff = true;
				break;
			}
		}

		return hasBuff;
	}


	public void RemoveStatBuffs(StatusEffect statusEffect)
	{
		// Iterates backwards so RemoveAt does not shift buffs that have not been checked yet. A
		// buff is removed only when both the proto effect id and the source match id match, so the
		// same effect from another source stays.
		for (int i = activeBuffs.Count - 1; i >= 0; --i)
		{
			StatusEffect statBuff = activeBuffs[i].sourceEffect;

			if (statBuff.protoEffectId == statusEffect.protoEffectId && statBuff.sourceMatchId == statusEffect.sourceMatchId)
			{
				activeBuffs.RemoveAt(i);
			}
		}
	}

	public bool IsDisrupted
	{
		get
		{
			// Movement is treated as disrupted when the character is dead or has any
			// knockback-type or stun buff. IsMovementForced adds Root on top of this.
			return Dead || 
				HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Knockback) || 
				HasStatBuff(ProtoStatusEffect.StatProperty.Stat.KnockToSide) ||
				HasStatBuff(ProtoStatusEffect.StatProperty.Stat.KnockbackReverse) ||
				HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Stun);
		}
	}

	public virtual bool IsMovementForced()
	{
		return IsDisrupted || HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Root);
	}

	public void RefreshTargetable()
	{
		targetable = !HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Untargetable);
	}

	public virtual void RefreshCharacterData()
	{
	}

	public void ApplyUpgrade(PlayerAccountHero.UpgradeCategory category, int level)
	{
		// A perLevelScalar of 1.1 gives 0.1. For Health this becomes a 10 percent multMod, so
		// level 3 on 3000 base health adds 900 max HP. For attacks, level 3 adds 0.3 to the bonus.
		float perLevelMult = ProtoSingleton<ProtoMetagameTuning>.inst.perLevelScalar - 1.0f;

		switch (category)
		{
			case PlayerAccountHero.UpgradeCategory.Health:
				ProtoItem.BaseStatMod statMod = new ProtoItem.BaseStatMod(ProtoItem.BaseStatMod.Type.MaxHealth);
				statMod.multMod = perLevelMult * 100.0f;
				characterData.ApplyBaseStatMod(statMod, level);
				break;
			case PlayerAccountHero.UpgradeCategory.PrimaryAttack:
				characterData.primaryBonus += (level * perLevelMult);
				break;
			case PlayerAccountHero.UpgradeCategory.SuperAbility:
				characterData.superBonus += (level * perLevelMult);
				break;
		}
	}

	public virtual object Clone()
	{
		// The base class returns an empty instance. Copying of fields goes through
		// CopyCharacterStateInfo or Set.
		return new CharacterState();
	}

	protected void CopyCharacterStateInfo(CharacterState cs)
	{
		cs.hp = hp;
		cs.ammo = ammo;

		cs.pos = pos;
		cs.vel = vel;

		cs.velControl = velControl;

        // Visibility gets a fresh map filled by CopyInto, so the copy does not share the source's
        // map instance.
        cs.visibility = new VisibilityState();
        visibility.CopyInto(cs.visibility);

		// characterData is rebuilt from the proto character, so values changed by ApplyUpgrade
		// fall back to base stats in the copy. Only aiData is carried over explicitly.
		cs.characterData = new GameCharacterData(characterData.character);
		cs.characterData.aiData = characterData.aiData;

		cs.statusEffects = statusEffects.CopyList();
		cs.activeBuffs = activeBuffs.CopyList();
		cs.targetable = targetable;

		cs.projectileQueue = projectileQueue.CopyList();
	}

	public virtual void Set(CharacterState rhs)
	{
		hp = rhs.hp;
		ammo = rhs.ammo;
		attackCooldownLeft = rhs.attackCooldownLeft;

		pos = rhs.pos;
		vel = rhs.vel;

		velControl = rhs.velControl;
		radius = rhs.radius;
		radiusSoft = rhs.radiusSoft;
        visibility = new VisibilityState();
        rhs.visibility.CopyInto(visibility);

		// When rhs has no characterData, the existing characterData is kept.
		if (rhs.characterData != null)
		{
			characterData = new GameCharacterData(rhs.characterData.character);
		}

		targetable = rhs.targetable;

		// New list instances, so adding to or removing from either list leaves the other list
		// unaffected.
		activeBuffs = new List<StatBuff>(rhs.activeBuffs);
		projectileQueue = new List<ProjectileState>(rhs.projectileQueue);
	}

	/// <summary>
	/// effects, stacks and sources are parallel arrays indexed by i, and stacks and sources must be
	/// at least as long as effects. Each stack gets a duration of 1.0, and a stack count of 0
	/// yields an empty duration list.
	/// </summary>
	public void LoadStatusEffects(string[] effects, int[] stacks, int[] sources)
	{
        statusEffects.Clear();

		for (int i = 0; i < effects.Length; ++i)
		{
			List<float> stackDurations = new List<float>();
			for (int s = 0; s < stacks[i]; ++s)
			{
				stackDurations.Add(1.0f);
			}

            statusEffects.Add(new StatusEffect()
            {
                protoEffectId = effects[i],
                stackDurations = stackDurations,
                sourceMatchId = sources[i],
            });
		}
	}

	public virtual void Write(BinaryWriter writer)
	{
		pos.WriteFixed_Pos(writer);
		vel.WriteFixed_Vel(writer);

		// hp is truncated to 16 bits.
		ushort u16hp = (ushort)hp.Val;
		writer.Write(u16hp);

		// Ammo is sent in 1/64 steps within one byte: 2.5 becomes 160, and any value up to 255/64,
		// just under 4, fits.
		byte ammoInt = (byte)(ammo * 64.0f);
        writer.Write(ammoInt);

        // Each index uses two bits: the lower bit marks Stealth and the upper bit marks Visible.
        // Indices 0 Visible and 1 Stealth give the mask 2 | 4 = 6.
        int visBitmask = 0;
        int visBit = 1;

        for (int i = 0; i < 4 && i < visibility.Count; ++i)
        {
            Visibility vis = Visibility.Visible;
            visibility.TryGetValue(i, out vis);

            if (vis == Visibility.Stealth) visBitmask |= visBit;
            visBit <<= 1;
            if (vis == Visibility.Visible) visBitmask |= visBit;
            visBit <<= 1;
        }

        writer.Write((byte)visBitmask);
	}

	public virtual void Read(int matchId, BinaryReader reader)
	{
		this.matchId = matchId;

		// Read consumes bytes in exactly Write's order: position, velocity, hp, ammo, then the
		// visibility mask.
		pos.ReadFixed_Pos(reader);
		vel.ReadFixed_Vel(reader);
		// The control velocity is reset to the received velocity and timestamped with the current
		// match time, so GameStateManager must already hold a game state.
		velControl = vel;
		velControlTime = GameStateManager.inst.GameState.matchTime;

		ushort u16hp = reader.ReadUInt16();
		hp.Set(u16hp);

        byte ammoInt = reader.ReadByte();
        ammo = ammoInt / 64.0f;

        int visBitmask = reader.ReadByte();
        int visBit = 1;

        // Always fills all four indices. An index with neither bit set reads back as Invisible.
        for (int i = 0; i < 4; ++i)
        {
            Visibility vis = Visibility.Invisible;

            if ((visBitmask & visBit) == visBit) vis = Visibility.Stealth;
            visBit <<= 1;
            if ((visBitmask & visBit) == visBit) vis = Visibility.Visible;
            visBit <<= 1;
            
            visibility[i] = vis;
        }
	}


	public static CharacterState CreateRandom()
	{
		// Fills fields with random values within fixed ranges and sets visibility for indices 0
		// and 1 only.
		CharacterState cs = new CharacterState
		{
			matchId = UnityEngine.Random.Range(0, 128),
			team = UnityEngine.Random.Range(0, 2),
			hp = new StatScalar(UnityEngine.Random.Range(0.0f, 1000.0f)),
			ammo = UnityEngine.Random.Range(0.0f, 3.0f),
			attackCooldownLeft = UnityEngine.Random.Range(0.0f, 1.0f),
			pos = GameVec.CreateRandomPositive(),
			vel = GameVec.CreateRandomUnity(),
			velControl = GameVec.CreateRandomUnity()
		};

        for (int i = 0; i < 2; ++i)
        {
            cs.visibility[i] = (Visibility)UnityEngine.Random.Range((int)Visibility.Visible, (int)Visibility._NUM);
        }

		return cs;
	}
}

[Serializable]
public class GameCharacterData
{
	public ProtoCharacter character;
	public string skin;

	public StatScalar maxHP;
	public int maxAmmo;

	public ProtoAbility primaryAttack;
	public ProtoAbility superAbility;
	public ProtoAbility spawnAbility;

	public float primaryBonus;
	public float superBonus;

	public float moveSpeed;
	public float ammoRegenRate;

	public ProtoDataRef aiData;


    public const float healRegenDelay = 3.0f;
	public const float healRegenTickDelay = 1.0f;
	public const float healRegenTickPercent = 0.13f;

	public GameCharacterData()
	{
	}

	/// <summary>
	/// Pulls base stats and the primary and super abilities from the character's proto references.
	/// spawnAbility is set only when the ability set defines one and otherwise stays null.
	/// </summary>
	public GameCharacterData(ProtoCharacter baseCharacter)
	{
		character = baseCharacter;

		ProtoCharacterStats stats = character.statsId.Data<ProtoCharacterStats>();

		maxHP = new StatScalar(stats.health);
		maxAmmo = stats.ammo;

		moveSpeed = stats.moveSpeed;
		ammoRegenRate = stats.ammoRegenRate;

		ProtoCharacterAbilitySet abilitySet = character.abilitySetId.Data<ProtoCharacterAbilitySet>();
		primaryAttack = abilitySet.primary.Data<ProtoAbility>();
		superAbility = abilitySet.super.Data<ProtoAbility>();

		if (abilitySet.spawn.HasValue)
		{
			spawnAbility = abilitySet.spawn.Data<ProtoAbility>();
		}

		aiData = character.aiData;
	}

	public ProtoAbility GetAbilityData(bool isSuper)
	{
		return isSuper ? superAbility : primaryAttack;
	}

	public void ApplyBaseStatMod(ProtoItem.BaseStatMod statMod, int level)
	{
		// Percentage mods scale the proto base stat, not the current value, so repeated
		// applications stack linearly. For example, multMod 10 at level 2 on base speed 5 adds 1
		// each time.
		ProtoCharacterStats stats = character.statsId.Data<ProtoCharacterStats>();

		switch (statMod.stat)
		{
			case ProtoItem.BaseStatMod.Type.MaxHealth:
				// For HP and ammo, the flat part and the percentage part are each rounded to an
				// integer separately before being added.
				maxHP += new StatScalar(Mathf.RoundToInt(statMod.addMod * level));
				maxHP += new StatScalar(Mathf.RoundToInt(statMod.multMod / 100.0f * level * stats.health));
				break;
			case ProtoItem.BaseStatMod.Type.MaxAmmo:
				maxAmmo += Mathf.RoundToInt(statMod.addMod * level);
				maxAmmo += Mathf.RoundToInt(statMod.multMod / 100.0f * level * stats.ammo);
				break;
			case ProtoItem.BaseStatMod.Type.MoveSpeed:
				moveSpeed += statMod.addMod * level;
				moveSpeed += statMod.multMod / 100.0f * level * stats.moveSpeed;
				break;
			case ProtoItem.BaseStatMod.Type.AmmoRecharge:
				ammoRegenRate += statMod.addMod * level;
				ammoRegenRate += statMod.multMod / 100.0f * level * stats.ammoRegenRate;
				break;
			default:
				Debug.LogError("Couldn't apply base stats mod for stat " + statMod.stat + " !");
				break;
		}
	}
}
