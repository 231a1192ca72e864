using System;
using UnityEngine;

[Serializable]
public struct GameCircle
{
    public GameVec Center;
    public float Radius;

    public GameCircle(GameVec center, float radius)
    {
        Center = center;
        Radius = radius;
    }

    /// <summary>
    /// The same circle with its center measured from origin along the axes right and up.
    /// </summary>
    public GameCircle Projected(GameVec origin, GameVec right, GameVec up)
    {
        GameVec offset = Center - origin;
        return new GameCircle(new GameVec(GameVec.Dot(offset, right), GameVec.Dot(offset, up)), Radius);
    }
}
