using UnityEngine;

/// <summary>
/// The ground plane the board lies on (y = 0, facing up); screen rays are cast onto it.
/// </summary>
public static class InteractionPlane
{
	public static readonly Vector3 up = Vector3.up;

	/// <summary>
	/// Where the ray meets the plane; the ray's origin when it runs parallel to it.
	/// </summary>
	public static Vector3 Raycast(Ray ray)
	{
		float along = Vector3.Dot(ray.direction, up);
		if (Mathf.Abs(along) < 1e-6f)
		{
			return ray.origin;
		}
		float dist = -Vector3.Dot(ray.origin, up) / along;
		return ray.origin + ray.direction * dist;
	}
}
