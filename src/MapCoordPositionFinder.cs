/*
 * Converts a fixed, serialized map coordinate straight to a screen position.
 */
using System;
using UnityEngine;

[Serializable]
public class MapCoordPositionFinder : IPositionFinder {

    [SerializeField]
    public Coord2 coord;

    public Vector3 GetScreenPosition() {

        return KTTransform.CoordToScreen( coord );
    }
}
