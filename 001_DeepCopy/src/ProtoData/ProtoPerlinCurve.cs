using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wobble of a Perlin projectile.
/// </summary>
[Serializable]
public class ProtoPerlinCurve : ProtoData
{
}
