using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named colour. Rarity colours have the ids Rarity_<rarity>.
/// </summary>
[Serializable]
public class ProtoColor : ProtoData
{
	public Color color;

	public static Color GetRarityColor(Rarity rarity)
	{
		return new ProtoDataRef("Rarity_" + rarity).Data<ProtoColor>().color;
	}
}
