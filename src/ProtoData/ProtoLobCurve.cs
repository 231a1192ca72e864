/*
 * Describes a lobbed arc as keys of progress with height and pitch offsets, plus three overall
 * height settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The arc of a lobbed projectile.
/// </summary>
[Serializable]
public class ProtoLobCurve : ProtoData
{
	[Serializable]
	public class LobKey
	{
		public float Progress;
		public float HeightOffsetAdjusted;
		public float PitchOffset;
	}

	/// <summary>
	/// Starts as an empty array, not null.
	/// </summary>
	public LobKey[] Keys = new LobKey[0];
	public float HeightOffsetRaw;
	public float HeightOffsetAdjustedCoef;
	public float HeightOffsetAdjustedPow;
}
