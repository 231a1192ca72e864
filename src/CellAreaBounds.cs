/*
 * Builds a flat ribbon mesh outlining a set of grid cells and writes it into the attached
 * MeshFilter. Show turns the area's occupancy grid into boundary edges on the (width+1) by
 * (height+1) corner lattice, walks those edges into corner paths and passes each path to AddPath.
 * AddPath lays the path out in a y-up frame, classifies every bend as straight, left or right, and
 * computes offset points for both sides of the ribbon. It then emits the edge pieces, dashed
 * through DrawSegment when requested, plus wedge fills at bends. Show finally rotates all buffered
 * vertices onto InteractionPlane.up and uploads them, so the dm buffer, upTransform and upInvert
 * are shared across these calls.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class CellAreaBounds : MonoBehaviour {
    /// <summary>
    /// Full ribbon width; each side is offset Width / 2 from the path's centreline.
    /// </summary>
    public float Width = .1f;
    /// <summary>
    /// Along-edge distance each dash end is pulled back from a break point, so every gap is 2 *
    /// Seperation long.
    /// </summary>
    public float Seperation = .1f;
    /// <summary>
    /// With 1, each path edge is one solid piece; with larger values, each edge is cut into
    /// SeperationSegments + 1 pieces.
    /// </summary>
    public int SeperationSegments = 2;

    [SerializeField]
    MeshFilter mf;

    [SerializeField]
    float inset = 0.0666f;

    public float Inset
    {
        get { return inset; }
        // Setting the value immediately rebuilds the mesh from lastArea when an area has been
        // shown.
        set {
            inset = value;
            if(lastArea != null)
                Show(lastArea);
        }
    }

    /// <summary>
    /// Vertex, UV, colour and triangle buffer that Show and AddPath append to and that is rebuilt
    /// into mf.mesh.
    /// </summary>
    DynamicMeshColors dm = new DynamicMeshColors();

    /// <summary>
    /// Editor callback: fetches the MeshFilter again and reassigns Inset so the setter redraws with
    /// the edited values.
    /// </summary>
    public void OnValidate()
    {
        mf = GetComponent<MeshFilter>();
        Inset = inset;
    }

    /// <summary>
    /// Empties the buffer and writes the empty result into the mesh; lastArea is kept, so a later
    /// Inset change draws that area again.
    /// </summary>
    public void Clear()
    {
        dm.Clear();
        dm.CreateMesh(mf.mesh);
    }

    /// <summary>
    /// Area from the most recent Show call, including null.
    /// </summary>
    CellArea lastArea;
    Quaternion upTransform;
    Quaternion upInvert;
    public float progress;

    public float progressSpeed = 3f;
    public float progressSpeedSprint = 10f;

    /// <summary>
    /// A null area yields an empty mesh; except's occupancy grid is only forwarded to AddPath.
    /// </summary>
    public void Show(CellArea area, CellArea except = null)
    {
        int w = MapHelper.inst.width;
        int h = MapHelper.inst.height;
        // A w by h cell grid has w + 1 by h + 1 corners.
        int x = w + 1;
        int y = h + 1;

        lastArea = area;

        dm.Clear();

        // AddPath accumulates into pathLength, so the sum is reset before any path is traced.
        pathLength = 0;

        if(area != null)
        {
            bool[,] occ = area.GetOccupancyGrid();

            // verts counts how many boundary edges end at each corner: 2 on a plain outline, 4
            // where two cells touch only diagonally. edges[y, x, n] marks an unused boundary edge
            // leaving that corner in direction n (0 = +x, 1 = +y, 2 = -x, 3 = -y), and each edge
            // is stored from both of its ends.
            int[,] verts = new int[y, x];
            bool[,,] edges = new bool[y, x, 4];

            bool[,] exps;
            if(except != null)
                exps = except.GetOccupancyGrid();
            else
                exps = null;

            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    // Each side of an occupied cell that faces the map border or an empty cell
                    // becomes a boundary edge. Example: a lone cell at (2,3) adds all four sides,
                    // so corners (2,3), (3,3), (2,4) and (3,4) each get a count of 2.
                    if(occ[j, i])
                    {
                        // Left side, from corner (i,j) to (i,j+1).
                        if(i == 0 || !occ[j, i - 1])
                        {
                            verts[j, i]++;
                            verts[j + 1, i]++;

                            edges[j, i, 1] = true;
                            edges[j + 1, i, 3] = true;
                        }

                        // Bottom side, from corner (i,j) to (i+1,j).
                        if (j == 0 || !occ[j - 1, i])
                        {
                            verts[j, i]++;
                            verts[j, i + 1]++;

                            edges[j, i, 0] = true;
                            edges[j, i + 1, 2] = true;
                        }

                        // Right side, from corner (i+1,j) to (i+1,j+1).
                        if(i == w-1 || !occ[j, i + 1])
                        {
                            verts[j, i + 1]++;
                            verts[j + 1, i + 1]++;

                            edges[j, i + 1, 1] = true;
                            edges[j + 1, i + 1, 3] = true;
                        }

                        // Top side, from corner (i,j+1) to (i+1,j+1).
                        if (j == h - 1 || !occ[j + 1, i])
                        {
                            verts[j + 1, i]++;
                            verts[j + 1, i + 1]++;

                            edges[j + 1, i, 0] = true;
                            edges[j + 1, i + 1, 2] = true;
                        }
                    }
                }
            }

            // upTransform carries world up onto the interaction plane's up; upInvert maps corner
            // positions into a y-up frame where AddPath can flatten and offset them in XZ.
            upTransform = Quaternion.FromToRotation(Vector3.up, InteractionPlane.up);
            upInvert = Quaternion.Inverse(upTransform);

            // From each corner with a remaining count, walk along unused edges, consuming each
            // edge from both ends and decrementing only the count of the corner entered. A closed
            // outline returns to its start, so it comes out with the first coord repeated at the
            // end. A later start at a corner whose edges are all used produces a one-point path,
            // which AddPath counts but does not draw.
            for(int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    if(verts[j, i] > 0)
                    {
                        MovementPath path = new MovementPath();

                        int pi = i;
                        int pj = j;

                        bool found = true;

                        while(found)
                        {
                            found = false;

                            path.Add(new Coord2(pi, pj));

                            for(int n = 0; n < 4; n++)
                            {
                                int xx, yy, opp;
                                switch (n)
                                {
                                case 0: xx = pi + 1; yy = pj; opp = 2; break;
                                case 1: xx = pi; yy = pj + 1; opp = 3; break;
                                case 2: xx = pi - 1; yy = pj; opp = 0; break;
                                case 3: xx = pi; yy = pj - 1; opp = 1; break;

                                default: throw new System.Exception();
                                }

                                // The neighbour must lie on the lattice and still have a count,
                                // and the edge must be unused; directions are tried in the order
                                // +x, +y, -x, -y, and the first one that passes wins.
                                if(xx >= 0 && xx < x && yy >= 0 && yy < y && verts[yy, xx] > 0 && edges[pj, pi, n])
                                {
                                    edges[pj, pi, n] = false;
                                    verts[yy, xx]--;

                                    edges[yy, xx, opp] = false;

                                    found = true;

                                    pi = xx;
                                    pj = yy;

                                    break;
                                }
                            }
                        }

                        AddPath(path, exps);
                    }
                }
            }
        }

        // AddPath builds everything in the flat frame; this rotation places the whole outline on
        // the interaction plane before upload.
        for (int n = 0; n < dm.vertices.Count; n++)
            dm.vertices[n] = upTransform * dm.vertices[n];

        dm.CreateMesh(mf.mesh);
    }

    /// <summary>
    /// Sum of path.Count over every AddPath call since the last Show, one-point paths included.
    /// </summary>
    public int pathLength;

    public enum ECornerTypes { Straight, Right, Left }
    /// <summary>
    /// points, corners and cornerPoints are per-path scratch lists, overwritten by each AddPath
    /// call.
    /// </summary>
    public List<Vector3> points = new List<Vector3>();
    public List<ECornerTypes> corners = new List<ECornerTypes>();
    public List<Vector3> cornerPoints = new List<Vector3>();

    /// <summary>
    /// Only paths with more than two coords produce geometry.
    /// </summary>
    public void AddPath(MovementPath path, bool[,] excepted)
    {
        pathLength += path.Count;

        if (path != null && path.Count > 2)
        {
            bool path_is_closed = false;
            // Appending path[1] gives the repeated start corner a following point, so the bend
            // loop handles it like any interior corner. Example: the square loop P0..P4 (P4 = P0)
            // becomes P0..P4, P1, and index 4 joins P3 to P0 to P1.
            if(path.First() == path.Last())
            {
                path_is_closed = true;
                path.Add(path[1]);
            }

            points.Clear();
            for (int i = 0; i < path.Count; i++)
            {
                // Each corner's world position is rotated into the y-up frame and flattened to y =
                // 0.
                Vector3 v = upInvert * KTTransform.CornerToWorld(path[i]);
                v.y = 0;
                points.Add(v);
            }

            // establish corner types
            corners.Clear();
            cornerPoints.Clear();

            // Each path point has four cornerPoints: [i*4] and [i*4+1] end the incoming segment on
            // its minus and plus sides, and [i*4+2] and [i*4+3] start the outgoing segment.
            for (int i = 0; i < path.Count; i++)
            {
                corners.Add(ECornerTypes.Straight);

                cornerPoints.Add(Vector3.zero);
                cornerPoints.Add(Vector3.zero);
                cornerPoints.Add(Vector3.zero);
                cornerPoints.Add(Vector3.zero);
            }

            // The first and last points keep Straight; only interior points are classified.
            for (int i = 1; i < corners.Count - 1; i++)
            {
                Vector3 A = points[i - 1], B = points[i], C = points[i + 1];
                Vector3 AB = B - A, BC = C - B;
                Vector3 BCP = new Vector3(-BC.z, 0, BC.x);
                // d is the turn's cross product about y, and its sign picks the side. Example: AB
                // = (1,0,0) and BC = (0,0,1) give BCP = (-1,0,0) and d = -1, so the bend is Left;
                // collinear grid steps give 0 and stay Straight.
                float d = Vector3.Dot(AB, BCP);
                float t = .01f;
                if(d > t)
                {
                    corners[i] = ECornerTypes.Right;
                }
                else if(d < -t)
                {
                    corners[i] = ECornerTypes.Left;
                }
                else
                {
                    corners[i] = ECornerTypes.Straight;
                }

                Vector3 AB90 = -KTUtils.Rotate90_XZ(AB.normalized);
                Vector3 AB90H = AB90 * Width * .5f;
                Vector3 BC90 = -KTUtils.Rotate90_XZ(BC.normalized);
                Vector3 BC90H = BC90 * Width * .5f;

                // The path's first point has no bend, so the ribbon starts with a square cut
                // across AB at A.
                if(i == 1)
                {
                    cornerPoints[2] = A - AB90H;
                    cornerPoints[3] = A + AB90H;
                }

                if (i == path.Count - 1)
                {
                    cornerPoints[(i + 1) * 4] = B - BC90H;
                    cornerPoints[(i + 1) * 4 + 1] = B + BC90H;
                }

                // On a Left bend, both segments share one minus-side joint point from
                // MathUtils.CalcJoint, and the plus side keeps separate perpendicular ends whose
                // gap the wedge loop below fills. Right mirrors this, with the shared joint on the
                // plus side.
                switch(corners[i])
                {
                case ECornerTypes.Straight:
                    cornerPoints[i * 4 + 2] = cornerPoints[i * 4] = B - AB90H;
                    cornerPoints[i * 4 + 3] = cornerPoints[i * 4 + 1] = B + AB90H;
                    break;
                case ECornerTypes.Left:
                    cornerPoints[i * 4 + 2] = cornerPoints[i * 4] = B + MathUtils.CalcJoint(-AB, BC, Width * .5f);
                    cornerPoints[i * 4 + 1] = B + AB90H;
                    cornerPoints[i * 4 + 3] = B + BC90H;
                    break;
                case ECornerTypes.Right:
                    cornerPoints[i * 4] = B - AB90H;
                    cornerPoints[i * 4 + 2] = B - BC90H;
                    cornerPoints[i * 4 + 3] = cornerPoints[i * 4 + 1] = B + MathUtils.CalcJoint(BC, -AB, Width * .5f);
                    break;
                }
            }

            // One ribbon piece per consecutive point pair, with u running from i to i + 1 along
            // the path index.
            for (int i = 0; i < points.Count - 1; i++)
            {
                // For a closed path the final pair repeats the first edge through the appended
                // path[1], so it is skipped.
                if (path_is_closed && i == points.Count - 2)
                    continue;

                Vector3 a1 = points[i];
                Vector3 a2 = points[i + 1];
                Vector3 e1 = cornerPoints[i * 4 + 2];
                Vector3 e2 = cornerPoints[i * 4 + 3];
                Vector3 e3 = cornerPoints[(i + 1) * 4];
                Vector3 e4 = cornerPoints[(i + 1) * 4 + 1];

                Vector3 AB = a2 - a1;
                // A90 is the unit direction along the edge; A90H is the perpendicular half-width
                // offset.
                Vector3 A90 = AB.normalized;
                Vector3 A90H = -KTUtils.Rotate90_XZ(A90) * Width * .5f;

                float i0 = i;
                float i1 = i + 1;

                if (SeperationSegments == 1)
                {
                    DrawSegment(dm, a1, a2, e1, e2, e3, e4, A90, i0, i1, false, false);
                }
                else
                {
                    Vector3 T = AB;
                    // Breaks sit at odd multiples of 1 / (2 * SeperationSegments) along the edge.
                    // Example: with SeperationSegments = 2, frag = 0.25, so the pieces span 0 to
                    // 0.25, 0.25 to 0.75 and 0.75 to 1, each trimmed by Seperation at every break.
                    float frag_denom = SeperationSegments * 2f;
                    float frag = 1f / frag_denom;

                    for (int j = 0; j <= SeperationSegments; j++)
                    {
                        Vector3 A;
                        Vector3 B;
                        Vector3 E1;
                        Vector3 E2;
                        Vector3 E3;
                        Vector3 E4;
                        // The first piece keeps the incoming joint points at its start and the
                        // last piece keeps the outgoing ones at its end; all other piece ends get
                        // square perpendicular edges.
                        if (j == 0) 
                        {
                            A = a1;
                            E1 = e1;
                            E2 = e2;

                            float JT = (frag);
                            B = a1 + T * JT - A90 * Seperation;
                            E3 = B - A90H;
                            E4 = B + A90H;
                        }
                        else if(j == SeperationSegments)
                        {
                            float JT = 1f - (frag);
                            A = a1 + T * JT + A90 * Seperation;
                            E1 = A - A90H;
                            E2 = A + A90H;

                            B = a2;
                            E3 = e3;
                            E4 = e4;
                        }
                        else
                        {
                            float JTa = (j * 2 - 1) * frag;
                            float JTb = (j * 2 + 1) * frag;
                            A = a1 + T * JTa + A90 * Seperation;
                            E1 = A - A90H;
                            E2 = A + A90H;
                            
                            B = a1 + T * JTb - A90 * Seperation;
                            E3 = B - A90H;
                            E4 = B + A90H;
                        }

                        // Ends next to a break are folded in (j > 0 at a piece's start, j <
                        // SeperationSegments at its end); ends at path points stay unfolded so
                        // they meet the joints.
                        DrawSegment(dm, A, B, E1, E2, E3, E4, A90, i0, i1, (j > 0), j < SeperationSegments);
                    }
                }
            }

            // Wedge fills for bends; straight points add nothing.
            for (int i = 1; i < corners.Count - 1; i++)
            {
                float iu = i;

                switch(corners[i])
                {
                case ECornerTypes.Straight:
                    continue;
                case ECornerTypes.Left:
                    {
                        Vector3 O = cornerPoints[i * 4 + 1];
                        Vector3 J = cornerPoints[i * 4 + 3];

                        Vector3 A = points[i];
                        Vector3 OA = O - A;
                        Vector3 JA = J - A;
                        Vector3 OJA = OA + JA;
                        // C lies on the bisector between O and J, at O's distance from the centre
                        // (Width / 2), so the fan A-O-C and A-C-J closes the outer gap with a
                        // bevelled tip.
                        Vector3 C = OJA.normalized * OA.magnitude;
                        C += A;

                        int vi = dm.vertices.Count;
                        dm.Add(A);
                        dm.Add(O);
                        dm.Add(C);
                        dm.Add(J);
                        // The centre vertex gets v = 1 and the rim vertices get v = 0, matching
                        // the ribbon segments.
                        dm.AddUV(iu, 1);
                        dm.AddUV(iu, 0);
                        dm.AddUV(iu, 0);
                        dm.AddUV(iu, 0);
                        dm.colors.Add(Color.white);
                        dm.colors.Add(Color.white);
                        dm.colors.Add(Color.white);
                        dm.colors.Add(Color.white);
                        // These triangles are listed by hand (C,O,A then J,C,A) rather than
                        // through CommitQuadCCW.
                        dm.triangles.Add(vi+2);
                        dm.triangles.Add(vi+1);
                        dm.triangles.Add(vi);
                        dm.triangles.Add(vi+3);
                        dm.triangles.Add(vi+2);
                        dm.triangles.Add(vi);
                    }
                    break;
                case ECornerTypes.Right:
                    {
                        // Right bend: the same wedge is built on the minus side from P (outgoing
                        // start) and I (incoming end).
                        Vector3 P = cornerPoints[i * 4 + 2];
                        Vector3 I = cornerPoints[i * 4];

                        Vector3 B = points[i];
                        Vector3 PB = P - B;
                        Vector3 IB = I - B;
                        Vector3 PIB = PB + IB;
                        Vector3 D = PIB.normalized * PB.magnitude;
                        D += B;

                        int vi = dm.vertices.Count;
                        dm.Add(B);
                        dm.Add(P);
                        dm.Add(D);
                        dm.Add(I);
                        dm.AddUV(iu, 1);
                        dm.AddUV(iu, 0);
                        dm.AddUV(iu, 0);
                        dm.AddUV(iu, 0);
                        dm.colors.Add(Color.white);
                        dm.colors.Add(Color.white);
                        dm.colors.Add(Color.white);
                        dm.colors.Add(Color.white);
                        dm.triangles.Add(vi+2);
                        dm.triangles.Add(vi+1);
                        dm.triangles.Add(vi);
                        dm.triangles.Add(vi+3);
                        dm.triangles.Add(vi+2);
                        dm.triangles.Add(vi);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Emits one piece from A to B as two half-width quads, A-B-BL-AL on one side and A-AR-BR-B on
    /// the other, with u = i0 at A, u = i1 at B, v = 1 on the centreline and v = 0 at the edges. A
    /// folded end is pulled Width / 2 along BAN toward the piece's middle. An extra cap quad then
    /// spans the pulled end and the original end, with v = 1 only at the pulled centre point.
    /// </summary>
    void DrawSegment(DynamicMeshColors dm, Vector3 A, Vector3 B, Vector3 AL, Vector3 AR, Vector3 BL, Vector3 BR, Vector3 BAN, float i0, float i1, bool foldInA, bool foldInB)
    {
        Vector3 apos = BAN * Width * .5f;
        Vector3 aneg = -apos;

        if(foldInA)
            dm.Add(A + apos);
        else
            dm.Add(A);

        if (foldInB)
            dm.Add(B + aneg);
        else
            dm.Add(B);

        if (foldInB)
            dm.Add(BL + aneg);
        else
            dm.Add(BL);

        if(foldInA)
            dm.Add(AL + apos);
        else
            dm.Add(AL);

        dm.AddUV(i0, 1);
        dm.AddUV(i1, 1);
        dm.AddUV(i1, 0);
        dm.AddUV(i0, 0);
        
        // CommitQuadCCW follows each group of four Add and four AddUV calls.
        dm.CommitQuadCCW(Color.white, 0, 1);

        if (foldInA)
        {
            dm.Add(A + apos);
            dm.Add(AL + apos);
            dm.Add(AL);
            dm.Add(A);

            dm.AddUV(i0, 1);
            dm.AddUV(i1, 0);
            dm.AddUV(i1, 0);
            dm.AddUV(i0, 0);

            dm.CommitQuadCCW(Color.white, 0, 1);
        }

        if (foldInB)
        {
            dm.Add(B + aneg);
            dm.Add(B);
            dm.Add(BL);
            dm.Add(BL + aneg);

            dm.AddUV(i0, 1);
            dm.AddUV(i1, 0);
            dm.AddUV(i1, 0);
            dm.AddUV(i0, 0);

            dm.CommitQuadCCW(Color.white, 0, 1);
        }

        if (foldInA)
            dm.Add(A + apos);
        else
            dm.Add(A);

        if (foldInA)
            dm.Add(AR + apos);
        else
            dm.Add(AR);

        if (foldInB)
            dm.Add(BR + aneg);
        else
            dm.Add(BR);

        if (foldInB)
            dm.Add(B + aneg);
        else
            dm.Add(B);

        dm.AddUV(i0, 1);
        dm.AddUV(i0, 0);
        dm.AddUV(i1, 0);
        dm.AddUV(i1, 1);
        
        dm.CommitQuadCCW(Color.white, 0, 1);

        if (foldInA)
        {
            dm.Add(A + apos);
            dm.Add(A);
            dm.Add(AR);
            dm.Add(AR + apos);

            dm.AddUV(i0, 1);
            dm.AddUV(i1, 0);
            dm.AddUV(i1, 0);
            dm.AddUV(i0, 0);

            dm.CommitQuadCCW(Color.white, 0, 1);
        }

        if (foldInB)
        {
            dm.Add(B + aneg);
            dm.Add(BR + aneg);
            dm.Add(BR);
            dm.Add(B);

            dm.AddUV(i0, 1);
            dm.AddUV(i1, 0);
            dm.AddUV(i1, 0);
            dm.AddUV(i0, 0);

            dm.CommitQuadCCW(Color.white, 0, 1);
        }
    }

    /// <summary>
    /// Test helper: a solid 5 by 5 block of cells 10 to 14, traced as one closed square outline.
    /// </summary>
    public void ShowTestSquare()
    {
        CellArea ca = new CellArea();
        for(int j = 10; j < 15; j++)
        {
            for(int i = 10; i < 15; i++)
            {
                ca.coords.Add(new SearchNode() { coord = new Coord2(i, j) });
            }
        }
        Show(ca);
    }

    /// <summary>
    /// Test helper: a 10 by 10 block with cells (11,10) and (10,13) removed and single cells (10,9)
    /// and (9,14) attached, giving notches and bumps with both left and right bends.
    /// </summary>
    public void ShowTestNotchedBlock()
    {
        CellArea ca = new CellArea();
        for (int j = 10; j < 20; j++)
        {
            for (int i = 10; i < 20; i++)
            {
                if (i == 11 && j == 10)
                    continue;
                if (i == 10 && j == 13)
                    continue;
                ca.coords.Add(new SearchNode() { coord = new Coord2(i, j) });
            }
        }

        ca.coords.Add(new SearchNode() { coord = new Coord2(10, 9) });
        ca.coords.Add(new SearchNode() { coord = new Coord2(9, 14) });
        Show(ca);
    }

    /// <summary>
    /// Test helper: each map cell is included with probability 0.5, which typically yields many
    /// separate outlines and diagonal-only contacts.
    /// </summary>
    public void ShowTestRandomArea()
    {
        CellArea ca = new CellArea();
        for (int j = 0; j < MapHelper.inst.height; j++)
        {
            for (int i = 0; i < MapHelper.inst.width; i++)
            {
                if (Random.value < .5f)
                {
                    ca.coords.Add(new SearchNode() { coord = new Coord2(i, j) });
                }
            }
        }
        Show(ca);
    }
}
