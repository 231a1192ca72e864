/*
 * Integer 2D grid coordinate for Unity code, with value equality, vector arithmetic, bounds checks
 * and conversion to and from a row-major flat index. Float and GameVec inputs are rounded to the
 * nearest integer, while scaling by a float truncates.
 */
using System;
using UnityEngine;

[Serializable]
public struct Coord2 : IEquatable<Coord2>
{
    public static readonly Coord2 zero = new Coord2(0, 0);

    /// <summary>
    /// (-1,-1) fails every IsValid check, since both checks require non-negative components.
    /// </summary>
    public static readonly Coord2 invalid = new Coord2(-1, -1);

    public int x;

    public int y;

    public Coord2(Coord2 rhs)
    {
        x = rhs.x;
        y = rhs.y;
    }

    public Coord2(GameVec rhs)
    {
        x = Mathf.RoundToInt(rhs.x);
        y = Mathf.RoundToInt(rhs.y);
    }

    public Coord2(float x, float y)
    {
        this.x = Mathf.RoundToInt(x);
        this.y = Mathf.RoundToInt(y);
    }

    public Coord2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public void Set(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Returns true only when a component actually changed.
    /// </summary>
    public bool Set(Coord2 coord2)
    {
        if (x != coord2.x || y != coord2.y)
        {
            x = coord2.x;
            y = coord2.y;
            return true;
        }

        return false;
    }

    public override string ToString()
    {
        // Pads each component to at least two digits: (3,12) prints as (03,12) and (-1,-1) as
        // (-01,-01).
        return string.Format("({0:00},{1:00})", x, y);
    }

    public static Coord2 operator +(Coord2 lhs, Coord2 rhs)
    {
        return new Coord2(lhs.x + rhs.x, lhs.y + rhs.y);
    }

    public static Coord2 operator -(Coord2 lhs, Coord2 rhs)
    {
        return new Coord2(lhs.x - rhs.x, lhs.y - rhs.y);
    }

    public static Coord2 operator +(Coord2 lhs, int rhs)
    {
        return new Coord2(lhs.x + rhs, lhs.y + rhs);
    }

    public static Coord2 operator -(Coord2 lhs, int rhs)
    {
        return new Coord2(lhs.x - rhs, lhs.y - rhs);
    }

    public static Coord2 operator -(Coord2 lhs)
    {
        return new Coord2(-lhs.x, -lhs.y);
    }

    public static Coord2 operator *(int coef, Coord2 lhs)
    {
        return new Coord2(coef * lhs.x, coef * lhs.y);
    }

    /// <summary>
    /// The casts truncate toward zero rather than round: 0.5f * (3,-3) gives (1,-1).
    /// </summary>
    public static Coord2 operator *(float coef, Coord2 lhs)
    {
        return new Coord2((int)(coef * lhs.x), (int)(coef * lhs.y));
    }

    public override bool Equals(object obj)
    {
        if (!(obj is Coord2))
            return false;
        var rhs = (Coord2)obj;
        return (x == rhs.x) && (y == rhs.y);
    }

    public bool Equals(Coord2 rhs)
    {
        return (x == rhs.x) && (y == rhs.y);
    }

    public override int GetHashCode()
    {
        int hashX = x.GetHashCode();
        int hashY = y.GetHashCode();
        // Mixes x with y shifted both ways, so swapped components differ: (1,2) hashes to 513 and
        // (2,1) to 258.
        return hashX ^ (hashY << 8) ^ (hashY >> 8);
    }

    public static bool operator ==(Coord2 lhs, Coord2 rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y;
    }

    public static bool operator !=(Coord2 lhs, Coord2 rhs)
    {
        return lhs.x != rhs.x || lhs.y != rhs.y;
    }

    /// <summary>
    /// Bounds check for a square grid: the coordinate is valid when 0 &lt;= x &lt; res and 0 &lt;=
    /// y &lt; res.
    /// </summary>
    public bool IsValid(int res)
    {
        return x >= 0 && x < res && y >= 0 && y < res;
    }

    public bool IsValid(int width, int height)
    {
        return x >= 0 && x < width && y >= 0 && y < height;
    }

    public static float DistanceCrow(Coord2 lhs, Coord2 rhs)
    {
        return Vector2.Distance(new Vector2(lhs.x, lhs.y), new Vector2(rhs.x, rhs.y));
    }

    public Coord2 RotateCW(int width, int height)
    {
        // Maps (x,y) to (y, width-1-x). With width 4, (0,0) becomes (0,3) and (3,1) becomes (1,0).
        return new Coord2(y, width - 1 - x);
    }

    public int MoveDistance
    {
        get
        {
            // Manhattan length from the origin: (-2,3) gives 5.
            return Mathf.Abs(x) + Mathf.Abs(y);
        }
    }

    public int ToIndex(int width)
    {
        // Row-major layout: with width 10, (3,2) gives 23, and FromIndex(23,10) gives back (3,2).
        return y * width + x;
    }

    public static Coord2 FromIndex(int index, int width)
    {
        return new Coord2
        {
            x = index % width,
            y = index / width
        };
    }

    public static explicit operator Vector2Int(Coord2 coord)
    {
        return new Vector2Int(coord.x, coord.y);
    }

    public static Coord2 GenerateRandom()
    {
        // Integer Random.Range excludes its upper bound, so each component is between 0 and 127.
        return new Coord2(UnityEngine.Random.Range(0, 128), UnityEngine.Random.Range(0, 128));
    }
}
