/*
 * Per-player progress for one hero: trophies, streak, uses, rank, upgrade level per category,
 * owned skins and equipped item ids. Upgrade costs come from metagame tuning, keyed on the next
 * level and the hero's rarity; they are cached per category on first access and recomputed for
 * every category after each Upgrade. GetMatchData turns this record into a match-time snapshot.
 * The parameterless constructor leaves upgrades and the lists null, while the id-taking one seeds
 * all three categories at 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[PlayerAccountData(true)]
public class PlayerAccountHero
{
	
	public string heroId;			// ProtoCharacter
	public string activeSkin;		// ProtoCosmetic
	public int trophies;
	public int streak;
	public int uses;
	public int rank;
	public Dictionary<UpgradeCategory, int> upgrades;
	public List<string> skins;	// ProtoCosmetic
	public List<string> items;	// ProtoItem

	// Costs data
	private Dictionary<UpgradeCategory, Dictionary<string, int>> _costsInCategory;

	#region Construction
	public PlayerAccountHero ()
	{
		
	}


	/// <summary>
	/// All three categories must be present: GetMinCategory, GetHeroLevel and the cost methods
	/// index upgrades directly and would throw KeyNotFoundException on a missing one.
	/// </summary>
	public PlayerAccountHero (string characterId)
	{
		heroId = characterId;
		activeSkin = string.Empty;
		trophies = 0;
		rank = 0;
		upgrades = new Dictionary<UpgradeCategory, int>();
		upgrades.Add(UpgradeCategory.Health, 0);
		upgrades.Add(UpgradeCategory.PrimaryAttack, 0);
		upgrades.Add(UpgradeCategory.SuperAbility, 0);
		skins = new List<string>();
		items = new List<string>();
	}
	#endregion
	
	public PlayerAccountMatchHero GetMatchData(PlayerAccount pa)
	{
		return new PlayerAccountMatchHero (this, pa);
	}

	public int GetItemEquipIndex()
	{
		//find first empty item slot
		int i = 0;
		// The loop stops at maxItems - 1, so the result is 0 to 3. Items ["a", "", "c"] give 1,
		// and ["a", "b"] give 2 because index 2 is past Count. If slots 0 to 2 are filled, 3 is
		// returned.
		for (; i < maxItems - 1; i++)
		{
			if (i >= items.Count || string.IsNullOrEmpty(items[i]))
			{
				break;
			}
		}
		
		return i;
	}

	//returns lowest category (will return health if hp, PA, SA are equal)
	public UpgradeCategory GetMinCategory()
	{
		UpgradeCategory lowCategory = UpgradeCategory.Health;
		// Strict comparisons keep the earlier category on ties: Health 2, PrimaryAttack 2,
		// SuperAbility 1 gives SuperAbility.
		if (upgrades[lowCategory] > upgrades[UpgradeCategory.PrimaryAttack])
			lowCategory = UpgradeCategory.PrimaryAttack;
		if (upgrades[lowCategory] > upgrades[UpgradeCategory.SuperAbility])
			lowCategory = UpgradeCategory.SuperAbility;
		return lowCategory;
	}

	//Get the player's level of this hero (1 + total upgrade levels)
	public int GetHeroLevel()
	{
		// Upgrade levels 2, 1 and 0 give hero level 4.
		int heroLevel = 1;
		heroLevel += upgrades[UpgradeCategory.Health];
		heroLevel += upgrades[UpgradeCategory.PrimaryAttack];
		heroLevel += upgrades[UpgradeCategory.SuperAbility];
		return heroLevel;
	}

	#region Upgrades

	// Costs properties
	private Dictionary<UpgradeCategory, Dictionary<string, int>> costsInCategory
	{
		get 
		{ 
			// The dictionary is assigned before UpdateUpgradeCostsInfo runs because that method
			// reads back through this property; in the other order it would recurse without end.
			if (_costsInCategory == null)
			{
				_costsInCategory = new Dictionary<UpgradeCategory, Dictionary<string, int>>();
				UpdateUpgradeCostsInfo();
			}
			return _costsInCategory; 
		}
	}


	[JsonIgnore]
	public ProtoCharacter data
	{
		get { return ProtoDatabase.Get<ProtoCharacter>(heroId); }
	}

	[JsonIgnore]
	public int maxItems
	{
		get { return 4; }
	}

	[JsonIgnore]
	public int maxUpgradeLevel
	{
		get { return ProtoSingleton<ProtoMetagameTuning>.inst.GetMaxUpgradeLevel(data.rarity); }
	}

	public enum UpgradeCategory
	{
		Health = 0,
		PrimaryAttack = 1,
		SuperAbility = 2,
	}



	// Get costs Dictionary<card Name, numNeeded>
	public Dictionary<string, int> GetUpgradeCosts(UpgradeCategory category)
	{
		return costsInCategory[category];
	}
		

	private void UpdateUpgradeCostsInfo()
	{
		UpdateUpgradeCostInfoForCategory(UpgradeCategory.Health);
		UpdateUpgradeCostInfoForCategory(UpgradeCategory.PrimaryAttack);
		UpdateUpgradeCostInfoForCategory(UpgradeCategory.SuperAbility);
	}




	private void UpdateUpgradeCostInfoForCategory(UpgradeCategory category)
	{
		// The existing inner dictionary is cleared and refilled, not replaced, so a dictionary
		// returned earlier by GetUpgradeCosts shows the new costs after an upgrade.
		if (!costsInCategory.ContainsKey(category))
			costsInCategory[category] = new Dictionary<string, int>();
		else
			costsInCategory[category].Clear();

		ProtoMetagameTuning tuner = ProtoSingleton<ProtoMetagameTuning>.inst;
		ProtoCharacter heroData = data;
		// Costs are for the next level: a category at level 2 asks tuning for level 3.
		int upgradeClicks = upgrades[category] + 1;

		int cardsCost = tuner.CardCostForUpgrade(upgradeClicks, heroData.rarity);
		int coinsCost = tuner.CoinCostForUpgrade(upgradeClicks, heroData.rarity);

		// Each category holds two entries: the hero's card id mapped to the card count, and the
		// coins key mapped to the coin count.
		costsInCategory[category].Add(heroData.GetCardId(), cardsCost);
		costsInCategory[category].Add(PlayerAccount.Coins, coinsCost);
	}

	public void Upgrade(UpgradeCategory category)
	{
		upgrades[category] += 1;
		// All three categories are recomputed, not only the one that was raised.
		UpdateUpgradeCostsInfo();
	}

	public int GetCardsNeededToMax()
	{
		int numCards = GetCardsNeededToMax(UpgradeCategory.Health);
		numCards += GetCardsNeededToMax(UpgradeCategory.PrimaryAttack);
		numCards += GetCardsNeededToMax(UpgradeCategory.SuperAbility);
		return numCards;
	}

	private int GetCardsNeededToMax(UpgradeCategory category)
	{
		int numCardsForCategory = 0;
		ProtoCharacter heroData = data;
		int upgradeClicks = upgrades[category];
		// Adds the card cost of each level above the current one up to the rarity's maximum. At
		// level 3 with maximum 5, the costs for levels 4 and 5 are summed; at or above the maximum
		// the result is 0.
		while(upgradeClicks < ProtoSingleton<ProtoMetagameTuning>.inst.GetMaxUpgradeLevel(heroData.rarity))
		{
			upgradeClicks += 1;
			numCardsForCategory += ProtoSingleton<ProtoMetagameTuning>.inst.CardCostForUpgrade(upgradeClicks, heroData.rarity);
		}
		return numCardsForCategory;
	}


	#endregion

	#region Output
	public override string ToString()
	{
		return string.Format("[PlayerAccountHero {0} | Medals {1} | Rank {2}]", heroId, trophies, rank);
	}

	public string GetCardId()
	{
		ProtoCharacter heroProto = ProtoDatabase.Get<ProtoCharacter>(this.heroId);
		
		// This path checks the proto lookup and logs, returning null; the data property does no
		// such check.
		if (heroProto == null)
		{
			Log.Error("Failed to get hero " + heroId);
			return null;
		}
		
		return heroProto.GetCardId();
	}

	#endregion
}
