using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An in-app purchase and what it grants.
/// </summary>
[Serializable]
public class ProtoInAppPurchase : ProtoData
{
	public ProtoShopTransaction.ItemAmount[] grants = new ProtoShopTransaction.ItemAmount[0];
}
