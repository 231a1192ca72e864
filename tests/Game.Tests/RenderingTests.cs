/*
 * Checks two mesh helpers without a match. MeshCombiner, after one engine frame, has merged its
 * sources' triangles into dest in world coordinates and hidden the sources other than dest.
 * MeshUtils.RecalculateNormals gives vertices at the same position a shared normal only when their
 * faces meet within the given angle.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RenderingTests
{
	static Mesh Triangle()
	{
		return new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 } };
	}

	static MeshFilter Filter(string name, Vector3 position)
	{
		var filter = new GameObject(name).AddComponent<MeshFilter>();
		filter.transform.position = position;
		// Each filter gets its own triangle mesh, so replacing dest's mesh leaves a's untouched.
		filter.sharedMesh = Triangle();
		return filter;
	}

	[Fact]
	public void MeshCombinerBakesSourcesIntoDestInWorldSpaceAndHidesTheOthers()
	{
		MeshFilter a = Filter("a", new Vector3(0f, 0f, 5f));
		MeshFilter dest = Filter("dest", new Vector3(0f, 3f, 0f));
		var combiner = new GameObject("combiner").AddComponent<MeshCombiner>();
		combiner.dest = dest;
		combiner.toCombine = new List<MeshFilter> { a, dest };
		try
		{
			EnginePlayer.Frame(0.02f);

			Mesh merged = dest.sharedMesh;
			// a at z=5 gives (0,0,5), (1,0,5), (0,1,5), and dest at y=3 gives (0,3,0), (1,3,0),
			// (0,4,0). The second triangle's indices are shifted by 3.
			Assert.Equal(new[] { new Vector3(0f, 0f, 5f), new Vector3(1f, 0f, 5f), new Vector3(0f, 1f, 5f), new Vector3(0f, 3f, 0f), new Vector3(1f, 3f, 0f), new Vector3(0f, 4f, 0f) }, merged.vertices);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, merged.triangles);
			// dest is moved to the origin because its mesh now holds world positions. Being a
			// source itself, dest stays active.
			Assert.Equal(Vector3.zero, dest.transform.position);
			Assert.False(a.gameObject.activeSelf);
			Assert.True(dest.gameObject.activeSelf);
		}
		finally
		{
			// The objects are destroyed even when an assert fails, because the engine scene is
			// shared by the tests in this collection.
			foreach (Component c in new Component[] { a, dest, combiner }) Object.DestroyImmediate(c.gameObject);
		}
	}

	/// <summary>
	/// The comparison uses a 1e-4 tolerance on the length of the difference, since the normals are
	/// normalized floats.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1E-4f, expected + " != " + actual); }

	[Fact]
	public void SoftNormalsMergeSplitVerticesOnlyWithinTheAngle()
	{
		// A floor triangle (normal up) and a wall triangle (normal forward) meet at a right angle
		// along an edge whose two vertices are split (0/3 and 2/4). Vertex 6 is in no triangle.
		var mesh = new Mesh
		{
			vertices = new[] { Vector3.zero, Vector3.forward, Vector3.right, Vector3.zero, Vector3.right, Vector3.up, new Vector3(5f, 5f, 5f) },
			triangles = new[] { 0, 1, 2, 3, 4, 5 },
		};
		Vector3 diagonal = new Vector3(0f, 1f, 1f).normalized;

		// At 100 degrees, the 90 degree seam is merged: the pairs 0/3 and 2/4 both get up plus
		// forward, normalized, which is (0,1,1)/√2. Vertices 1 and 5 have no twin and keep their
		// face normal, and vertex 6 gets zero.
		Vector3[] wide = MeshUtils.RecalculateNormals(mesh, 100f);
		Near(diagonal, wide[0]);
		Near(diagonal, wide[4]);
		Near(Vector3.up, wide[1]);
		Near(Vector3.forward, wide[5]);
		Near(Vector3.zero, wide[6]);

		// At 80 degrees, the seam stays split and each twin keeps its own face's normal.
		Vector3[] narrow = MeshUtils.RecalculateNormals(mesh, 80f);
		Near(Vector3.up, narrow[0]);
		Near(Vector3.forward, narrow[3]);
		Near(Vector3.up, narrow[2]);
		Near(Vector3.forward, narrow[4]);
	}
}
