/*
 * Returns a fixed serialized screen position unchanged, wherever a finder is expected.
 */
using System;
using UnityEngine;

[Serializable]
public class ScreenPositionFinder : IPositionFinder {

    [SerializeField]
    public Vector3 screenPos;

    public Vector3 GetScreenPosition() {

        return screenPos;
    }
}
