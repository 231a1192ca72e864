using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a mesh with colours and uvs. Vertices are added one by one (moved by Offset), with or
/// without their uv; CommitQuadCCW closes the last four into a quad and colours them.
/// </summary>
public class DynamicMeshColors
{
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	public List<Vector2> uvs2 = new List<Vector2>();
	public List<Color32> colors = new List<Color32>();
	public List<int> triangles = new List<int>();

	/// <summary>
	/// Added to every vertex given to Add, e.g. to lift an overlay off the floor.
	/// </summary>
	public Vector3 Offset = Vector3.zero;

	public void Clear()
	{
		vertices.Clear();
		uvs.Clear();
		uvs2.Clear();
		colors.Clear();
		triangles.Clear();
	}

	public void Add(Vector3 v)
	{
		vertices.Add(v + Offset);
	}

	public void Add(Vector3 v, Vector2 uv)
	{
		vertices.Add(v + Offset);
		uvs.Add(uv);
	}

	public void AddUV(float u, float v)
	{
		uvs.Add(new Vector2(u, v));
	}

	/// <summary>
	/// The last four vertices, counter-clockwise, become a quad of this colour. Vertices 0 and 1
	/// get v0 and vertices 2 and 3 get v1 in the second uv set (a gradient across the quad).
	/// Missing uvs are filled with zero so the arrays stay as long as the vertices.
	/// </summary>
	public void CommitQuadCCW(Color32 color, float v0, float v1)
	{
		int i = vertices.Count - 4;
		if (i < 0)
		{
			return;
		}
		while (uvs.Count < vertices.Count)
		{
			uvs.Add(Vector2.zero);
		}
		while (colors.Count < i)
		{
			colors.Add(color);
		}
		while (uvs2.Count < i)
		{
			uvs2.Add(Vector2.zero);
		}
		for (int n = 0; n < 4; n++)
		{
			colors.Add(color);
			uvs2.Add(new Vector2(0f, n < 2 ? v0 : v1));
		}
		triangles.Add(i);
		triangles.Add(i + 1);
		triangles.Add(i + 2);
		triangles.Add(i);
		triangles.Add(i + 2);
		triangles.Add(i + 3);
	}

	public void CreateMesh(Mesh mesh)
	{
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.uv = Fit(uvs, Vector2.zero).ToArray();
		mesh.uv2 = Fit(uvs2, Vector2.zero).ToArray();
		mesh.colors32 = Fit(colors, new Color32(255, 255, 255, 255)).ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Pads or cuts a per-vertex list to the vertex count (the mesh rejects other lengths).
	/// </summary>
	List<T> Fit<T>(List<T> list, T pad)
	{
		var result = new List<T>(list);
		while (result.Count < vertices.Count)
		{
			result.Add(pad);
		}
		if (result.Count > vertices.Count)
		{
			result.RemoveRange(vertices.Count, result.Count - vertices.Count);
		}
		return result;
	}
}
