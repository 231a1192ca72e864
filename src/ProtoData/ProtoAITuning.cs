using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bot tuning: the names bots are given.
/// </summary>
[Serializable]
public class ProtoAITuning : ProtoData
{
	public string[] fancyNames = new string[0];

	public string GetFancyName()
	{
		return fancyNames[UnityEngine.Random.Range(0, fancyNames.Length)];
	}
}
