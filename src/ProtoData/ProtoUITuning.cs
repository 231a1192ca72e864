using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hero plate bar tuning.
/// </summary>
[Serializable]
public class ProtoUITuning : ProtoData
{
	public float HPBarTrailingHoldTime;
	public float HPBarTrailingAdjustSpeed;
	public float APBarTrailingHoldTime;
	public float APBarTrailingAdjustSpeed;

	/// <summary>
	/// The bar colours of heroes with one relationship to the local player.
	/// </summary>
	[Serializable]
	public class TeamColorPalette
	{
		public Color TrailingDamageColor = Color.red;
		public Color TrailingHealColor = Color.green;
		public Color EnergyColorBasic = Color.white;
		public Color EnergyColorFull = Color.white;

		/// <summary>
		/// The energy bar's colour at this fill: full colour once the bar is full.
		/// </summary>
		public Color GetEnergyColor(float fill)
		{
			return fill >= 1.0f ? EnergyColorFull : EnergyColorBasic;
		}
	}

	public TeamColorPalette LocalPalette = new TeamColorPalette();
	public TeamColorPalette FriendlyPalette = new TeamColorPalette();
	public TeamColorPalette HostilePalette = new TeamColorPalette();
	public TeamColorPalette NeutralPalette = new TeamColorPalette();

	public TeamColorPalette GetPalette(ERelationship relationship)
	{
		switch (relationship)
		{
			case ERelationship.Local:
				return LocalPalette;
			case ERelationship.Friendly:
				return FriendlyPalette;
			case ERelationship.Hostile:
				return HostilePalette;
		}
		return NeutralPalette;
	}
}
