/*
 * On start, merges every submesh of the listed MeshFilters into one mesh on dest and deactivates
 * the sources. Each submesh becomes a CombineInstance carrying its object's local-to-world matrix.
 * CombineMeshes merges them into a single submesh with those matrices applied, and dest is then
 * reset to the identity transform so the world-space vertices are not transformed twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshCombiner : MonoBehaviour
{
    public MeshFilter dest;
    public List<MeshFilter> toCombine;

    void Start()
    {
        List<CombineInstance> combines = new List<CombineInstance>();
        foreach (var meshFilter in toCombine)
        {
            for (int i = 0; i < meshFilter.sharedMesh.subMeshCount; i++)
            {
                CombineInstance ci = new CombineInstance()
                {
                    mesh = meshFilter.sharedMesh,
                    subMeshIndex = i,
                    transform = meshFilter.transform.localToWorldMatrix
                };
                combines.Add(ci);
            }
        }

        Mesh m = new Mesh();
        m.CombineMeshes(combines.ToArray(), true, true);
        dest.mesh = m;

        dest.transform.position = Vector3.zero;
        dest.transform.rotation = Quaternion.identity;
        dest.transform.localScale = Vector3.one;
        foreach (var meshFilter in toCombine)
        {
            // dest stays active when it also appears in toCombine.
            if(meshFilter != dest)
                meshFilter.gameObject.SetActive(false);
        }
    }
}
