using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Locale tuning.
/// </summary>
[Serializable]
public class ProtoLocaleTuning : ProtoData
{
}
