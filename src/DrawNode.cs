/*
 * Builds a flat Unity mesh for one styled section of a drawing path and assigns it a material.
 * Setup stores a DrawPath and a section description, then calls Gen. Gen empties four parallel
 * buffers (positions, colors, UVs and triangle indices), picks a generator by section type, and
 * copies the buffers into the MeshFilter's mesh. Fill generators triangulate the point list as a
 * fan, a centered fan, mirrored rails or independent quads, while path generators extrude a stroke
 * beside the points. Generators that texture along the path call GenStrideCoef, which fills a
 * cached table of cumulative distances; Gen invalidates that table by zeroing PathLength. DrawPath
 * carries the points, optional normals, loop flag and width clamp that the generators read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Pooled renderer for one drawing section. Gen is public and rereads path and section on every
/// call, so the mesh can be rebuilt after the stored path is edited.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DrawNode : PoolObject
{


    [PrepopulateComponent]
    [SerializeField]
    MeshRenderer mr;
    [PrepopulateComponent]
    [SerializeField]
    MeshFilter mf;

    /// <summary>
    /// Source geometry. Every generator reads Points, and the path generators also read Normals,
    /// IsLoop and StrokeWidthClamp.
    /// </summary>
    DrawPath path;
    /// <summary>
    /// The type field selects the generator; the color, stroke, corner, stride and material fields
    /// shape the result.
    /// </summary>
    ProtoDraw.Section section;
    /// <summary>
    /// Resolved from the section's color reference at the start of every Gen and written into every
    /// vertex color.
    /// </summary>
    public Color32 sectionColor;

    /// <summary>
    /// Parallel vertex buffers: verts, colors and uvs always grow together, so index k in each
    /// describes one vertex, and triangles holds index triples into them. They are emptied at the
    /// start of each Gen rather than reallocated.
    /// </summary>
    DrawArray_Vector3 verts = new DrawArray_Vector3();
    DrawArray<Color32> colors = new DrawArray<Color32>();
    DrawArray<Vector2> uvs = new DrawArray<Vector2>();
    DrawArray<int> triangles = new DrawArray<int>();

    [HardcodedAssetReference(typeof(Material))]
    public static readonly AssetManagerRef drawMatDbg = new AssetManagerRef("DrawUV");

    /// <summary>
    /// Strip UV ends: v = 0 marks the vertex on the path or at a fan center, and v = 1 marks the
    /// vertex pushed out by the stroke offset or lying on the fan rim.
    /// </summary>
    static Vector2 uv00 = new Vector2(0.0f, 0.0f);
    static Vector2 uv01 = new Vector2(0.0f, 1.0f);
    /// <summary>
    /// PathLength is the total path length, and PathProgress[k] is the distance from point 0 to
    /// point k. For loops, one extra last entry holds the length including the closing segment. A
    /// PathLength of zero means the table must be rebuilt.
    /// </summary>
    float PathLength = 0.0f;
    List<float> PathProgress = new List<float>();

    public override void OnCreate()
    {
        // Fetched before base.OnCreate runs, so Gen can use the renderer and filter without
        // further lookups.
        mr = GetComponent<MeshRenderer>();
        mf = GetComponent<MeshFilter>();
        base.OnCreate();
    }

	public void Setup(DrawPath path, ProtoDraw data, ProtoDraw.Section section)
	{
        // DrawPath is a class, so this keeps a reference; later edits to its points appear on the
        // next Gen.
        this.path = path;
        this.section = section;
        Gen();
	}

    public void Gen()
    {
        List<Vector3> points = path.Points;
        sectionColor = section.colorRef.Data<ProtoColor>().color;
        // Zeroing the length invalidates the cached PathProgress table, so EnsurePathProgress
        // recomputes it from the current points during this pass.
        PathLength = 0.0f;

        verts.Clear();
        uvs.Clear();
        triangles.Clear();
        colors.Clear();


        switch (section.type)
        {
            // Triangle fan anchored at the first point: from the third point on, each point forms
            // a triangle with point 0 and its predecessor. Index 0 is valid because the buffers
            // were just cleared. With 4 points the triangles are (0,2,1) and (0,3,2), and fewer
            // than 3 points give no triangles.
            case ProtoDraw.Section.EType.FillSweep:
            {
                for (int i = 0; i < points.Count; i += 1)
                {
                    verts.Add(points[i]);
                    colors.Add(sectionColor);
                    uvs.Add(Vector2.zero);
                    if (i > 1)
                    {
                        triangles.Add(0);
                        triangles.Add(verts.Count - 1);
                        triangles.Add(verts.Count - 2);
                    }

                }
                break;
            }
            case ProtoDraw.Section.EType.FillCentered:
                {
                    // An empty list leaves the buffers empty, so the mesh below stays cleared; the
                    // check also prevents dividing by zero in the average.
                    if (points.Count == 0)
                        break;

                    // The fan center is the plain mean of the points, e.g. (0,0,0), (2,0,0),
                    // (2,0,2) and (0,0,2) give (1,0,1).
                    var center = Vector3.zero;
                    for (int i = 0; i < points.Count; i += 1)
                    {
                        center += points[i];
                    }
                    center = center / points.Count;

                    // A zero coefficient means nothing varies along the path, so a single shared
                    // center vertex is enough. Otherwise every edge gets its own triangle so it
                    // can carry its own u.
                    float u = GenStrideCoef();
                    if (u == 0.0f)
                    {
                        GenFillCenteredSimple(center);
                    }
                    else
                    {
                        GenFillCenteredSplit(center, u);
                    }
                    break;
                }
            case ProtoDraw.Section.EType.FillQuads:
                {
                    GenFillQuads();
                    break;
                }
            case ProtoDraw.Section.EType.FillQuadList:
                {
                    GenFillQuadList();
                    break;
                }
            // All three stroke types share GenPath, which switches on the type again.
            case ProtoDraw.Section.EType.PathInterior:
            case ProtoDraw.Section.EType.PathSimple:
            case ProtoDraw.Section.EType.PathExterior:
                {
                    GenPath();
                    break;
                }
        }


        // The existing mesh is reused and cleared first, so an older, longer triangle list cannot
        // index past the new vertex array while the arrays are replaced.
        var m = mf.sharedMesh;
        if (m == null)
        {
            mf.sharedMesh = m = new Mesh();
        }
        m.Clear();

        // With no vertices the mesh stays cleared and the bounds check is skipped.
        if (verts.Count > 0)
        {
            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the current vertex count.
            m.vertices = verts.ToArray();
            m.uv = uvs.ToArray();
            m.triangles = triangles.ToArray();
            m.colors32 = colors.ToArray();
            m.RecalculateNormals();
            m.RecalculateBounds();


            ValidateBounds();
        }

        // In play mode DrawMgr supplies a material keyed by the section's material, texture and
        // amountSolid; assigning Renderer.material gives this renderer its own instance. Outside
        // play mode a shared debug material is assigned through sharedMaterial, so no per-renderer
        // copy is made in the editor.
        if (Application.isPlaying)
        {
            mr.material = DrawMgr.inst.GetMaterial(section.material, section.texture, section.amountSolid);
        }
        else
        {
            mr.sharedMaterial = AssetManager.Load<Material>(drawMatDbg);
        }
    }


    /// <summary>
    /// Checks the renderer's world bounds for NaN or negative infinity in any center or size
    /// component. If one is found, or reading the bounds throws, it logs every vertex position as
    /// one comma-separated list so the offending input point can be found.
    /// </summary>
    void ValidateBounds()
    {
        Bounds b;
        bool result = true;
        try
        {
            b = mr.bounds;
            result = result && !ValidateF(b.center.x);
            result = result && !ValidateF(b.center.y);
            result = result && !ValidateF(b.center.z);
            result = result && !ValidateF(b.size.x);
            result = result && !ValidateF(b.size.y);
            result = result && !ValidateF(b.size.z);
        }
        catch (System.Exception e)
        {
            result = false;
            Debug.LogError(e.ToString());
        }

        if (result == false)
        {
            StringBuilder sb = new StringBuilder();

            // A comma is written before every vertex except the first.
            bool fIsFirst = true;
            for (int i = 0; i < verts.Count; i+= 1)
            {
                var v = verts[i];
                if (fIsFirst == false)
                {
                    sb.Append(',');
                }
                fIsFirst = false;
                sb.Append(v.ToString());
            }


            Debug.LogErrorFormat("BoundsValidationFail : {0}", sb.ToString());
        }
    }

    /// <summary>
    /// Returns true for a bad value, which is why each caller negates it.
    /// </summary>
    bool ValidateF(float f)
    {
        return float.IsNaN(f) || (float.IsNegativeInfinity(f));
    }

    /// <summary>
    /// Fan around one center vertex. The center gets v = 0 and the rim points get v = 1,
    /// consecutive rim points form triangles with the center, and a final triangle joins the last
    /// point back to the first. Offsets are relative to vertStart. For three points after a center
    /// at index 0, the triangles are (0,2,1), (0,3,2) and then the closing (0,1,3).
    /// </summary>
    void GenFillCenteredSimple(Vector3 center)
    {
        var vertStart = verts.Count;

        var points = path.Points;
        verts.Add(center);
        colors.Add(sectionColor);
        uvs.Add(uv00);
        for (int i = 0; i < points.Count; i += 1)
        {
            verts.Add(points[i]);
            colors.Add(sectionColor);
            uvs.Add(uv01);
            if (i > 0)
            {
                triangles.Add(vertStart);
                triangles.Add(verts.Count - 1);
                triangles.Add(verts.Count - 2);
            }

        }
        // The closing triangle is added whether or not the path is a loop, so the fan always
        // covers a closed outline.
        triangles.Add(vertStart);
        triangles.Add(vertStart + 1);
        triangles.Add(verts.Count - 1);
    }



    /// <summary>
    /// Emits an independent triangle per edge and duplicates the center each time, so u can follow
    /// PathProgress edge by edge; v runs from 0 at the center to 1 at the rim. Open paths give
    /// Count - 1 edges, and loops add the edge from the last point back to point 0.
    /// </summary>
    void GenFillCenteredSplit(Vector3 center, float xStrideCoef)
    {
        var points = path.Points;

        int loopCount = points.Count;
        if (path.IsLoop)
            loopCount += 1;

        for (int i = 0; i < loopCount - 1; i+= 1)
        {
            // The modulo wraps only the closing edge of a loop, whose iR becomes 0.
            int iL = i % points.Count;
            int iR = (i + 1) % points.Count;

            float u = 0.0f;
            if (xStrideCoef > 0.0f)
            {
                u = PathProgress[i] * xStrideCoef;
            }

            verts.Add(center);
            verts.Add(points[iL]);
            verts.Add(points[iR]);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            uvs.Add(new Vector2(u, 0.0f));
            uvs.Add(new Vector2(u, 1.0f));
            uvs.Add(new Vector2(u, 1.0f));
            triangles.Add(verts.Count - 3);
            triangles.Add(verts.Count - 1);
            triangles.Add(verts.Count - 2);

        }

    }

    /// <summary>
    /// Treats the point list as two rails, the first half running forward and the second half
    /// running back, and bridges mirrored points with quads. With 6 points it builds quads
    /// (0,1,4,5) and (1,2,3,4), pairing point k with point Count-1-k. With 7 points, point 3 is
    /// left out.
    /// </summary>
    void GenFillQuads()
    {
        // The coefficient is halved because PathProgress measures distance along the whole list,
        // which runs down one rail and back along the other.
        float xStrideCoef = GenStrideCoef() / 2.0f;
        var points = path.Points;

        for (int i = 0; i < (points.Count / 2 - 1); i += 1)
        {
            int iL = i;
            int iR = i + 1;

            // Mirror indices: ipL is opposite iR, and ipR is opposite iL.
            int ipL = points.Count - 1 - iR;
            int ipR = points.Count - 1 - iL;

            verts.Add(points[iL]);
            verts.Add(points[iR]);
            verts.Add(points[ipL]);
            verts.Add(points[ipR]);

            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);

            float uL = 0.0f;
            float uR = 0.0f;
            if (xStrideCoef > 0.0f)
            {
                // u comes only from the forward rail's progress, so both rails share the same u
                // across each quad.
                uL = PathProgress[i] * xStrideCoef;
                uR = PathProgress[iR] * xStrideCoef;
            }


            uvs.Add(new Vector2(uL, 0.0f));
            uvs.Add(new Vector2(uR, 0.0f));
            uvs.Add(new Vector2(uR, 1.0f));
            uvs.Add(new Vector2(uL, 1.0f));

            // Triangles (v0,v2,v1) and (v0,v3,v2) split the quad along the diagonal from iL to
            // ipL.
            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 2);
            triangles.Add(verts.Count - 3);
            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 1);
            triangles.Add(verts.Count - 2);

        }
    }

    /// <summary>
    /// Each run of four consecutive points becomes an independent quad with a full 0 to 1 UV
    /// square. A trailing group of fewer than four is ignored, e.g. 9 points give quads from points
    /// 0-3 and 4-7.
    /// </summary>
    void GenFillQuadList()
    {
        var points = path.Points;

        for (int i = 0; i < points.Count - 3; i += 4)
        {
            int iL = i;
            int iR = i + 1;

            int ipL = i + 2;
            int ipR = i + 3;

            verts.Add(points[iL]);
            verts.Add(points[iR]);
            verts.Add(points[ipL]);
            verts.Add(points[ipR]);

            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);

            uvs.Add(new Vector2(0.0f, 0.0f));
            uvs.Add(new Vector2(1.0f, 0.0f));
            uvs.Add(new Vector2(1.0f, 1.0f));
            uvs.Add(new Vector2(0.0f, 1.0f));

            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 2);
            triangles.Add(verts.Count - 3);
            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 1);
            triangles.Add(verts.Count - 2);

        }
    }

    /// <summary>
    /// Exterior strokes use joined corners only when the corner style is Join. Every other corner
    /// style builds separate segment quads plus optional corner pieces.
    /// </summary>
    void GenPath()
    {
        switch (section.type)
        {
            case ProtoDraw.Section.EType.PathSimple:
            {
                GenPathUnJoined_Simple();
                break;
            }
            case ProtoDraw.Section.EType.PathInterior:
                {
                    GenPath_Interior();
                    break;
                }
            case ProtoDraw.Section.EType.PathExterior:
                {
                    if(section.corner == ProtoDraw.Section.ECorner.Join)
                    {
                        GenPathJoined_Exterior();
                    }
                    else
                    {
                        GenPathUnJoined_Exterior();
                    }
                    break;
                }
        }
    }





    /// <summary>
    /// One continuous strip with two vertices per point: the point itself and the point moved by
    /// the offset. The offset comes from Normals when the list is present, otherwise from the
    /// perpendiculars of the two adjacent edges, summed and given a fixed scale.
    /// </summary>
    void GenPathJoined_Interior()
    {
        List<Vector3> points = path.Points;
        List<Vector3> normals = path.Normals;
        int loopCount = points.Count;
        // For loops, the first point is visited again at the end with u at the full length, so the
        // strip closes without u wrapping back to zero.
        if (path.IsLoop)
            loopCount += 1;

        float xStrideCoef = GenStrideCoef();
        var p0 = points[0];
        for (int i = 0; i < loopCount; i += 1)
        {
            int iP = i % points.Count;
            var p = points[iP];

            float u = 0.0f;
            if (xStrideCoef > 0.0f)
            {
                u = PathProgress[i] * xStrideCoef;
            }

            Vector3 offset;
            if (normals != null)
            {
                offset = normals[iP] * section.strokeWidth;
            }
            else
            {
                // Neighbour indices wrap even on open paths, so the end points also blend in the
                // segment between the last and first points.
                int iPrev = (i + points.Count - 1) % points.Count;
                var pPrev = points[iPrev];
                Vector3 prevDir = p - pPrev;
                Vector3 prevDirNorm = Vector3.Normalize(prevDir);
                // Crossing with Vector3.down gives a horizontal perpendicular; a direction of +X
                // yields -Z.
                Vector3 prevOffset = Vector3.Cross(prevDirNorm, Vector3.down);

                int iNext = (i + 1) % points.Count;
                var pNext = points[iNext];
                Vector3 nextDir = pNext - p;
                Vector3 nextDirNorm = Vector3.Normalize(nextDir);
                Vector3 nextOffset = Vector3.Cross(nextDirNorm, Vector3.down);
                offset = ((prevOffset + nextOffset) * MathUtils.Sqrt2Half) * section.strokeWidth;
            }

            verts.Add(p);
            verts.Add(p + offset);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            uvs.Add(new Vector2(u, 0.0f));
            uvs.Add(new Vector2(u, 1.0f));
            // Vertex k*2 is the point and k*2+1 is the offset point. Each new pair forms triangles
            // (prev point, point, prev offset) and (prev offset, point, offset) with the previous
            // pair.
            if (i > 0)
            {
                triangles.Add(verts.Count - 4);
                triangles.Add(verts.Count - 2);
                triangles.Add(verts.Count - 3);

                triangles.Add(verts.Count - 3);
                triangles.Add(verts.Count - 2);
                triangles.Add(verts.Count - 1);
            }
        }
    }
    /// <summary>
    /// Same strip layout and UVs as the interior variant. The differences are that an empty Normals
    /// list counts as absent, the stroke width can be clamped, and computed offsets go through
    /// CalcCorner.
    /// </summary>
    void GenPathJoined_Exterior()
    {
        List<Vector3> points = path.Points;
        List<Vector3> normals = path.Normals;
        // Treating an empty list as null makes the computed corner offsets apply instead of
        // indexing into an empty list.
        if (normals != null && normals.Count == 0)
            normals = null;

        // The clamp applies only when positive and smaller. A width of 2 with a clamp of 0.5
        // becomes 0.5, and a clamp of 0 leaves 2.
        float strokeWidth = section.strokeWidth;
        if (path.StrokeWidthClamp > 0.0f && path.StrokeWidthClamp < strokeWidth)
            strokeWidth = path.StrokeWidthClamp;

        int loopCount = points.Count;
        if (path.IsLoop)
            loopCount += 1;


        float xStrideCoef = GenStrideCoef();
        var p0 = points[0];
        for (int i = 0; i < loopCount; i += 1)
        {
            int iP = i % points.Count;
                    var p = points[iP];

                    float u = 0.0f;
                    if (xStrideCoef > 0.0f)
                    {
                        u = PathProgress[i] * xStrideCoef;
                    }

                    Vector3 offset;
                    if (normals != null)
                    {
                        offset = normals[iP]  * strokeWidth;
                    }
                    else
                    {
                        int iPrev = (i + points.Count - 1) % points.Count;
                        var pPrev = points[iPrev];
                        Vector3 prevDir = p - pPrev;
                        Vector3 prevDirNorm = Vector3.Normalize(prevDir);
                        Vector3 prevOffset = KTUtils.RotateN90_XZ(prevDirNorm);


                        int iNext = (i + 1) % points.Count;
                        var pNext = points[iNext];
                        Vector3 nextDir = pNext - p;
                        Vector3 nextDirNorm = Vector3.Normalize(nextDir);
                        Vector3 nextOffset = KTUtils.RotateN90_XZ(nextDirNorm);
                        // Both inputs are perpendiculars of normalized edge directions, and
                        // CalcCorner turns them into a single corner offset.
                        offset = CalcCorner(prevOffset, nextOffset, section.dotAdjustStrokeWidth, strokeWidth);
                    }

            verts.Add(p);
            verts.Add(p + offset);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            uvs.Add(new Vector2(u, 0.0f));
            uvs.Add(new Vector2(u, 1.0f));
            if (i > 0)
            {
                triangles.Add(verts.Count - 4);
                triangles.Add(verts.Count - 2);
                triangles.Add(verts.Count - 3);

                triangles.Add(verts.Count - 3);
                triangles.Add(verts.Count - 2);
                triangles.Add(verts.Count - 1);
            }
        }
    }

    /// <summary>
    /// Same strip and corner handling as the joined exterior stroke, but each pair is (p - offset,
    /// p), so the band grows on the opposite side of the offset. UVs are fixed at u = 0 with v = 0
    /// and 1, so xStride has no effect here.
    /// </summary>
    void GenPath_Interior()
    {

                float strokeWidth = section.strokeWidth;
                if (path.StrokeWidthClamp > 0.0f && path.StrokeWidthClamp < strokeWidth)
                    strokeWidth = path.StrokeWidthClamp;

        var points = path.Points;
        var normals = path.Normals;
                if (normals != null && normals.Count == 0)
				    normals = null;
        int loopCount = points.Count;
        if (path.IsLoop)
            loopCount += 1;

        for (int i = 0; i < loopCount; i += 1)
        {
            int iP = i % points.Count;
            var p = points[iP];

            Vector3 offset;
            if (normals != null)
            {
                offset = normals[iP] * strokeWidth;
            }
            else
            {
                int iPrev = (i + points.Count - 1) % points.Count;
                var pPrev = points[iPrev];
                Vector3 prevDir = p - pPrev;
                Vector3 prevDirNorm = Vector3.Normalize(prevDir);
                Vector3 prevOffset = KTUtils.RotateN90_XZ(prevDirNorm);


                int iNext = (i + 1) % points.Count;
                var pNext = points[iNext];
                Vector3 nextDir = pNext - p;
                Vector3 nextDirNorm = Vector3.Normalize(nextDir);
                Vector3 nextOffset = KTUtils.RotateN90_XZ(nextDirNorm);
                offset = CalcCorner(prevOffset, nextOffset, section.dotAdjustStrokeWidth, strokeWidth);
            }

            Vector3 p0 = p - offset;
            verts.Add(p0);
            verts.Add(p);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            uvs.Add(uv00);
            uvs.Add(uv01);
            if (i > 0)
            {
                triangles.Add(verts.Count - 4);
                triangles.Add(verts.Count - 2);
                triangles.Add(verts.Count - 3);

                triangles.Add(verts.Count - 3);
                triangles.Add(verts.Count - 2);
                triangles.Add(verts.Count - 1);
            }
        }
    }


    /// <summary>
    /// Combines the perpendiculars of the incoming and outgoing edges into one corner offset. With
    /// dot adjustment, the sum is divided by dot(sum, ACNR), which for unit inputs is 1 + cos of
    /// the turn angle. This keeps the corner point strokeWidth away from both edge lines. A
    /// straight run gives sum 2n, a = 2 and offset n*w; a right angle gives a = 1 and an offset of
    /// length w*sqrt(2).
    /// </summary>
    Vector3 CalcCorner(Vector3 ACNR, Vector3 BANR, bool dotAdjustStrokeWIdth, float strokeWidth)
    {
        if (dotAdjustStrokeWIdth)
        {
            Vector3 sum = ACNR + BANR;
            float a = Vector3.Dot(sum, ACNR);
            // Near a full reversal the divisor approaches zero and the miter would shoot out.
            // Below 0.1 it is replaced by 1, which caps the spike.
            if (a < 0.1f)
            {
                a = 1.0f;
            }
            return sum * (strokeWidth / (a));
        }

        // Without dot adjustment the scale is the same at every turn angle, so the stroke width at
        // a corner varies with its sharpness.
        return ((ACNR + BANR) * MathUtils.Sqrt2Half) * strokeWidth;
    }





    /// <summary>
    /// Builds one quad per edge from each point to the next, offset by the full stroke width. The
    /// loop runs Count times and the indices wrap, so the last point always joins back to the first
    /// whatever IsLoop says. Unless the corner style is Flush, each quad is followed by a fan
    /// around p1 that fills the wedge between this edge's offset and the next edge's offset.
    /// </summary>
    void GenPathUnJoined_Exterior()
    {
        var points = path.Points;
        for (int i = 0; i < points.Count; i += 1)
        {
            int i0 = i;
            int i1 = (i + 1) % points.Count;
            int i2 = (i + 2) % points.Count;

            var p0 = points[i0];
            var p1 = points[i1];

            var dir = (p1 - p0);
            var dirNorm = Vector3.Normalize(dir);
            var offset = Vector3.Cross(dirNorm, Vector3.down);
            Vector3 offsetWidth = offset * section.strokeWidth;


            // Quad order: p0, p0 outer, p1 outer, p1, with v = 0 on the path side and v = 1 on the
            // outer side.
            verts.Add(p0);
            verts.Add((p0 + offsetWidth));
            verts.Add((p1 + offsetWidth));
            verts.Add(p1);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            uvs.Add(uv00);
            uvs.Add(uv01);
            uvs.Add(uv01);
            uvs.Add(uv00);
            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 2);
            triangles.Add(verts.Count - 3);

            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 1);
            triangles.Add(verts.Count - 2);

            if (section.corner != ProtoDraw.Section.ECorner.Flush)
            {
                var p2 = points[i2];
                var dirNext = (p2 - p1);

                // The y component of the cross product gives the turn direction. The order of the
                // two offsets around p1 reverses with the turn, so dirRight flips the winding to
                // keep the corner fan facing the same way as the quads.
                var dot = Vector3.Cross(dir, dirNext);
                bool dirRight = dot.y < 0;

                var dirNextNorm = Vector3.Normalize(dirNext);
                var offsetNext = Vector3.Cross(dirNextNorm, Vector3.down);
                Vector3 offsetNextWidth = offsetNext * section.strokeWidth;

                switch (section.corner)
                {
                    // Bevel: a single triangle from p1 to the two edge offsets.
                    case ProtoDraw.Section.ECorner.Cut:
                        {
                            verts.Add(p1);
                            verts.Add(p1 + offsetWidth);
                            verts.Add(p1 + offsetNextWidth);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            uvs.Add(uv00);
                            uvs.Add(uv01);
                            uvs.Add(uv01);
                            if (dirRight)
                            {
                                triangles.Add(verts.Count - 3);
                                triangles.Add(verts.Count - 1);
                                triangles.Add(verts.Count - 2);
                            }
                            else
                            {
                                triangles.Add(verts.Count - 3);
                                triangles.Add(verts.Count - 2);
                                triangles.Add(verts.Count - 1);
                            }
                            break;
                        }
                    // One intermediate point on the summed offsets splits the wedge into two
                    // triangles.
                    case ProtoDraw.Section.ECorner.Rounded1:
                        {
                            var offsetMid = (offsetWidth + offsetNextWidth) * MathUtils.Sqrt2Half;

                            verts.Add(p1);
                            verts.Add((p1 + offsetWidth));
                            verts.Add((p1 + offsetMid));
                            verts.Add((p1 + offsetNextWidth));
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            uvs.Add(uv00);
                            uvs.Add(uv01);
                            uvs.Add(uv01);
                            uvs.Add(uv01);
                            if (dirRight)
                            {
                                triangles.Add(verts.Count - 4);
                                triangles.Add(verts.Count - 2);
                                triangles.Add(verts.Count - 3);

                                triangles.Add(verts.Count - 4);
                                triangles.Add(verts.Count - 1);
                                triangles.Add(verts.Count - 2);
                            }
                            else
                            {


                                triangles.Add(verts.Count - 4);
                                triangles.Add(verts.Count - 3);
                                triangles.Add(verts.Count - 2);
                                triangles.Add(verts.Count - 4);
                                triangles.Add(verts.Count - 2);
                                triangles.Add(verts.Count - 1);
                            }
                            break;
                        }
                    case ProtoDraw.Section.ECorner.Rounded2:
                        {
                            // Two intermediate points blend the offsets with weights 1.9 and 1.1
                            // (b = 3.0 - 1.9), one leaning toward each edge, and split the wedge
                            // into three triangles.
                            float a = 1.9f;
                            float b = 3.0f - a;
                            var offsetMid = (a * offsetWidth + b * offsetNextWidth) * MathUtils.Sqrt2Third;
                            var offsetMid2 = (a * offsetNextWidth + b * offsetWidth) * MathUtils.Sqrt2Third;

                            verts.Add(p1);
                            verts.Add((p1 + offsetWidth));
                            verts.Add((p1 + offsetMid));
                            verts.Add((p1 + offsetMid2));
                            verts.Add((p1 + offsetNextWidth));
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            colors.Add(sectionColor);
                            uvs.Add(uv00);
                            uvs.Add(uv01);
                            uvs.Add(uv01);
                            uvs.Add(uv01);
                            uvs.Add(uv01);
                            if (dirRight)
                            {
                                triangles.Add(verts.Count - 5);
                                triangles.Add(verts.Count - 3);
                                triangles.Add(verts.Count - 4);

                                triangles.Add(verts.Count - 5);
                                triangles.Add(verts.Count - 2);
                                triangles.Add(verts.Count - 3);

                                triangles.Add(verts.Count - 5);
                                triangles.Add(verts.Count - 1);
                                triangles.Add(verts.Count - 2);

                            }
                            else
                            {


                                triangles.Add(verts.Count - 5);
                                triangles.Add(verts.Count - 4);
                                triangles.Add(verts.Count - 3);

                                triangles.Add(verts.Count - 5);
                                triangles.Add(verts.Count - 3);
                                triangles.Add(verts.Count - 2);

                                triangles.Add(verts.Count - 5);
                                triangles.Add(verts.Count - 2);
                                triangles.Add(verts.Count - 1);
                            }
                            break;
                        }
                }
            }

        }
    }



	/// <summary>
	/// Centered stroke: each segment becomes its own quad extending half the stroke width on both
	/// sides of the line, e.g. a width of 2 puts vertices 1 unit each side. Open paths give Count -
	/// 1 segments, and loops add a closing segment back to point 0.
	/// </summary>
	void GenPathUnJoined_Simple()
	{
        var points = path.Points;

        float xStrideCoef = GenStrideCoef();

        int loopCount = points.Count - 1;
        if (path.IsLoop)
            loopCount += 1;

        for (int i = 0; i < loopCount; i += 1)
        {
            int iP0 = i;
            int iP1 = (i + 1) % points.Count;
            var p0 = points[iP0];
            var p1 = points[iP1];

            var dir = (p1 - p0);
            var dirNorm = Vector3.Normalize(dir);
            var offset = Vector3.Cross(dirNorm, Vector3.down);
            Vector3 offsetWidth = offset * section.strokeWidth * 0.5f;

            verts.Add(p0 - offsetWidth);
            verts.Add(p0 + offsetWidth);
            verts.Add(p1 + offsetWidth);
            verts.Add(p1 - offsetWidth);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);
            colors.Add(sectionColor);

            float u0 = 0.0f;
            float u1 = 0.0f;
            if (xStrideCoef > 0.0f)
            {
                u0 = PathProgress[iP0] * xStrideCoef;
                // This uses i + 1 rather than the wrapped index, so the closing segment of a loop
                // ends at PathProgress[Count]. That entry is the full length, which keeps u
                // increasing across the seam. For a 4-point loop the last segment runs from p3 to
                // p0 with u1 taken from PathProgress[4].
                u1 = PathProgress[i + 1] * xStrideCoef;
            }

            uvs.Add(new Vector2(u0, 0.0f));
            uvs.Add(new Vector2(u0, 1.0f));
            uvs.Add(new Vector2(u1, 1.0f));
            uvs.Add(new Vector2(u1, 0.0f));
            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 2);
            triangles.Add(verts.Count - 3);

            triangles.Add(verts.Count - 4);
            triangles.Add(verts.Count - 1);
            triangles.Add(verts.Count - 2);

        }
	}

    /// <summary>
    /// Returns the factor that turns distance along the path into u. A result of zero makes the
    /// callers leave u at zero and skip PathProgress; the Zero mode and any unlisted mode both
    /// return zero. Every other mode first builds the progress table, because Ceil and FixedLoops
    /// need PathLength.
    /// </summary>
    float GenStrideCoef()
    {
        float xStrideCoef;


        switch (section.xStrideMode)
        {
            default:
            case ProtoDraw.Section.EXStrideMode.Zero:
                {
                    xStrideCoef = 0.0f;
                    break;
                }
            case ProtoDraw.Section.EXStrideMode.Continual:
                {
                    EnsurePathProgress();
                    // u advances by 1 every xStride units. With an xStride of 2, a point 5 units
                    // along gets u = 2.5.
                    xStrideCoef = 1.0f / section.xStride;
                    break;
                }
            case ProtoDraw.Section.EXStrideMode.Ceil:
                {
                    EnsurePathProgress();
                    // Rounds the repeat count up so the texture ends on a whole repeat. A length
                    // of 10 and an xStride of 3 give ceil(3.33) = 4, a coefficient of 0.4 and u =
                    // 4 at the end.
                    float strides = Mathf.Ceil(PathLength / section.xStride);
                    xStrideCoef = strides / PathLength;
                    break;
                }
            case ProtoDraw.Section.EXStrideMode.FixedLoops:
                {
                    EnsurePathProgress();
                    // Here xStride acts as a repeat count over the whole path. With a length of 10
                    // and an xStride of 3, the final u is about 3.00003.
                    xStrideCoef = (section.xStride / PathLength) * 1.00001f /* Hack epsilong for float precision */;
                    break;
                }
        }
        return xStrideCoef;
    }


    /// <summary>
    /// Fills PathLength and PathProgress once per Gen. For points (0,0,0), (3,0,0) and (3,4,0), an
    /// open path gives [0,3,7] and length 7; as a loop it gives [0,3,7,12] and length 12, including
    /// the closing 5.
    /// </summary>
    void EnsurePathProgress()
    {
        // A path whose points all coincide keeps a length of zero, so it is recomputed on every
        // call; the check cannot tell that case from a stale table.
        if (PathLength != 0.0f)
            return;

        List<Vector3> points = path.Points;
        PathLength = 0.0f;
        PathProgress.Clear();
        PathProgress.Add(0.0f);
        int loopCount = points.Count;
        if (path.IsLoop)
            loopCount += 1;

        // A loop gets one extra iteration for the segment back to point 0, which produces Count +
        // 1 entries instead of Count.
        for (int i = 0; i < loopCount - 1; i += 1)
        {
            int iP0 = i % points.Count;
            int iP1 = (i+1) % points.Count;
            var p0 = points[iP0];
            var p1 = points[iP1];

            var seg = Vector3.Distance(p0, p1);
            PathLength += seg;
            PathProgress.Add(PathLength);
        }
    }


}

