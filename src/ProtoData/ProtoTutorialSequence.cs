using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tutorial sequence and the sequences that must finish before it runs.
/// </summary>
[Serializable]
public class ProtoTutorialSequence : ProtoData
{
	public ProtoDataRef[] requiredSequencesToRun = new ProtoDataRef[0];
	/// <summary>
	/// The phase prefabs, run in this order.
	/// </summary>
	public AssetManagerRef[] phases = new AssetManagerRef[0];
}
