using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A game mode: its teams, the stats it counts toward and its texts.
/// </summary>
[Serializable]
public class ProtoGameMode : ProtoData
{
	public enum LifetimeStatsType
	{
		Solo,
		Team,
	}

	public ProtoDataRef name;
	public ProtoDataRef description;
	public ProtoDataRef gameDescription;
	public Color descriptionColor;
	public AssetManagerRef descriptionIcon;
	public int numTeams;
	public int playersPerTeam;
	public LifetimeStatsType statsType;

	public int totalPlayers
	{
		get { return numTeams * playersPerTeam; }
	}

	/// <summary>
	/// The record of a mode id such as "Deathmatch"; null (after an error) for an unknown id.
	/// </summary>
	public static ProtoGameMode GetDataForMode(string mode)
	{
		return new ProtoDataRef(mode).Data<ProtoGameMode>();
	}

	public static ProtoGameMode GetDataForMode(GameModeWithOptions mode)
	{
		return GetDataForMode(mode.modeId);
	}
}
