using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera tuning.
/// </summary>
[Serializable]
public class ProtoCameraTuning : ProtoData
{
}
