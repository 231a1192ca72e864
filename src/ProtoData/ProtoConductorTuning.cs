using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Match conductor tuning.
/// </summary>
[Serializable]
public class ProtoConductorTuning : ProtoData
{
}
