using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoAvailableIAPList; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAvailableIAPListLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAvailableIAPList> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAvailableIAPList>(Data);
	}
}
