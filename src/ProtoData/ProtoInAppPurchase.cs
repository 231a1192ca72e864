using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An in-app purchase and what it grants.
/// </summary>
[Serializable]
public class ProtoInAppPurchase : ProtoData
{
	public IAPGrant[] grants = new IAPGrant[0];
	public AssetManagerRef icon = new AssetManagerRef();
	public AssetManagerRef storefrontEffectPrefab = new AssetManagerRef();
}
