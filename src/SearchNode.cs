using System;

/// <summary>
/// A cell reached by a map search with its path cost; the heap pops the cheapest first.
/// </summary>
public class SearchNode : IComparable<SearchNode>
{
	public Coord2 coord;
	public float distance;

	public int distanceI
	{
		get
		{
			return (int)distance;
		}
	}

	public int CompareTo(SearchNode other)
	{
		return distance.CompareTo(other.distance);
	}
}
