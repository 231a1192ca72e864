using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The overlay shape of an ability and how it is drawn.
/// </summary>
[Serializable]
public class ProtoDrawGroup : ProtoData
{
	public enum EShapeType
	{
		Circle,
		Cone,
		Line,
		Line_Circle,
		Line_Ricochet,
		Lobbed_Circle,
		Charge,
		Charge_Line,
		Barrier,
	}

	public EShapeType Shape;
	public ProtoDataRef Draw;
	public ProtoDataRef DrawNegative;
}
