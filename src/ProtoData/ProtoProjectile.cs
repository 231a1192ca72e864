/*
 * Serializable tuning for one projectile kind: travel type, flags, damage, on-hit status effects,
 * reach, size, curve references, audio and view; HasProperty searches the flag list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A projectile: how it travels, how far and fast, and how big it is.
/// </summary>
[Serializable]
public class ProtoProjectile : ProtoData
{
	public enum Type
	{
		Basic,
		/// <summary>
		/// The Resolver gives a lobbed shot no hits in flight; when its time runs out it hits every
		/// hero within its radius.
		/// </summary>
		Lobbed,
		Perlin,
		Beam,
		Pickup,
	}

	public enum Properties
	{
		FixedTravelTime,
		ScalingTravelTime,
		RicochetOffTerrain,
		SeekNearestEnemy,
		ShakeOnCreate,
		ShakeOnImpact,
	}

	public Type type;
	public List<Properties> properties = new List<Properties>();
	public int damage;
	public List<StatusAffector> onHitEffects = new List<StatusAffector>();
	public float range;
	public float speed;
	public float fuseTime;
	public float radius;
	public float RadiusSoft;
	/// <summary>
	/// When set, the Resolver skips the cell check, so walls don't stop the shot.
	/// </summary>
	public bool PenetratesTerrain;
	public ProtoDataRef lobCurve;
	public ProtoDataRef perlinCurve;
	public string audioLoop;
	public float audioLoopTTL;
	public AssetManagerRef viewPrefab = new AssetManagerRef();
	public List<IXTADOR.ProjectileEffectDescr> Effects = new List<IXTADOR.ProjectileEffectDescr>();

	public bool HasProperty(Properties property)
	{
		return properties.Contains(property);
	}
}
