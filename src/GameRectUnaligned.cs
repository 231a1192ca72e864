/*
 * Describes a rotated rectangle by its center, half extents and two axes, and gives
 * separating-axis ranges for it. FromAB builds one as a strip of a given half width around a
 * segment. SATProjection_Global passes the four world-space corners to MathUtils.ExtendSAT.
 */
using System;
using UnityEngine;

[Serializable]
public struct GameRectUnaligned
{
    public GameVec Center;
    public GameVec HalfSize;
    public GameVec Up;
    public GameVec Right;

    public GameRectUnaligned(GameVec center, GameVec size, GameVec up)
    {
        Center = center;
        // Size is the full extent, so it is halved. Here x runs along Right and y along Up.
        HalfSize = size * 0.5f;
        Up = up.normalized;
        // Right is Up turned 90 degrees counterclockwise, so up (0,1) gives right (-1,0).
        Right = Up.RotatedCCW;
    }

    public GameRectUnaligned(GameVec center, GameVec halfSize, GameVec up, GameVec right)
    {
        Center = center;
        HalfSize = halfSize;
        Up = up;
        Right = right;
    }

    public static GameRectUnaligned FromAB(GameVec A, GameVec B, float halfWidth)
    {
        GameVec diff = B - A;
        float mag = diff.magnitude;
        GameVec up = diff / mag;

        GameVec center = (A + B) * 0.5f;
        // For A(0,0), B(0,4) and halfWidth 1, this gives center (0,2), up (0,1) and halfSize
        // (1,2).
        GameVec halfSize = new GameVec(halfWidth, mag * 0.5f);
        return new GameRectUnaligned(center, halfSize, up, up.RotatedCCW);
    }

    public Vector4 SATProjection_Local()
    {
        return new Vector4(-HalfSize.x, HalfSize.x, -HalfSize.y, HalfSize.y);
    }

    public Vector4 SATProjection_Global()
    {
        // Starts from the largest and the most negative float, so every corner coordinate lies
        // between them.
        Vector4 result = new Vector4(float.MaxValue, float.MinValue, float.MaxValue, float.MinValue);

        GameVec xVec = Right * HalfSize.x;
        GameVec yVec = Up * HalfSize.y;

        //tl, tr, bl, br
        {   
            MathUtils.ExtendSAT(ref result, Center - xVec - yVec);
            MathUtils.ExtendSAT(ref result, Center - xVec + yVec);
            MathUtils.ExtendSAT(ref result, Center + xVec + yVec);
            MathUtils.ExtendSAT(ref result, Center + xVec - yVec);
        }
        return result;
    }

    public static readonly GameRectUnaligned identity = new GameRectUnaligned(
        GameVec.zero,
        GameVec.one,
        new GameVec(0, 1));
}
