using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a plain mesh from triangles, quads and thick lines, then writes it into a Mesh.
/// </summary>
public class DynamicMesh
{
	public List<Vector3> vertices = new List<Vector3>();
	public List<int> triangles = new List<int>();

	public void Clear()
	{
		vertices.Clear();
		triangles.Clear();
	}

	public void AddTri(Vector3 a, Vector3 b, Vector3 c)
	{
		int i = vertices.Count;
		vertices.Add(a);
		vertices.Add(b);
		vertices.Add(c);
		triangles.Add(i);
		triangles.Add(i + 1);
		triangles.Add(i + 2);
	}

	/// <summary>
	/// A quad from four corners in order around it: two triangles, 0-1-2 and 0-2-3.
	/// </summary>
	public void AddRect(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
	{
		int i = vertices.Count;
		vertices.Add(v0);
		vertices.Add(v1);
		vertices.Add(v2);
		vertices.Add(v3);
		triangles.Add(i);
		triangles.Add(i + 1);
		triangles.Add(i + 2);
		triangles.Add(i);
		triangles.Add(i + 2);
		triangles.Add(i + 3);
	}

	/// <summary>
	/// A line from a to b drawn as a quad width wide, lying across normal (the side that faces the
	/// viewer).
	/// </summary>
	public void AddLine(Vector3 a, Vector3 b, Vector3 normal, float width)
	{
		Vector3 side = Vector3.Cross(b - a, normal).normalized * (width * 0.5f);
		AddRect(a - side, b - side, b + side, a + side);
	}

	public void CreateMesh(Mesh mesh)
	{
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
}
