using System.Collections.Generic;

/// <summary>
/// A set of cells found by a map search, each with its distance from the origin.
/// </summary>
public class CellArea
{
	public List<SearchNode> coords = new List<SearchNode>();

	/// <summary>
	/// [row = y, col = x], true for the cells in the area; sized to the active map.
	/// </summary>
	public bool[,] GetOccupancyGrid()
	{
		MapHelper map = MapHelper.inst;
		bool[,] grid = new bool[map.height, map.width];
		foreach (SearchNode node in coords)
		{
			grid[node.coord.y, node.coord.x] = true;
		}
		return grid;
	}
}
