/*
 * Serializable coordinate of four ints. Equality is checked component by component against another
 * Coord4, and the string form pads each component to two digits, as in (01,02,03,04).
 */
using System;

/* A quad 32 bit signed integer coord class.
 */
[Serializable]
public struct Coord4 : IEquatable<Coord4>
{
    public int x;
    public int y;
    public int z;
    public int w;

    public Coord4(int x, int y, int z, int w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public bool Equals(Coord4 other)
    {
        return this.x == other.x
            && this.y == other.y
            && this.z == other.z
            && this.w == other.w;
    }

    public override string ToString()
    {
        return string.Format("({0:00},{1:00},{2:00},{3:00})", x, y, z, w);
    }
}
