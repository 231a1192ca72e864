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
	/// The map of the active match; without one (ServerNetworkHandler spawns at every start
	/// position then), the default map.
	/// </summary>
	public static ProtoMapData GetMap()
	{
		MatchInfo match = MetagameNetworkManager.inst != null ? MetagameNetworkManager.inst.ActiveMatch : null;
		return ProtoDatabase.Get<ProtoMapData>(match != null ? match.map : MatchInfo.DefaultMap);
	}
}
