/*
 * Represents one map grid cell: its coordinate, terrain state, wall edges, and whether it has been
 * destroyed. The boolean properties derive from these fields whether characters can walk or charge
 * through the cell, and whether projectiles hit it or are stopped by it. Clone copies runtime-only
 * fields as well.
 */
using System;
using UnityEngine;

[Serializable]
public class CellState : ICloneable
{
	public const float RegenerateTime = 35f;

	public bool IsDestroyed = false;

	/// <summary>
	/// Flags enum, so one cell can carry a west wall, a south wall, or both (BothWalls has the
	/// value 3).
	/// </summary>
	[Flags]
	public enum EdgeState
	{
        None       = 0,
        WestWall   = 1 << 0,
        SouthWall  = 1 << 1,
        BothWalls  = WestWall | SouthWall,
	}

	public enum State
	{
		Normal,
        Wall,
        Stealth,
        NoWalk,
        Hidden,
        Special,
        BlockingSpecial,
		
		_INVALID
	}

	public Coord2 coord;
	public State state;
    public EdgeState edgeState = EdgeState.None;
    public bool isHalfVis;

	/// <summary>
	/// Runtime-only: marked NonSerialized, so a serialized cell drops this value.
	/// </summary>
	[NonSerialized]
	public int region;
	[NonSerialized]
	public float timeToRegenerate = 0.0f;

	public CellState()
	{
	}

	public CellState(Coord2 coord, State state)
	{
		this.coord = coord;
		this.state = state;
	}

	public CellState(ProtoMapData.ProtoCellData c) : this(c.coord, c.state)
	{
	}

	public CellState(Coord2 coord) : this(coord, CellState.State.Normal)
	{
	}

	public bool IsWalkable
	{
		// A destroyed cell is walkable whatever its state. Otherwise only Normal, Stealth and
		// Special cells are walkable.
		get { 
            if (IsDestroyed) return true;
            return state == State.Normal || state == State.Stealth || state == State.Special;
        }
	}

    public bool CanBeChargedThrough
    {
        get
        {
            // IsDestroyed is not checked. Wall counts as chargeable even though it is not
            // walkable, and _INVALID falls through to false.
            switch (state)
            {
                case State.Normal:
                case State.Wall:
                case State.Stealth:
                case State.Special:
                    return true;
                case State.NoWalk:
                case State.Hidden:
                case State.BlockingSpecial:
                    return false;
            }
            return false;
        }
    }

	public bool CollidesWithProjectiles
	{
        get {
            // Projectiles pass through destroyed cells. Stealth cells collide with projectiles,
            // but ConsumesProjectiles is true only for Wall.
            if (IsDestroyed) return false;
            return state == State.Wall || state == State.Stealth;
        }
	}

	public bool ConsumesProjectiles
	{
        get {
            if (IsDestroyed) return false;
            return state == State.Wall;
        }
	}

	public bool Regenerates
	{
        // Depends on state alone, so a destroyed Stealth cell still reports that it regenerates.
        get { return state == State.Stealth; } 
	}

	public bool IsStealth
    {
        get { return state == State.Stealth && !IsDestroyed; }
	}

	public bool IsSpecial
	{
        get { return state == State.Special || state == State.BlockingSpecial; }
	}

	public UnityEngine.Vector3 World
	{
		get
		{
			return KTTransform.CoordToWorld(coord);
		}
	}

	public object Clone()
	{
		// Also copies the NonSerialized region and timeToRegenerate, so a clone keeps runtime data
		// that serialization would drop.
		return new CellState(coord, state)
		{
            IsDestroyed = IsDestroyed,
            isHalfVis = isHalfVis,
            edgeState = edgeState,
			region = region,
			timeToRegenerate = timeToRegenerate,
		};
	}

	public override string ToString()
	{
		return string.Format("[CellState {0},{1} | State : {2}]", coord.x, coord.y, state);
	}
}
