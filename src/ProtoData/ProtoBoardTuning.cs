using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Board tuning: how much of a cell blocks a line of sight.
/// </summary>
[Serializable]
public class ProtoBoardTuning : ProtoData
{
	public float RaycastBlockThreshold;
}
