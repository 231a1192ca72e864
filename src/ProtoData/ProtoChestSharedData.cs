using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the chests of one kind share at every level.
/// </summary>
[Serializable]
public class ProtoChestSharedData : ProtoData
{
	public ProtoDataRef name;
	public int totalDrops;
	public int grantedDrops;
	public int minutesToUnlock;
	public ProtoDataRef unlockNotification;
	public Color glowColor;
	public AssetManagerRef iconRef = new AssetManagerRef();
	public AssetManagerRef storefrontEffectPrefab = new AssetManagerRef();
}
