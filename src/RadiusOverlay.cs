/*
 * Draws a filled circle and its outline as two meshes in the object's local XY plane. Show places
 * the object at the centre plus offset and builds a 64-segment triangle fan and matching line
 * segments. Hide assigns empty meshes.
 */
using UnityEngine;

public class RadiusOverlay : MonoBehaviour
{
	public MeshFilter mfCircle;
	public MeshFilter mfBounds;

	public float boundsWidth = 0.1f;

	public Vector3 offset = new Vector3(0, 0, -10);

	/// <summary>
	/// Empties both the outline and the filled circle meshes.
	/// </summary>
	public void Hide()
	{
		DynamicMesh dm = new DynamicMesh();
		dm.CreateMesh(mfBounds.mesh);
		dm.CreateMesh(mfCircle.mesh);
	}

	public void Show(Vector3 center, Quaternion rot, float radius)
	{
		center += offset;
		transform.position = center;
		transform.rotation = rot;

		DynamicMesh dm = new DynamicMesh();
		DynamicMesh dmBounds = new DynamicMesh();

		int numSegments = 64;
		float radPerSegment = Mathf.PI * 2f / numSegments;

		float radLast = 0f;
		Vector3 vLast = Vector3.zero;

		// The loop visits 65 points. The last lands at 2π on the first point, closing the ring.
		// Segments are drawn from the second point on, each spanning 2π/64 radians.
		for (int x = 0; x <= numSegments; x++)
		{
			float cx = Mathf.Cos(radLast);
			float cy = Mathf.Sin(radLast);
			Vector3 v = new Vector3(cx * radius, cy * radius, 0f);
			if (x > 0)
			{
				dm.AddTri(Vector3.zero, vLast, v);
				dmBounds.AddLine(vLast, v, Vector3.forward, boundsWidth);
			}
			vLast = v;
			radLast += radPerSegment;
		}

		dm.CreateMesh(mfCircle.mesh);
		dmBounds.CreateMesh(mfBounds.mesh);
	}
}
