/*
 * A chest record at one level: drop entries pair a DropType with a chance, guaranteed drops pair
 * one with a count range, and chestShared points to what every level of the kind shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A chest at one level: what it drops and what it costs.
/// </summary>
[Serializable]
public class ProtoChest : ProtoData
{
	public enum DropType
	{
		CoinsSmall,
		CoinsMedium,
		CoinsLarge,
		Gems,
		HeroCardCommon,
		HeroCardRare,
		HeroCardEpic,
		HeroCardLegendary,
		HeroCardDuplicateCommon,
		HeroCardDuplicateRare,
		SkinCardCommon,
		SkinCardRare,
		SkinCardEpic,
		SkinCardLegendary,
	}

	[Serializable]
	public class ChestDrop
	{
		public DropType type;
		public float chance;
	}

	[Serializable]
	public class GuaranteedDrop
	{
		public DropType type;
		public IntRange count;
	}

	public ProtoDataRef chestShared;
	public ChestDrop[] drops = new ChestDrop[0];
	/// <summary>
	/// The price of the chest in premium currency.
	/// </summary>
	public int premiumCost;
}
