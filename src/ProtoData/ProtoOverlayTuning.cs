using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Board overlay tuning.
/// </summary>
[Serializable]
public class ProtoOverlayTuning : ProtoData
{
}
