using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoAITuning; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAITuningLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAITuning> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAITuning>(Data);
	}
}
