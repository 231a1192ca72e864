using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoAvailableChestList; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAvailableChestListLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAvailableChestList> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAvailableChestList>(Data);
	}
}
