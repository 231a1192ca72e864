using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A shop offer: what it costs and what it gives, both by inventory id.
/// </summary>
[Serializable]
public class ProtoShopTransaction : ProtoData
{
	[Serializable]
	public class ItemAmount
	{
		public ProtoDataRef item;
		public int amount;
	}

	public ProtoDataRef name;
	public AssetManagerRef icon = new AssetManagerRef();
	public AssetManagerRef storefrontEffectPrefab = new AssetManagerRef();
	public ItemAmount[] requirements = new ItemAmount[0];
	public ItemAmount[] awards = new ItemAmount[0];

	public Dictionary<string, int> GetCostsDictionary()
	{
		return ToDictionary(requirements);
	}

	public Dictionary<string, int> GetAwardsDictionary()
	{
		return ToDictionary(awards);
	}

	/// <summary>
	/// Amounts of the same id are added together.
	/// </summary>
	private static Dictionary<string, int> ToDictionary(ItemAmount[] amounts)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (ItemAmount entry in amounts)
		{
			int amount;
			dictionary.TryGetValue(entry.item.Id, out amount);
			dictionary[entry.item.Id] = amount + entry.amount;
		}
		return dictionary;
	}
}
