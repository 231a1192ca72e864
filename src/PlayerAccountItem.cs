/*
 * An owned item with its level, which starts at 1 when created from an id. Upgrade costs are read
 * from the tuning cost tables at the next level.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
[PlayerAccountData(true)]
public class PlayerAccountItem
{
	
	public string	itemId; // proto data
	public int		level;

	#region Construction
	public PlayerAccountItem()
	{
	}

	public PlayerAccountItem(string id)
	{
		this.itemId = id;
		level = 1;
	}
	#endregion

	#region Upgrades
	
	// Get costs Dictionary<card Name, numNeeded>
	public Dictionary<string, int> GetUpgradeCosts()
	{
		Dictionary<string, int> costsDictionary = new Dictionary<string, int>();

		ProtoMetagameTuning tuner = ProtoSingleton<ProtoMetagameTuning>.inst;
		ProtoItem itemData = ProtoDatabase.Get<ProtoItem>(itemId);

		int levelForCosts = level;
		// Coin costs are shifted by a base level that depends on rarity, while card costs use the
		// raw level. At level 2 with base level 3, cards read index 3 and coins read index 6.
		int levelForCoinsCosts = level + tuner.GetBaseLevel(itemData.rarity); // Handle case of blue vs green

		int cardsCost = tuner.cardUpgradeCosts[levelForCosts + 1];
		int coinsCost = tuner.coinUpgradeCosts[levelForCoinsCosts + 1];

		costsDictionary.Add(itemData.GetCardId(), cardsCost);
		costsDictionary.Add(PlayerAccount.Coins, coinsCost);

		return costsDictionary;
	}
	
	public void Upgrade()
	{
		level += 1;
	}

	#endregion
	
	#region Output
	public override string ToString()
	{
		return string.Format("[PlayerAccountItem {0} | Level {1}]", itemId, level);
	}

	public string GetCardId()
	{
		return ProtoDatabase.Get<ProtoItem>(this.itemId).GetCardId();
	}

	#endregion
}
