using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board of a map: every cell with its state, the start positions by team and the edge sets
/// closed in overtime. Kept apart from ProtoMapData.cs because it needs Coord2, CellState and the
/// active match.
/// </summary>
public partial class ProtoMapData
{
	[Serializable]
	public class ProtoCellData
	{
		public Coord2 coord;
		public CellState.State state;
	}

	[Serializable]
	public class ProtoStartPosition
	{
		public int team;
		public Coord2 coord;
	}

	[Serializable]
	public class ProtoOvertimeEdgeSet
	{
		public List<Coord2> cells = new List<Coord2>();

		public bool Contains(Coord2 coord)
		{
			return cells.Contains(coord);
		}
	}

	/// <summary>
	/// Must list every cell of the width × height board.
	/// </summary>
	public List<ProtoCellData> cellData = new List<ProtoCellData>();
	public List<ProtoStartPosition> startPositions = new List<ProtoStartPosition>();
	public List<ProtoOvertimeEdgeSet> overtimeEdgeSets = new List<ProtoOvertimeEdgeSet>();

	/// <summary>
	/// The id of the active match's map; null means the default map. (The active match itself,
	/// MetagameNetworkManager.inst.ActiveMatch.map, is read here once MetagameNetworkManager and
	/// MatchInfo build.)
	/// </summary>
	public static string activeMapId;

	/// <summary>
	/// The map of the active match, else the default map.
	/// </summary>
	public static ProtoMapData GetMap()
	{
		return ProtoDatabase.Get<ProtoMapData>(activeMapId ?? "Map1");
	}
}
