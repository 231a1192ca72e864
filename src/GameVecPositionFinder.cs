/*
 * Converts a serialized game-space vector to world space and then to screen space.
 */
using System;
using UnityEngine;

[Serializable]
public class GameVecPositionFinder : IPositionFinder {

    [SerializeField]
    public GameVec gameVec;

    public Vector3 GetScreenPosition() {

        return KTTransform.WorldToScreen( KTTransform.GameToWorld( gameVec ) );
    }
}
