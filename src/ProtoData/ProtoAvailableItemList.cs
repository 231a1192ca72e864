using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The items a player can have and from which account level.
/// </summary>
[Serializable]
public class ProtoAvailableItemList : ProtoData
{
	[Serializable]
	public class ItemAvailability
	{
		public ProtoDataRef item;
		public bool Available;
		public int lockLevel;
		public LoadoutAvailability availability;
	}

	public List<ItemAvailability> itemList = new List<ItemAvailability>();
}
