using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item a hero carries, with the stat changes it gives.
/// </summary>
[Serializable]
public class ProtoItem : ProtoData
{
	[Serializable]
	public class BaseStatMod
	{
		public enum Type
		{
			MaxHealth,
			MaxAmmo,
			AmmoRecharge,
			MoveSpeed,
		}

		public Type stat;
		public float addMod;
		public float multMod;

		public BaseStatMod(Type stat)
		{
			this.stat = stat;
		}
	}

	public Rarity rarity;

	public string GetCardId()
	{
		return id + "_Card"; // PlayerAccount.CardIdSuffix
	}
}
