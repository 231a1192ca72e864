using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Default settings of the game modes that take options.
/// </summary>
[Serializable]
public class ProtoGameModeDataTuning : ProtoData
{
	[Serializable]
	public class BlastAndGrabTuning
	{
		public float gemSpawnTime;
		public float winCountdownTime;
		public float gemsToWin;

		/// <summary>
		/// The options in the order a Blast and Grab mode reads them.
		/// </summary>
		public float[] DefaultOptions()
		{
			return new float[] { gemSpawnTime, winCountdownTime, gemsToWin };
		}
	}

	public BlastAndGrabTuning blastAndGrabTuningSet = new BlastAndGrabTuning();
}
