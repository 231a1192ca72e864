using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named response curve.
/// </summary>
[Serializable]
public class ProtoCurve : ProtoData
{
	public AnimationCurve curve = new AnimationCurve();

	public float Evaluate(float time)
	{
		return curve.Evaluate(time);
	}
}
