/*
 * An axis-aligned rectangle in game coordinates, stored as a center and half extents, with
 * projections of its corners for separating-axis tests.
 */
using System;
using UnityEngine;

[Serializable]
public struct GameRectAligned
{
    public GameVec Center;
    public GameVec HalfSize;

    public GameRectAligned(GameVec center, GameVec halfSize)
    {
        Center = center;
        HalfSize = halfSize;
    }

    /// <summary>
    /// (minX, maxX, minY, maxY) of the corners, measured from center along right and up.
    /// </summary>
    public Vector4 SATProjection(GameVec center, GameVec up, GameVec right)
    {
        // Inverted starting bounds: any real corner value lies below the min and above the max.
        Vector4 result = new Vector4(float.MaxValue, float.MinValue, float.MaxValue, float.MinValue);
        for (int i = 0; i < 4; i++)
        {
            // Bit 0 of i picks the x side and bit 1 the y side, so i = 0..3 gives (-,-), (+,-),
            // (-,+), (+,+).
            GameVec corner = Center + new GameVec((i & 1) == 0 ? -HalfSize.x : HalfSize.x, (i & 2) == 0 ? -HalfSize.y : HalfSize.y);
            GameVec offset = corner - center;
            MathUtils.ExtendSAT(ref result, new GameVec(GameVec.Dot(offset, right), GameVec.Dot(offset, up)));
        }
        return result;
    }

    public Vector4 SATProjection_Global()
    {
        return new Vector4(Center.x - HalfSize.x, Center.x + HalfSize.x, Center.y - HalfSize.y, Center.y + HalfSize.y);
    }
}
