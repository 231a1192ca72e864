/*
 * Stores one active ControlMode, whose type picks one of eight control schemes and whose prefixed
 * fields hold the settings named for those schemes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The control modes and the one in use.
/// </summary>
[Serializable]
public class ProtoControlModeTuning : ProtoData
{
	public enum ControlModeType
	{
		AutoAimLeft,
		AutoAimRight,
		DualJoystickLeft,
		DualJoystickRight,
		AutoAimJoystickHybridLeft,
		AutoAimJoystickHybridRight,
		JoystickTapLeft,
		JoystickTapRight,
	}

	[Serializable]
	public class ControlMode
	{
		public ControlModeType type;
		public float AutoAimJoystickHybrid_DeadZone;
		public bool AutoAim_DoSmoothing;
		public float AutoAim_OnScreenPaddingX;
		public float AutoAim_OnScreenPaddingY;
		public bool AutoAim_TargetOccluded;
		public bool AutoAim_WorldSpace;
		public bool DrawAttackRadiusOverlay;
	}

	/// <summary>
	/// Created with the class, so it is not null before data loads, and its type starts as
	/// AutoAimLeft, the enum's first member.
	/// </summary>
	public ControlMode CurrentMode = new ControlMode();
}
