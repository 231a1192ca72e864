using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoAvailableTutorialList; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAvailableTutorialListLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAvailableTutorialList> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAvailableTutorialList>(Data);
	}
}
