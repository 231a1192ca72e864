using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The table of ProtoButtonAnimationParams; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoButtonAnimationParamsLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoButtonAnimationParams> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoButtonAnimationParams>(Data);
	}
}
