using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Metagame tuning: account levels, coin and card costs and caps, match coins, chest cycle, guild limits. Tables indexed by rarity hold one entry per Rarity value.
/// </summary>
[Serializable]
public class ProtoMetagameTuning : ProtoData
{
	public int maxAccountLevel;
	public float perLevelScalar;
	public int[] accountLevelXpCaps = new int[0];
	public int maxHeroRank;
	public int[] maxUpgradeLevels = new int[0];
	public int[] baseLevels = new int[0];
	public int[] cardUpgradeCosts = new int[0];
	public int[] coinUpgradeCosts = new int[0];
	public int[] maxLevelCardCaps = new int[0];
	public int[] skinUnlockCardCaps = new int[0];
	public int[] coinsPerExtraCard = new int[0];
	public int[] gemsPerSkinCard = new int[0];
	public int coinsCap;
	public int gemsCap;
	public int coinsForWin;
	public int coinsForLoss;
	public int coinsForDraw;
	public int coinsForRankUp;
	public int[] smallFreeForAllCoins = new int[0];
	public int[] largeFreeForAllCoins = new int[0];
	public int[] smallCoinStackSizes = new int[0];
	public int[] mediumCoinStackSizes = new int[0];
	public int[] largeCoinStackSizes = new int[0];
	public int[] gemStackSizes = new int[0];
	public ProtoDataRef[] chestCycle = new ProtoDataRef[0];
	public ProtoDataRef[] awards = new ProtoDataRef[0];
	public int guildCreationCoinCost;
	public int guildCardRequestCooldownMinutes;
	public int[] guildCardDonationsMaxPerLevel_Daily = new int[0];

	public int GetMaxUpgradeLevel(Rarity rarity)
	{
		return maxUpgradeLevels[(int)rarity];
	}

	/// <summary>
	/// The level a card of this rarity starts at on the coin cost table.
	/// </summary>
	public int GetBaseLevel(Rarity rarity)
	{
		return baseLevels[(int)rarity];
	}

	/// <summary>
	/// Cards needed to reach upgrade level `level`.
	/// </summary>
	public int CardCostForUpgrade(int level, Rarity rarity)
	{
		return cardUpgradeCosts[level];
	}

	/// <summary>
	/// Coins needed to reach upgrade level `level`; rarer cards start further up the table.
	/// </summary>
	public int CoinCostForUpgrade(int level, Rarity rarity)
	{
		return coinUpgradeCosts[level + GetBaseLevel(rarity)];
	}
}
