using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The table of ProtoCameraShake; ProtoGenData.cs has no library for it.
/// </summary>
public class ProtoCameraShakeLibrary : ProtoDataLibrary
{
	[SerializeField] public
		List<ProtoCameraShake> Data;

	public override IEnumerator<ProtoData> GetEnumerator()
	{
		return new ProtoDataEnumerator<ProtoCameraShake>(Data);
	}
}
