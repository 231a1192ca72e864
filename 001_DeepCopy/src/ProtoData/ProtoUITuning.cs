using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hero plate bar tuning.
/// </summary>
[Serializable]
public class ProtoUITuning : ProtoData
{
	public float HPBarTrailingHoldTime;
	public float HPBarTrailingAdjustSpeed;
	public float APBarTrailingHoldTime;
	public float APBarTrailingAdjustSpeed;
}
