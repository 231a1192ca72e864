/*
 * A plain data holder for placing a visual effect: two position bindings, a rotation source, a
 * movement mode with duration and easing exponent, and its creation parameters.
 */
using UnityEngine;
using IXTADOR;

public class VisualEffectContext
{
    public VisualEffectContext(VisualEffectParameters prms)
    {
        Parameters = prms;
    }
    public VisualEffectParameters Parameters;
    public PosBinding Pos1;
    public PosBinding Pos2;

    public Transform RotationTransform;
    public Quaternion Rotation;

    public EMovementMode MovementMode;
    public float MoveDuration = 0;
    public float MovementPow = 1;

    public struct PosBinding
    {
        public Vector3 Pos;
        public Transform BoundTransform;
        public Vector3 BoundOffset;
    }
}
