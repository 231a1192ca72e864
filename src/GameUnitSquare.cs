/*
 * A grid cell whose projections reuse GameRectAligned with half size 0.5.
 */
using System;
using UnityEngine;

/// <summary>
/// A grid cell: the 1×1 square around its center.
/// </summary>
[Serializable]
public struct GameUnitSquare
{
    public GameVec Center;

    public GameUnitSquare(GameVec center)
    {
        Center = center;
    }

    public Vector4 SATProjection(GameVec center, GameVec up, GameVec right)
    {
        return new GameRectAligned(Center, new GameVec(0.5f, 0.5f)).SATProjection(center, up, right);
    }

    public Vector4 SATProjection_Global()
    {
        // Gives the same bounds without building a rect or looping over corners.
        return new Vector4(Center.x - 0.5f, Center.x + 0.5f, Center.y - 0.5f, Center.y + 0.5f);
    }
}
