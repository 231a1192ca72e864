using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;

[PlayerAccountData(true, false)]
public class PlayerAccountChestDrop
{
	public string reward;
	public int amount;	
	public ProtoChest.ChestDrop dropData;

	public PlayerAccountChestDrop()
	{
	}

	public string RewardId
	{
		// Removes every "_Card" occurrence, so "Hero_Card" becomes "Hero". reward must be
		// non-null.
		get { return reward.Replace("_Card", String.Empty); }
	}

	public override string ToString()
	{
		// dropData must be non-null here, since its type is read.
		return string.Format("[PlayerAccountChestDrop | Reward : {0} | Amount : {1} | Drop Type : {2} | ]", reward, amount, dropData.type);
	}
}



// This data structure will be returned by the ShopScreen.RefreshPage_Gifts method on the client. It will
// not persist to the PlayerAccount data structure on the client.
[PlayerAccountData(true, false)]
public class PlayerAccountShopCollection
{
	// Gifts
	public List<PlayerAccountShopGift>	currentGifts;
	public int							currentGiftIndex;
	public DateTime						nextGiftTimestamp;
	public DateTime						giftRefreshTimestamp;

	// Bounties
	public int							bountyCrateProgress;
	public bool							bountyCrateFirstWinAvailable;
	public DateTime	  					bountyCrateRefreshTimestamp;

	// Card Stacks
	public List<PlayerAccountShopCardStack>	currentCardStacks;
	public DateTime	  						cardStacksRefreshTimestamp;

	public List<string> recentlyOfferedHeroes;

	/// <summary>
	/// Every list starts null and every timestamp starts at default(DateTime) until the sender
	/// fills them.
	/// </summary>
	public PlayerAccountShopCollection() { }

}

// These classes will NOT directly persist to the PlayerAccount data structure for PlayerAccountShopCollection. They will only
// persist to the PlayerAccountShopCollection structure for an RPC return type.
// Why two duplicate sets of classes?
// Simply because PlayerAccountShopCollection is built from arrays and lists that have their data structure stored locally for different data
// sets. For gifts, we sample from two rotating lists, so we don't need to transmit those lists. In bounties and card stacks, all the data
// is sampled from a large array of probablities (with shop tuning weights) so those large, (potentially 1 million item long arrays) are not transmitted,
// and not tracked in the PlayerAccountShopCollection data structure.
[PlayerAccountData(true, false)]
public class PlayerAccountShopGift
{
	public string reward;
	public int amount;
	public int minutesToCollect; // Gifts collectables function differently, with a time and gift count requirement until you can collect it
	
	public PlayerAccountShopGift()
	{
	}
}

/// <summary>
/// One hero's card offer: maxToBuy caps purchases in one crate, and numPurchased counts those
/// already made.
/// </summary>
[PlayerAccountData(true, false)]
public class PlayerAccountShopCardStack
{
	public string reward;		// Hero Id 
	public int maxToBuy;		// Max amount that you can buy in one crate
	public int numPurchased;	// Amount you have currently purchased

	public PlayerAccountShopCardStack()
	{
	}

}
