using System;

/// <summary>
/// How a button scales when pressed, released and clicked.
/// </summary>
[Serializable]
public class ProtoButtonAnimationParams : ProtoData
{
	public float pressedSpeed;
	public float unPressedSpeed;
	public float clickedSpeed;
	public float pressedMagnituge;
	public float clickedMagnitue;
	public ProtoDataRef protoCurvePressed;
	public ProtoDataRef protoCurveUnpressed;
	public ProtoDataRef protoCurveClicked;
}
