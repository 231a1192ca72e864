/*
 * Writes each vertex's recalculated normal into its vertex color, on a skinned renderer or on a
 * mesh filter of the same object. It runs at spawn through the SpawnStart hook added in OnCreate,
 * or by hand from the context menu.
 */
using System;
using UnityEngine;

public class BakeSoftNormalsToVertexColors : Spawnable
{
    /// <summary>
    /// Passed as the angle argument to MeshUtils.RecalculateNormals on both mesh paths.
    /// </summary>
    private const float maxAngleBetweenNormalsToMergeVertsDegrees = 360.0f;

    /// <summary>
    /// The copy made for the skinned renderer, kept so a second bake reuses it instead of
    /// instantiating another copy.
    /// </summary>
    private Mesh bakedSkinnedMesh;

    public override void OnCreate()
    {
        base.OnCreate();
        SpawnStart += BakeSoftNormalsIntoVertexColor;
    }

    [ContextMenu("StuffSoftNormalsIntoVertexColor")]
    public void BakeSoftNormalsIntoVertexColor()
    {
        var renderer = GetComponent<Renderer>();
        var rendererSkinned = renderer as SkinnedMeshRenderer;
        if (rendererSkinned != null)
        {
            // The earlier copy is reused only while the renderer still points at it; otherwise
            // sharedMesh is copied, so colour writes land on the copy and not on the source mesh.
            var m = (bakedSkinnedMesh != null && rendererSkinned.sharedMesh == bakedSkinnedMesh)
                ? bakedSkinnedMesh
                : UnityEngine.Object.Instantiate(rendererSkinned.sharedMesh);
            var normals = MeshUtils.RecalculateNormals(m, maxAngleBetweenNormalsToMergeVertsDegrees);
            Color32[] colors = new Color32[normals.Length];
            for (int i = 0; i < normals.Length; i++)
            {
                var normal = normals[i];

                // Colors are 0-1 so we scale and offset it.
                float r = normal.x * 0.5f + 0.5f;
                float g = normal.y * 0.5f + 0.5f;
                float b = normal.z * 0.5f + 0.5f;

                // Example: a component of -1 maps to 0 and then byte 0, a component of 0 maps to
                // 0.5 and truncates to 127, and a component of 1 maps to 255.
                byte red = (byte)(r * 255);
                byte green = (byte)(g * 255);
                byte blue = (byte)(b * 255);

                colors[i] = new Color32(red, green, blue, 255);
            }
            m.colors32 = colors;
            rendererSkinned.sharedMesh = m;
            bakedSkinnedMesh = m;
        }

        var meshFilter = renderer.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            // Unlike the skinned path, this path edits the mesh filter's sharedMesh in place and
            // makes no copy.
            var m = meshFilter.sharedMesh;
            var normals = MeshUtils.RecalculateNormals(m, maxAngleBetweenNormalsToMergeVertsDegrees);
            Color32[] colors32 = new Color32[normals.Length];
            for (int i = 0; i < normals.Length; i++)
            {
                var normal = normals[i];

                // Colors are 0-1 so we scale and offset it.
                float r = normal.x * 0.5f + 0.5f;
                float g = normal.y * 0.5f + 0.5f;
                float b = normal.z * 0.5f + 0.5f;

                byte red = (byte)(r * 255);
                byte green = (byte)(g * 255);
                byte blue = (byte)(b * 255);

                colors32[i] = new Color32(red, green, blue, 255);
            }
            m.colors32 = colors32;
            meshFilter.sharedMesh = m;
        }
    }
}
