using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

[Serializable]
[PlayerAccountData(true, true)]
public class PlayerAccountMatchHero
{
	// player Id used for faking elo. We have it set but don't actually 
	// use it anywhere (yet?) would be cool to deprecate
	public string playerId;
	// player Name - channel name, etc
	public string playerName;
	// player profile icon
	public string playerIcon;
	// hero Id (name of proto file)
	public string heroId;
	// hero skin (name of proto file)
	public string heroSkin;
	// player rank
	public int rank;
	public int playerLevel;	// I don't think we use this really
	public bool shortMatchmaking;		// should put this in the match setup data
	public bool disableBotTuning;
	public AIManager.EDifficultyLevel aiDifficulty;	// if not equal to EDifficultyLevel.Count, this will override per-hero level AI controller specified in the Stats and Tuning tab of the hero proto (note for match AI controller, we never use a helper / relay)

	public PlayerAccountMatchUpgradeMap upgrades;
	// Items, empty slots are skipped
	public List<PlayerAccountMatchItem> items;


	/// <summary>
	/// Defaults used when no account hero is given. aiDifficulty Count means no override.
	/// </summary>
	public PlayerAccountMatchHero()
	{
		heroId = "Commando"; // Hard coded value, so we should probably find a way to more robustly enforce match begin validation
		rank = 1;
		playerLevel = 1;

		upgrades = new PlayerAccountMatchUpgradeMap();
		items = new List<PlayerAccountMatchItem>();

		heroSkin = string.Empty;

		aiDifficulty = AIManager.EDifficultyLevel.Count;
	}

	public PlayerAccountMatchHero(string matchHeroId)
		:this()
	{
		heroId = matchHeroId;
		aiDifficulty = AIManager.EDifficultyLevel.Count;
	}
	
	// pa is the player the match hero is for
	public PlayerAccountMatchHero (PlayerAccountHero hero, PlayerAccount pa)
	{
		// This constructor does not chain to this(), so every field it needs is set here,
		// aiDifficulty included.
		this.playerId = pa.playerId; // not used yet, but could be useful on the server
		this.playerName = pa.playerName;
		this.heroId = hero.heroId;
		this.heroSkin = hero.activeSkin;
		this.rank = hero.rank;
		this.playerLevel = pa.accountLevel;
		this.upgrades = new PlayerAccountMatchUpgradeMap(hero.upgrades);
		this.items = new List<PlayerAccountMatchItem>();
		aiDifficulty = AIManager.EDifficultyLevel.Count;
		
		// Empty slots are skipped, so positions here need not match hero slots: slots [A, "", B]
		// give [A, B].
		foreach(string id in hero.items)
		{
			if (!string.IsNullOrEmpty(id))
			{
				items.Add(new PlayerAccountMatchItem(pa.GetItem(id)));
			}
		}

		// test experiment bucket
		PlayerAccountExperimentCollection experimentCollection = pa.experimentStore;
		PlayerAccountExperiment experiment = null;
		// Any bucket other than Control turns shortMatchmaking on, unlike
		// PlayerAccountExperimentCollection.Active, which requires Variation. A non-null store
		// must have a non-null experiments dictionary.
		if (experimentCollection != null && experimentCollection.experiments.TryGetValue("shorterMatchmaking", out experiment))
		{
			if (experiment.bucket != ExperimentBucket.Control)
			{
				this.shortMatchmaking = true;
			}
		}

		// Stored inverted: an account with bot tuning enabled gives false.
		this.disableBotTuning = !pa.enableBotTuning;
    }



	/// <summary>
	/// Same sum as PlayerAccountHero.GetHeroLevel, but missing categories count as 0. Only Health 3
	/// gives 4.
	/// </summary>
	public int GetChampionLevel()
	{
		int result = 1;
		if (upgrades.ContainsKey(PlayerAccountHero.UpgradeCategory.Health))
			result += upgrades[PlayerAccountHero.UpgradeCategory.Health];
		if (upgrades.ContainsKey(PlayerAccountHero.UpgradeCategory.PrimaryAttack))
			result += upgrades[PlayerAccountHero.UpgradeCategory.PrimaryAttack];
		if (upgrades.ContainsKey(PlayerAccountHero.UpgradeCategory.SuperAbility))
			result += upgrades[PlayerAccountHero.UpgradeCategory.SuperAbility];

		return result;
	}


	public override string ToString ()
	{
		// Null entries print as "Empty".
		string itemsString = string.Join(",", (new List<string>(items.Select(x => x != null ? string.Format("[{0},{1}]", x.itemId, x.level) : "Empty"))).ToArray());

		return string.Format("[PlayerAccountMatchHero {0} | Rank : {1} | Upgrades : {2} | Items : {3} | AIdifficulty : {4}]", heroId, rank, upgrades, itemsString, aiDifficulty);
	}
}

/// <summary>
/// A snapshot of an item's id and level taken when the match hero is built. Later level changes on
/// the PlayerAccountItem do not reach it.
/// </summary>
[Serializable]
[PlayerAccountData(true, false)]
public class PlayerAccountMatchItem
{
	
	// Redundant with player hero, but needed here in case of a proto mismatch / version mismatch
	public string	itemId;
	public int		level;

	
	public PlayerAccountMatchItem()
	{
		
	}
	
	public PlayerAccountMatchItem(string id, int lvl)
	{
		itemId = id;
		level = lvl;
	}

	public PlayerAccountMatchItem(PlayerAccountItem item)
		: this(item.itemId, item.level)
	{
		
	}
}

[Serializable]
[PlayerAccountData(true, false)]
public class PlayerAccountMatchUpgradeMap : SerializedMap<PlayerAccountHero.UpgradeCategory, int>
{
	public PlayerAccountMatchUpgradeMap()
	{
		
	}
	
	public PlayerAccountMatchUpgradeMap(IDictionary<PlayerAccountHero.UpgradeCategory, int> dictionary)
		: base(dictionary)
	{
		
	}
}
