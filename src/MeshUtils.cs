/*
 * Computes smoothed normals for a mesh and returns them without assigning them. Pass one takes
 * each triangle's face normal across all submeshes and files every triangle corner under its
 * rounded position. Pass two gives each corner the normalized sum of the face normals at its
 * position that lie within angle degrees of its own face, so split vertices at one spot can share
 * shading.
 */
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MeshUtils
{
	public static Vector3[] RecalculateNormals( Mesh mesh, float angle )
	{
		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = new Vector3[vertices.Length];

		// Holds the normal of each triangle in each sub mesh.
		var dictionary = new Dictionary<VertexKey, VertexEntry>(vertices.Length);
		Vector3[][] triNormals = new Vector3[mesh.subMeshCount][];

		// angle arrives in degrees and is compared with Acos results in radians.
		angle *= Mathf.Deg2Rad;
		
		for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; ++subMeshIndex)
		{
			int[] triangles = mesh.GetTriangles(subMeshIndex);
			
			triNormals[subMeshIndex] = new Vector3[triangles.Length/3];
			for (int i = 0; i < triangles.Length; i += 3)
			{
				int i0 = triangles[i];
				int i1 = triangles[i + 1];
				int i2 = triangles[i + 2];
				
				Vector3 p0 = vertices[i1] - vertices[i0];
				Vector3 p1 = vertices[i2] - vertices[i0];
				// Cross product of two edges from corner 0; a degenerate triangle gives a zero
				// normal, which adds nothing to any sum.
				Vector3 norm = Vector3.Cross (p0, p1).normalized;
				int triIndex = i/3;
				triNormals[subMeshIndex][triIndex] = norm;
				
				VertexEntry entry;
				VertexKey key;
				
				// Corners with nearly equal positions share one entry even when their vertex
				// indices differ.
				key = new VertexKey(vertices[i0]);
				if (!dictionary.TryGetValue(key, out entry))
				{
					entry = new VertexEntry();
					dictionary.Add(key, entry);
				}
				entry.Add(subMeshIndex, i0, triIndex);
				
				key = new VertexKey(vertices[i1]);
				if (!dictionary.TryGetValue(key, out entry))
				{
					entry = new VertexEntry();
					dictionary.Add(key, entry);
				}
				entry.Add(subMeshIndex, i1, triIndex);
				
				key = new VertexKey(vertices[i2]);
				if (!dictionary.TryGetValue(key, out entry))
				{
					entry = new VertexEntry();
					dictionary.Add(key, entry);
				}
				entry.Add(subMeshIndex, i2, triIndex);
			}
		}
		
		// Each entry in the dictionary represents a unique vertex position.
		foreach (var vertEntry in dictionary)
		{
			var vertKey = vertEntry.Key;
			var vertList = vertEntry.Value;

			for (int i = 0; i < vertList.Count; ++i)
			{
				Vector3 sum = Vector3.zero;
				
				for (int j = 0; j < vertList.Count; ++j)
				{
					// Triangles of the same vertex index always count, whatever their angle.
					if (vertList.VertexIndex[i] == vertList.VertexIndex[j])
					{
						sum += triNormals[vertList.SubmeshIndex[j]][vertList.TriangleIndex[j]];
					}
					else
					{
						// The dot product is the cosine of the angle between the two triangles.
						float dot = Vector3.Dot( triNormals[vertList.SubmeshIndex[i]][vertList.TriangleIndex[i]],
						                         triNormals[vertList.SubmeshIndex[j]][vertList.TriangleIndex[j]] );
						// Clamping keeps Acos within its domain despite rounding; its floor is
						// about 0.0045 radians, so an angle of 0 admits only same-index triangles.
						dot = Mathf.Clamp( dot, -0.99999f, 0.99999f );
						float acos = Mathf.Acos (dot);

						if (acos <= angle)
						{
							sum += triNormals[vertList.SubmeshIndex[j]][vertList.TriangleIndex[j]];
						}
					}
				}
				
				// A vertex used by several triangles is written once per use, and the last write
				// stands; vertices in no triangle keep a zero normal.
				normals[vertList.VertexIndex[i]] = sum.normalized;
			}
		}
		
		return normals;
	}
	
	private struct VertexKey
	{

		private readonly long _x;
		private readonly long _y;
		private readonly long _z;
		
		// Change this if you require a different precision.
		private const int Tolerance = 2048;

		public VertexKey(Vector3 position)
		{
			// Quantizes to 1/2048 units: x = 0.0002 scales to 0.41 and rounds to 0, giving the
			// same key as 0.
			_x = (long)(Mathf.Round(position.x * Tolerance));
			_y = (long)(Mathf.Round(position.y * Tolerance));
			_z = (long)(Mathf.Round(position.z * Tolerance));
		}
		
		public override bool Equals(object obj)
		{
			if (!(obj is VertexKey))
				return false;
			var rhs = (VertexKey)obj;
			return _x == rhs._x && _y == rhs._y && _z == rhs._z;
		}
		
		public override int GetHashCode()
		{
			return ((_x * 7) ^ (_y * 13) ^ (_z * 27)).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("[VertexKey {0},{1},{2}]", _x, _y, _z);
		}
    }
	
	/// <summary>
	/// Parallel arrays hold the submesh, triangle and vertex index of each corner at one position,
	/// doubling from 4 when full.
	/// </summary>
	private class VertexEntry
	{
		public int[] SubmeshIndex = new int[4];
		public int[] TriangleIndex = new int[4];
		public int[] VertexIndex = new int[4];

		private int _count = 0;
		private int _reserved = 4;
		
		public VertexEntry()
		{ }

		public int Count
		{
			get { return _count; }
		}

		public void Add( int subMesh, int vertIndex, int triIndex )
		{
			if (_reserved == _count)
			{
				_reserved *= 2;
				Array.Resize(ref SubmeshIndex, _reserved);
				Array.Resize(ref TriangleIndex, _reserved);
				Array.Resize(ref VertexIndex, _reserved);
			}
			SubmeshIndex[_count] = subMesh;
			TriangleIndex[_count] = triIndex;
			VertexIndex[_count] = vertIndex;
			++_count;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			for ( int i=0; i < _count; i++ )
			{
				if ( i > 0 )
					builder.Append("; ");
				builder.AppendFormat( "{0},{1},{2}", SubmeshIndex[i], TriangleIndex[i], VertexIndex[i] );
			}
			return builder.ToString();
		}
	}
}
