using UnityEngine;

/// <summary>
/// The vertex array of a DrawNode.
/// </summary>
public class DrawArray_Vector3 : DrawArray<Vector3>
{
}
