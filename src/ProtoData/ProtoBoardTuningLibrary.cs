using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoBoardTuning; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoBoardTuningLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoBoardTuning> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoBoardTuning>(Data);
	}
}
