using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A camera shake.
/// </summary>
[Serializable]
public class ProtoCameraShake : ProtoData
{
	public float magnitude;
	public bool worldSpace;
	public Vector3 worldSpaceVector;
}
