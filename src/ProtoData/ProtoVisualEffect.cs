using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A visual effect.
/// </summary>
[Serializable]
public class ProtoVisualEffect : ProtoData
{
}
