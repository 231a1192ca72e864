using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A currency (coins, gems, xp, trophies).
/// </summary>
[Serializable]
public class ProtoCurrency : ProtoData, IProtoChestDrop
{
	public ProtoDataRef name;
	public AssetManagerRef iconRef;
	public AssetManagerRef chestDropRef;
	public string audioTrigger;

	public AssetManagerRef chestDropIcon { get { return chestDropRef; } }
}
