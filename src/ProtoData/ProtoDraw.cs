/*
 * Describes how an overlay shape is drawn as a list of sections, each of which sets its own
 * drawing type, corner style, stroke, stride mode, colour reference, material and texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How an overlay shape is stroked and filled, section by section.
/// </summary>
[Serializable]
public class ProtoDraw : ProtoData
{
	[Serializable]
	public class Section
	{
		public enum EType
		{
			PathSimple,
			PathInterior,
			PathExterior,
			FillCentered,
			FillQuads,
			FillQuadList,
			FillSweep,
		}

		public enum ECorner
		{
			Flush,
			Cut,
			Join,
			Rounded1,
			Rounded2,
		}

		public enum EXStrideMode
		{
			Zero,
			Continual,
			Ceil,
			FixedLoops,
		}

		public EType type;
		public ECorner corner;
		public float strokeWidth;
		public bool dotAdjustStrokeWidth;
		public float xStride;
		public EXStrideMode xStrideMode;
		/// <summary>
		/// Starts at 1 rather than zero in a newly created section.
		/// </summary>
		public float amountSolid = 1f;
		public ProtoDataRef colorRef;
		public Material material;
		public Texture texture;
	}

	public List<Section> Sections = new List<Section>();
}
