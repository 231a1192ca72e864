using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hero's base stats.
/// </summary>
[Serializable]
public class ProtoCharacterStats : ProtoData
{
	public int health;
	public int ammo;
	public float ammoRegenRate;
	public float moveSpeed;
}
