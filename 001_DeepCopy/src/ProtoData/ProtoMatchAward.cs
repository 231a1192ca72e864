using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An award for a match, with the xp it gives.
/// </summary>
[Serializable]
public class ProtoMatchAward : ProtoData
{
	public int xp;
}
