using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A status effect: the stats it changes and the triggers it fires on.
/// </summary>
[Serializable]
public class ProtoStatusEffect : ProtoData
{
	/// <summary>
	/// When an effect fires (the Resolver asks ResolverTriggerHelper for the effects to fire).
	/// </summary>
	public enum EffectTrigger
	{
		OnApply,
	}

	[Serializable]
	public class StatProperty
	{
		public enum Stat
		{
			MoveSpeed,
			Knockback,
			KnockToSide,
			KnockbackReverse,
			Stun,
			Root,
			Disarm,
			Untargetable,
			IgnoreTerrain,
		}

		public Stat stat;
		public float addMod;
		public float multMod;
	}

	[Serializable]
	public class EffectTriggerRef
	{
		public EffectTrigger trigger;
	}

	/// <summary>
	/// Seconds each stack lasts.
	/// </summary>
	public float duration;
	public ProtoDataRef viewData;
	public List<StatProperty> statProperties = new List<StatProperty>();
	public List<EffectTriggerRef> triggers = new List<EffectTriggerRef>();
}
