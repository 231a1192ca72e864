using System;

/// <summary>
/// One stat change of an active status effect: addMod is added to the stat, multMod is a percent.
/// </summary>
[Serializable]
public class StatBuff : ICloneable
{
	public ProtoStatusEffect.StatProperty.Stat stat;
	public float addMod;
	public float multMod;
	public StatusEffect sourceEffect;

	/// <summary>
	/// Whether this buff changes the given stat. The characters, ability and prediction flag are
	/// passed for buffs that depend on them; none of the current ones do.
	/// </summary>
	public bool CheckMod(ProtoStatusEffect.StatProperty.Stat stat, CharacterState source, CharacterState target, string abilityId, bool isPrediction)
	{
		return this.stat == stat;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}
}
