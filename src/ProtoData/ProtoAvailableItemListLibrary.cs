using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoAvailableItemList; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAvailableItemListLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAvailableItemList> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAvailableItemList>(Data);
	}
}
