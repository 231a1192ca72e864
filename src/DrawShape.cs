using UnityEngine;

/// <summary>
/// One overlay shape in world space. A is the anchor (centre, or start of a line); B is the offset
/// from A to the line's end. Circles and cones use the radii; cones are centred on Theta and
/// ThetaWidth wide (radians). Custom shapes fill path themselves.
/// </summary>
public class DrawShape
{
	public enum EType
	{
		RectLine,
		Circle,
		Cone,
		LobbedArc,
		Custom,
	}

	public EType Type;
	public EDrawTag Tag;
	public Vector3 A;
	public Vector3 B;
	public float Width;
	public float InnerRadius;
	public float OuterRadius;
	public float Theta;
	public float ThetaWidth;
	public int ThetaResolution = 32;

	public DrawPath path = new DrawPath();

	/// <summary>
	/// Resets the shape for this frame's use as the given type.
	/// </summary>
	public void Begin(EType type, EDrawTag tag)
	{
		Type = type;
		Tag = tag;
		A = Vector3.zero;
		B = Vector3.zero;
		Width = 0.0f;
		InnerRadius = 0.0f;
		OuterRadius = 0.0f;
		Theta = 0.0f;
		ThetaWidth = 0.0f;
		ThetaResolution = 32;
	}
}
