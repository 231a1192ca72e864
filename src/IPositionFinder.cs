using UnityEngine;

/// <summary>Finds a point on the screen (a UI element, a hero, a map cell, ...), e.g. to point at it.</summary>
public interface IPositionFinder
{
	Vector3 GetScreenPosition();
}
