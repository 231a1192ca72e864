using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The table of ProtoAbility; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoAbilityLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoAbility> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoAbility>(Data);
	}
}
