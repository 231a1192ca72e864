/*
 * Holds a single float coefficient for input tuning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Input tuning.
/// </summary>
[Serializable]
public class ProtoInteractionTuning : ProtoData
{
	public float LocalFootOverlayMoveJoystickCoef;
}
