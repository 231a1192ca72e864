using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wobble of a Perlin projectile.
/// </summary>
[Serializable]
public class ProtoPerlinCurve : ProtoData
{
	public Vector2 amplitude = Vector2.one;
	public float frequency = 2f;
}
