using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The single-record table of ProtoAvailableHeroList; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAvailableHeroListLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAvailableHeroList> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAvailableHeroList>(Data);
	}
}
