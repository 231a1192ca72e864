using System;
using System.Collections.Generic;

/// <summary>
/// A status effect on a character: its record, who applied it, and the time left on each stack.
/// </summary>
[Serializable]
public class StatusEffect : ICloneable
{
	public string protoEffectId;
	public int sourceMatchId;
	public List<float> stackDurations = new List<float>();

	public ProtoStatusEffect Data
	{
		get
		{
			return ProtoDatabase.Get<ProtoStatusEffect>(protoEffectId);
		}
	}

	public object Clone()
	{
		return new StatusEffect
		{
			protoEffectId = protoEffectId,
			sourceMatchId = sourceMatchId,
			stackDurations = new List<float>(stackDurations),
		};
	}
}
