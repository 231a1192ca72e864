/*
 * Reads a player's server-side map coordinate by player id on every call and converts it to a
 * screen position.
 */
using System;
using UnityEngine;

[Serializable]
public class HeroPositionFinder : IPositionFinder {

    [SerializeField]
    public int playerId;

    public Vector3 GetScreenPosition() {

        Coord2 heroCoord = PlayerManager.inst[playerId].ServerState.coord;

        return KTTransform.CoordToScreen( heroCoord );
    }
}
