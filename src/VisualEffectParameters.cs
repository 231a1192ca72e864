using System;

namespace IXTADOR
{
	/// <summary>
	/// The settings of a visual effect prefab: how long it lives and how it moves between its two
	/// ends.
	/// </summary>
	[Serializable]
	public class VisualEffectParameters
	{
		public float Duration = 1.0f;
		public EMovementMode MovementMode = EMovementMode.Static;
		public float MoveDuration = 0.0f;
	}
}
