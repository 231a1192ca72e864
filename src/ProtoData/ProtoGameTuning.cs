using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Match-wide tuning: hero scale, reward and disconnect times of idle players, the move joystick response.
/// </summary>
[Serializable]
public class ProtoGameTuning : ProtoData
{
	public float GlobalHeroScale = 1f;
	public float EnableRewardsTime;
	public float DisableRewardsTime;
	public float DisconnectTime;
	public AnimationCurve MoveJoystickCurve = new AnimationCurve();
}
