using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chests on offer, one per kind and level. A chest's id is its kind's id, an underscore and its level.
/// </summary>
[Serializable]
public class ProtoAvailableChestList : ProtoData
{
	public ProtoDataRef[] chests = new ProtoDataRef[0];

	public static ProtoAvailableChestList inst
	{
		get { return ProtoSingleton<ProtoAvailableChestList>.inst; }
	}

	/// <summary>
	/// The listed chest of this kind at this level, else at the highest listed level below it; null
	/// when there is none.
	/// </summary>
	public ProtoChest GetChestWithLevel(ProtoChestSharedData chestShared, int level)
	{
		for (int l = level; l > 0; l--)
		{
			string chestId = chestShared.id + "_" + l;
			if (Array.Exists(chests, chest => chest.Id == chestId))
			{
				return ProtoDatabase.Get<ProtoChest>(chestId);
			}
		}
		return null;
	}
}