/// <summary>
/// Plain serializable description of one path for DrawNode: points, optional per-point normals,
/// loop flag, width clamp and a tag.
/// </summary>
[System.Serializable]
public class DrawPath
{
    public List<Vector3> Points = new List<Vector3>();
    /// <summary>
    /// Null when the path has no normals. When present, the generators index it by point index, so
    /// it needs one entry per point.
    /// </summary>
    public List<Vector3> Normals = null;
    public bool IsLoop = false;
    /// <summary>
    /// Zero or less disables the clamp; a positive value caps the stroke width in the exterior and
    /// interior path generators.
    /// </summary>
    public float StrokeWidthClamp = 0.0f;
    public EDrawTag Tag;

    public DrawPath()
    {

    }

    /// <summary>
    /// Resets the path for refilling. When normals are wanted, an existing list is cleared and
    /// reused, otherwise one is created; without normals the list is dropped to null. The width
    /// clamp always returns to zero.
    /// </summary>
    public void Clear(bool hasNormals, bool isLoop)
    {
        Points.Clear();
        if (hasNormals)
        {
            if (Normals == null)
            {
                Normals = new List<Vector3>();
            }
            Normals.Clear();
        }
        else
        {
            Normals = null;
        }

        IsLoop = isLoop;
        StrokeWidthClamp = 0.0f;
    }
}
