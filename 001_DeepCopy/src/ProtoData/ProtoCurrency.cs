using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A currency (coins, gems, xp, trophies).
/// </summary>
[Serializable]
public class ProtoCurrency : ProtoData
{
	public ProtoDataRef name;
	public string audioTrigger;
}
