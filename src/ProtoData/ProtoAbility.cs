/*
 * Holds the tuning of one ability as serialized fields, with enums that name its kind, flags,
 * targeting mode, spread and AI aiming style. Other code reads these fields, and the only logic
 * here is HasProperty, which checks the flag list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An ability: what it fires or does, how it spreads and randomizes its projectiles, and how it is aimed and drawn.
/// </summary>
[Serializable]
public class ProtoAbility : ProtoData
{
	public enum AbilityType
	{
		FireProjectile,
		Charge,
	}

	public enum Properties
	{
		StopsAtTargetPosition,
		FireInFront,
		ProjectilesShareHits,
	}

	public enum ETargettingMode
	{
		Point,
		Ray,
	}

	public enum SpreadPattern
	{
		None,
		Cone,
		Circle,
		Alternating,
	}

	public enum AITargeting
	{
		Default,
		AimAwayFromTargetsWhenMultipleInRange,
	}

	[Serializable]
	public class ChainedAbility
	{
		public ProtoDataRef abilityId;
	}

	public AbilityType abilityType;
	/// <summary>
	/// Flags are kept as a list rather than separate bools, so their order does not matter and a
	/// repeated flag changes nothing for HasProperty.
	/// </summary>
	public List<Properties> properties = new List<Properties>();
	public ProtoDataRef projectile;
	/// <summary>
	/// Starts at 1 rather than zero in a newly created record.
	/// </summary>
	public int numProjectiles = 1;
	public SpreadPattern spread;
	public float spreadAmount;
	public bool doOrderRandomization;
	public bool doTargetRandomization;
	public float targetRandomization;
	public bool doThetaRandomization;
	public float thetaRandomization;
	public bool doVelRandomization;
	public float velRandomization;
	public bool doOffset;
	public float offsetForward;
	public float offsetRight;
	public List<StatusAffector> onUseEffects = new List<StatusAffector>();
	public float chargeSpeed;
	public float chargeRange;
	/// <summary>
	/// Each entry only wraps a reference to another ability record.
	/// </summary>
	public List<ChainedAbility> chainedAbilities = new List<ChainedAbility>();
	public ETargettingMode TargettingMode;
	public float TargettingRange;
	public AITargeting aiTargetingStyle;
	public float OverlayRange;
	public float OverlayDrawRadius;
	public float OverlayDrawRadius2;
	public float OverlayCollisionRadius;
	public ProtoDataRef Draw;
	public float LookDuration;
	public bool FullLook;
	public string AnimationTrigger;
	public string AudioTrigger;

	public bool HasProperty(Properties property)
	{
		// A linear Contains scan, so an empty list gives false.
		return properties.Contains(property);
	}
}
