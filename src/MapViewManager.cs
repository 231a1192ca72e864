using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The client's view of the map: one Cell view per cell of the match's map, found by its coord.
/// </summary>
public class MapViewManager : KTSingleton<MapViewManager>
{
	private readonly Dictionary<Coord2, Cell> _cells = new Dictionary<Coord2, Cell>();

	void Start()
	{
		ProtoMapData map = ProtoMapData.GetMap();
		if (map == null)
		{
			return;
		}
		for (int y = 0; y < map.height; ++y)
		{
			for (int x = 0; x < map.width; ++x)
			{
				var coord = new Coord2(x, y);
				var go = new GameObject("Cell " + x + "," + y);
				go.transform.SetParent(transform, false);
				go.transform.position = KTTransform.CoordToWorld(coord);
				Cell cell = go.AddComponent<Cell>();
				cell.Coord = coord;
				_cells[coord] = cell;
			}
		}
	}

	public Cell GetCell(Coord2 coord)
	{
		Cell cell;
		return _cells.TryGetValue(coord, out cell) ? cell : null;
	}
}
