// Stand-in for the Unity engine's renderers and meshes (not Unity): nothing is
// drawn; renderers, meshes and materials keep what the code sets on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _sharedMaterials = new Material[0];
		bool ownMaterials;

		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;

		/// <summary>Set and read as a copy of the array, as the code expects when it reuses its own array.</summary>
		public Material[] sharedMaterials
		{
			get { return _sharedMaterials; }
			set { _sharedMaterials = (Material[])value.Clone(); ownMaterials = false; }
		}

		public Material sharedMaterial
		{
			get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		/// <summary>The first read gives this renderer its own copies of its shared materials.</summary>
		public Material[] materials
		{
			get
			{
				if (!ownMaterials)
				{
					_sharedMaterials = Array.ConvertAll(_sharedMaterials, m => m != null ? new Material(m) : null);
					ownMaterials = true;
				}
				return _sharedMaterials;
			}
		}

		public Material material
		{
			get
			{
				if (_sharedMaterials.Length == 0) _sharedMaterials = new[] { new Material() };
				return materials[0];
			}
			set { sharedMaterial = value; }
		}

		/// <summary>World bounds of the mesh in this object's MeshFilter.</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
				Matrix4x4 m = transform.localToWorldMatrix;
				if (mesh == null || mesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
				var b = new Bounds(m.MultiplyPoint3x4(mesh.vertices[0]), Vector3.zero);
				foreach (Vector3 v in mesh.vertices) b.Encapsulate(m.MultiplyPoint3x4(v));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class LineRenderer : Renderer
	{
		readonly Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>Reading it gives the filter a new empty mesh when it has none.</summary>
		public Mesh mesh
		{
			get { return sharedMesh ?? (sharedMesh = new Mesh()); }
			set { sharedMesh = value; }
		}
	}

	/// <summary>One submesh of vertices, triangles, uvs and colors, kept as set.</summary>
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color32[] colors32 = new Color32[0];

		public int subMeshCount { get { return 1; } }

		public int[] GetTriangles(int submesh) { return (int[])triangles.Clone(); }

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors32 = new Color32[0];
		}

		// Nothing is lit or culled here: normals and bounds are not kept (Renderer.bounds reads the vertices).
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }

		/// <summary>Joins the meshes' vertices and triangles into this one submesh, moved by each transform when asked.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new List<Vector3>();
			var tris = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null) continue;
				foreach (int t in ci.mesh.triangles) tris.Add(t + verts.Count);
				foreach (Vector3 v in ci.mesh.vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
			}
			Clear();
			vertices = verts.ToArray();
			triangles = tris.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public static class QualitySettings
	{
		/// <summary>Nothing is drawn headless, so the lowest level.</summary>
		public static int GetQualityLevel() { return 0; }
	}

	public static class ColorUtility
	{
		/// <summary>Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA".</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = Color.white;
			if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
			string hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
			{
				var wide = new System.Text.StringBuilder();
				foreach (char c in hex) wide.Append(c).Append(c);
				hex = wide.ToString();
			}
			if (hex.Length == 6) hex += "FF";
			if (hex.Length != 8 || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
