using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-app purchases on offer.
/// </summary>
[Serializable]
public class ProtoAvailableIAPList : ProtoData
{
	public ProtoDataRef[] availablePurchases = new ProtoDataRef[0];
}
