/*
 * Maps val from [X0,X1] to the curve's input, optionally wrapping, then scales the output to
 * [Y0,Y1]; with X0=0, X1=10 and val=5 the curve is evaluated at 0.5.
 */
using UnityEngine;

[System.Serializable]
public class KTCurve
{
	public AnimationCurve curve = new AnimationCurve( new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f) );

	public bool WrapX = false;
	public float X0 = 0.0f;
	public float Y0 = 0.0f;
	public float X1 = 1.0f;
	public float Y1 = 1.0f;

	public float Eval(float val)  
	{
		float x = ( val - X0 ) / (X1-X0);

		if( WrapX )
			x %= 1.0f;
		
		float cy = curve.Evaluate( x );		
		return cy * (Y1-Y0) + Y0;
	}
}
