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
	public HeroRank[] heroRanks = new HeroRank[0];
	public int guildCreationCoinCost;
	public int guildCardRequestCooldownMinutes;
	public int[] guildCardDonationsMaxPerLevel_Daily = new int[0];

	/// <summary>
	/// A hero's rank: the trophies it spans; reaching the top ranks the hero up.
	/// </summary>
	[Serializable]
	public class HeroRank
	{
		public IntRange trophyRange;
	}

	/// <summary>
	/// Ranks count from 0, as a new account hero starts (PlayerAccountHero); null outside the table.
	/// </summary>
	public HeroRank GetRankData(int rank)
	{
		return rank >= 0 && rank < heroRanks.Length ? heroRanks[rank] : null;
	}

	public static ProtoMetagameTuning inst
	{
		get { return ProtoSingleton<ProtoMetagameTuning>.inst; }
	}

	/// <summary>
	/// One drop of the chest: a drop type drawn by the chests's chances, then a stack of coins or
	/// gems of the chest's level, or one card of that rarity: of a hero available at the player's
	/// level, of a hero the player owns (duplicates), or of a skin of one. A card not among the
	/// drops so far is preferred; a card type with nothing to give falls back to small coins.
	/// </summary>
	public PlayerAccountChestDrop GetRandomDrop(ProtoChest chest, PlayerAccount account, List<PlayerAccountChestDrop> dropsSoFar)
	{
		float total = 0f;
		foreach (ProtoChest.ChestDrop d in chest.drops)
			total += d.chance;
		float roll = UnityEngine.Random.value * total;
		ProtoChest.ChestDrop drop = chest.drops[chest.drops.Length - 1];
		foreach (ProtoChest.ChestDrop d in chest.drops)
		{
			if (roll < d.chance)
			{
				drop = d;
				break;
			}
			roll -= d.chance;
		}
		int level;
		PlayerAccount.GetChestShared(new ProtoDataRef(chest.id), out level);
		List<string> cards = null;
		Rarity rarity = drop.type.GetRarity();
		switch (drop.type)
		{
			case ProtoChest.DropType.CoinsSmall:
				return StackDrop(drop, PlayerAccount.Coins.Id, smallCoinStackSizes, level);
			case ProtoChest.DropType.CoinsMedium:
				return StackDrop(drop, PlayerAccount.Coins.Id, mediumCoinStackSizes, level);
			case ProtoChest.DropType.CoinsLarge:
				return StackDrop(drop, PlayerAccount.Coins.Id, largeCoinStackSizes, level);
			case ProtoChest.DropType.Gems:
				return StackDrop(drop, PlayerAccount.Gems.Id, gemStackSizes, level);
			case ProtoChest.DropType.HeroCardDuplicateCommon:
			case ProtoChest.DropType.HeroCardDuplicateRare:
				cards = AvailableLoadoutHelper.AllDuplicateHeroIdsWithRarity(rarity, account);
				break;
			case ProtoChest.DropType.SkinCardCommon:
			case ProtoChest.DropType.SkinCardRare:
			case ProtoChest.DropType.SkinCardEpic:
			case ProtoChest.DropType.SkinCardLegendary:
				cards = AvailableLoadoutHelper.AllAvailableSkinIdsWithRarity(rarity, account.accountLevel, account);
				cards.RemoveAll(account.HasSkin);
				break;
			default:
				cards = AvailableLoadoutHelper.AllAvailableHeroIdsWithRarity(rarity, account.accountLevel);
				break;
		}
		if (cards.Count == 0)
			return StackDrop(drop, PlayerAccount.Coins.Id, smallCoinStackSizes, level);
		List<string> fresh = cards.FindAll(c => dropsSoFar == null || !dropsSoFar.Exists(d => d.reward == c + PlayerAccount.CardIdSuffix));
		List<string> from = fresh.Count > 0 ? fresh : cards;
		return new PlayerAccountChestDrop { reward = from[UnityEngine.Random.Range(0, from.Count)] + PlayerAccount.CardIdSuffix, amount = 1, dropData = drop };
	}

	private static PlayerAccountChestDrop StackDrop(ProtoChest.ChestDrop drop, string currency, int[] stackSizes, int level)
	{
		int amount = stackSizes.Length > 0 ? stackSizes[Mathf.Clamp(level, 0, stackSizes.Length - 1)] : 1;
		return new PlayerAccountChestDrop { reward = currency, amount = amount, dropData = drop };
	}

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
