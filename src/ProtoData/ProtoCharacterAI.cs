using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI settings a bot plays a hero with.
/// </summary>
[Serializable]
public class ProtoCharacterAI : ProtoData
{
	/// <summary>
	/// The fraction of its ability's range a bot closes to before it stops walking.
	/// </summary>
	public float preferredRange = 0.8f;

	/// <summary>
	/// Seconds between a bot's shots, by AIManager.EDifficultyLevel.
	/// </summary>
	public float[] shotDelay = new float[0];
}
