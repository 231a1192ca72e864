using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public class MapHelper
{
    public MapHelper()
    {
        this.EnsureSetup();
    }

    public static MapHelper inst
    {
        get
        {
            return GameStateManager.inst.MapHelper;
        }
    }

    public GameVec Center
    {
        get
        {
            // Example: 9 × 7 gives (4.5, 3.5).
            return new GameVec((float)this.width / 2f, (float)this.height / 2f);
        }
    }

    /// <summary>
    /// setup guards against subscribing twice. If a state already exists, the cache is built now
    /// rather than on the next update.
    /// </summary>
    private void EnsureSetup()
    {
        if (GameStateManager.inst != null && !this.setup)
        {
            GameStateManager.inst.GameStateUpdated += this.CreateCache;
            if (GameStateManager.inst.GameState != null)
            {
                this.CreateCache();
            }
            this.setup = true;
        }
    }

    public void EnsureCache()
    {
        this.CreateCache();
    }

    /// <summary>
    /// Built once. After ready is set, later updates return at once and the handler is
    /// unsubscribed. Single-cell changes must then go through HandleChangedCell.
    /// </summary>
    private void CreateCache()
    {
        if (this.ready)
        {
            return;
        }
        GameState gameState = GameStateManager.inst.GameState;
        ProtoMapData map = ProtoMapData.GetMap();
        this.height = map.height;
        this.width = map.width;
        this.open = new BinaryHeap<SearchNode>();
        this.closed = new float[this.height, this.width];
        this.parents = new Coord2[this.height, this.width];
        this.cellGrid = new CellState[this.height, this.width];
        for (int i = 0; i < map.cellData.Count; i++)
        {
            ProtoMapData.ProtoCellData protoCellData = map.cellData[i];
            CellState cellState = null;
            using (List<CellState>.Enumerator enumerator = gameState.modifiedCellStates.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CellState cellState2 = enumerator.Current;
                    // If several modified states share a coordinate, the last one in the list
                    // wins.
                    if (cellState2.coord == protoCellData.coord)
                    {
                        cellState = cellState2;
                    }
                }
            }
            // Cells missing from map.cellData stay null here. The flag loop below reads every slot
            // of cellGrid, so the map data must cover the full width × height.
            CellState cellState3 = cellState ?? new CellState(map.cellData[i]);
            this.cellGrid[cellState3.coord.y, cellState3.coord.x] = cellState3;
        }
        // The eight neighbours, diagonals first. FindPath_Internal pushes neighbours in this
        // order.
        this.orderedOffsets = new Coord2[]
        {
            new Coord2(-1, -1),
            new Coord2(-1, 1),
            new Coord2(1, 1),
            new Coord2(1, -1),
            new Coord2(1, 0),
            new Coord2(0, 1),
            new Coord2(-1, 0),
            new Coord2(0, -1)
        };
        // The flag arrays are reallocated only when the size changes. Otherwise the same arrays
        // are refilled, so holders of these references keep seeing current values.
        if (this.ConsumesProjectilesGrid == null || this.ConsumesProjectilesGrid.GetLength(0) != this.cellGrid.GetLength(0) || this.ConsumesProjectilesGrid.GetLength(1) != this.cellGrid.GetLength(1))
        {
            this.ConsumesProjectilesGrid = new bool[this.height, this.width];
        }
        if (this.WalkableGrid == null || this.WalkableGrid.GetLength(0) != this.cellGrid.GetLength(0) || this.WalkableGrid.GetLength(1) != this.cellGrid.GetLength(1))
        {
            this.WalkableGrid = new bool[this.height, this.width];
            this.NotWalkableGrid = new bool[this.height, this.width];
        }
        for (int j = 0; j < this.height; j++)
        {
            for (int k = 0; k < this.width; k++)
            {
                this.ConsumesProjectilesGrid[j, k] = this.cellGrid[j, k].ConsumesProjectiles;
                this.WalkableGrid[j, k] = this.cellGrid[j, k].IsWalkable;
                this.NotWalkableGrid[j, k] = !this.cellGrid[j, k].IsWalkable;
            }
        }
        this.UpdateRegions();
        this.ready = true;
        GameStateManager.inst.GameStateUpdated -= this.CreateCache;
    }

    public void ClearRegions()
    {
        for (int i = 0; i < this.height; i++)
        {
            for (int j = 0; j < this.width; j++)
            {
                CellState cellState = this.cellGrid[i, j];
                if (cellState != null)
                {
                    cellState.region = 0;
                }
            }
        }
    }

    /// <summary>
    /// Region ids come from a counter that advances for every cell, even skipped ones. A region's
    /// id is therefore y * width + x + 1 of its first cell. Example: width 10, seed (3, 2) gives
    /// 24. Ids are unique but not consecutive, and 0 means no region.
    /// </summary>
    private void UpdateRegions()
    {
        this.ClearRegions();
        int num = 1;
        for (int i = 0; i < this.height; i++)
        {
            for (int j = 0; j < this.width; j++)
            {
                CellState cellState = this.cellGrid[i, j];
                if (cellState != null)
                {
                    if (cellState.state != CellState.State.Hidden)
                    {
                        this.UpdateRegionSub(j, i, cellState.state, num);
                    }
                }
                num++;
            }
        }
    }

    /// <summary>
    /// Recursive 4-way flood fill over cells of one state. Recursion depth can reach the number of
    /// cells in a region. Cells already holding a region are never relabelled.
    /// </summary>
    private void UpdateRegionSub(int x, int y, CellState.State state, int region)
    {
        if (x < 0 || y < 0 || x >= this.width || y >= this.height)
        {
            return;
        }
        CellState cellState = this.cellGrid[y, x];
        if (cellState == null || cellState.state != state || cellState.region == region || cellState.region != 0)
        {
            return;
        }
        cellState.region = region;
        this.UpdateRegionSub(x - 1, y, state, region);
        this.UpdateRegionSub(x + 1, y, state, region);
        this.UpdateRegionSub(x, y - 1, state, region);
        this.UpdateRegionSub(x, y + 1, state, region);
    }

    /// <summary>
    /// float.MaxValue in closed marks a cell not yet reached.
    /// </summary>
    private void ResetOpenAndClosed()
    {
        this.open.Clear();
        for (int i = 0; i < this.height; i++)
        {
            for (int j = 0; j < this.width; j++)
            {
                this.closed[i, j] = float.MaxValue;
            }
        }
    }

    /// <summary>
    /// Refreshes only the flag grids. Regions are not recomputed. Before the cache is ready it does
    /// nothing, since CreateCache will read the cell later.
    /// </summary>
    public void HandleChangedCell(CellState cell)
    {
        if (this.ready)
        {
            this.ConsumesProjectilesGrid[cell.coord.y, cell.coord.x] = cell.ConsumesProjectiles;
            this.WalkableGrid[cell.coord.y, cell.coord.x] = cell.IsWalkable;
            this.NotWalkableGrid[cell.coord.y, cell.coord.x] = !cell.IsWalkable;
        }
    }

    public bool IsValid(Coord2 coord)
    {
        return coord.IsValid(this.width, this.height);
    }

    public bool IsWalkable(Coord2 coord)
    {
        CellState cellStateSafe = this.GetCellStateSafe(coord.x, coord.y);
        return cellStateSafe != null && cellStateSafe.IsWalkable;
    }

    /// <summary>
    /// Samples only the four corners of the square with half-size radius.
    /// </summary>
    public bool WalkableTest(GameVec pos, float radius)
    {
        return this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(-radius, -radius))) && this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(radius, -radius))) && this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(-radius, radius))) && this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(radius, radius)));
    }

    public CellArea FindMovementArea(Coord2 origin, int radius)
    {
        this.EnsureSetup();
        if (!this.ready)
        {
            Debug.LogError("No map to get a movement area from!");
            return new CellArea();
        }
        return this.FindMovementArea_Internal(origin, radius);
    }

    /// <summary>
    /// A maxDistance of 0 or less returns null even when from equals dest.
    /// </summary>
    public MovementPath FindPath(Coord2 from, Coord2 dest, int maxDistance)
    {
        if (maxDistance <= 0)
        {
            return null;
        }
        this.EnsureSetup();
        if (!this.ready)
        {
            return null;
        }
        return this.FindPath_Internal(from, dest, maxDistance);
    }

    /// <summary>
    /// Uniform-cost search over the 4 orthogonal neighbours, each step costing 1. Returns null for
    /// an invalid origin, whereas the public wrapper returns an empty area when the map isn't
    /// ready.
    /// </summary>
    private CellArea FindMovementArea_Internal(Coord2 origin, int radius)
    {
        this.ResetOpenAndClosed();
        if (!origin.IsValid(this.width, this.height))
        {
            return null;
        }
        CellArea cellArea = new CellArea();
        BinaryHeap<SearchNode> binaryHeap = this.open;
        SearchNode item = new SearchNode
        {
            distance = 0f,
            coord = origin
        };
        binaryHeap.Add(item);
        this.closed[origin.y, origin.x] = 0f;
        while (this.open.HasItems)
        {
            SearchNode searchNode = this.open.Pop();
            Coord2 coord = searchNode.coord;
            // Skips stale heap entries that were superseded by a cheaper cost.
            if (searchNode.distance <= this.closed[coord.y, coord.x])
            {
                // Unwalkable cells still get a cost in closed but are neither listed nor expanded,
                // so they block.
                if (this.cellGrid[coord.y, coord.x].IsWalkable)
                {
                    cellArea.coords.Add(searchNode);
                    // Cells at exactly radius are included but not expanded. Example: radius 2
                    // reaches cells up to two orthogonal steps away.
                    if (searchNode.distance < (float)radius)
                    {
                        int num = 0;
                        for (int i = -1; i <= 1; i += 2)
                        {
                            Coord2 other = new Coord2(coord.x, coord.y + i);
                            float num2 = 1f;
                            float num3 = searchNode.distance + num2;
                            if (other.IsValid(this.width, this.height) && num3 < this.closed[other.y, other.x])
                            {
                                this.closed[other.y, other.x] = num3;
                                this.parents[other.y, other.x] = coord;
                                item = new SearchNode();
                                item.coord = other;
                                item.distance = num3;
                                SearchNode item2 = item;
                                this.open.Add(item2);
                            }
                            num++;
                        }
                        for (int j = -1; j <= 1; j += 2)
                        {
                            Coord2 other2 = new Coord2(coord.x + j, coord.y);
                            float num4 = 1f;
                            float num5 = searchNode.distance + num4;
                            if (other2.IsValid(this.width, this.height) && num5 < this.closed[other2.y, other2.x])
                            {
                                this.closed[other2.y, other2.x] = num5;
                                this.parents[other2.y, other2.x] = coord;
                                item = new SearchNode();
                                item.coord = other2;
                                item.distance = num5;
                                SearchNode item3 = item;
                                this.open.Add(item3);
                            }
                            num++;
                        }
                    }
                }
            }
        }
        return cellArea;
    }

    private SearchNode CreateSearchNode(Coord2 coord, float distance)
    {
        SearchNode result;
        if (this.searchNodePool.Count > 0)
        {
            result = this.searchNodePool.Pop();
        }
        else
        {
            result = new SearchNode();
        }
        result.distance = distance;
        result.coord = coord;
        return result;
    }

    private void ReleaseSearchNode(SearchNode sn)
    {
        this.searchNodePool.Push(sn);
    }

    /// <summary>
    /// from is not bounds-checked and must be a valid, walkable cell, or no path is found. Diagonal
    /// steps cost 2, the same as two orthogonal steps.
    /// </summary>
    private MovementPath FindPath_Internal(Coord2 from, Coord2 dest, int maxDistance)
    {
        this.ResetOpenAndClosed();
        this.closed[from.y, from.x] = 0f;
        this.open.Add(this.CreateSearchNode(from, 0f));
        SearchNode lastNode = null;
        while (this.open.HasItems)
        {
            // The previous node goes back to the pool only now, so lastNode stays usable for the
            // whole iteration.
            if (lastNode != null)
            {
                this.ReleaseSearchNode(lastNode);
            }
            lastNode = this.open.Pop();
            Coord2 crumbCoord = lastNode.coord;
            bool flag = false;
            if (this.cellGrid[crumbCoord.y, crumbCoord.x].IsWalkable)
            {
                flag = true;
            }
            // Nodes whose distanceI exceeds maxDistance are popped but never expanded.
            if (flag && lastNode.distanceI <= maxDistance)
            {
                if (crumbCoord == dest)
                {
                    // Follows parents back from dest to from. When from equals dest, the path is
                    // the single coordinate.
                    MovementPath movementPath = new MovementPath();
                    Coord2 item = crumbCoord;
                    while (item != from)
                    {
                        movementPath.Add(item);
                        item = this.parents[item.y, item.x];
                    }
                    movementPath.Add(item);
                    movementPath.Reverse();
                    return movementPath;
                }
                for (int i = 0; i < this.orderedOffsets.Length; i++)
                {
                    int x = this.orderedOffsets[i].x;
                    int y = this.orderedOffsets[i].y;
                    Coord2 coord = new Coord2(crumbCoord.x + x, crumbCoord.y + y);
                    if (coord.IsValid(this.width, this.height) && this.cellGrid[coord.y, coord.x].IsWalkable)
                    {
                        // A diagonal step is allowed if at least one of the two cells it cuts past
                        // is walkable.
                        if (crumbCoord.x != coord.x && crumbCoord.y != coord.y)
                        {
                            if (!this.cellGrid[crumbCoord.y, coord.x].IsWalkable && !this.cellGrid[coord.y, crumbCoord.x].IsWalkable)
                            {
                                continue;
                            }
                        }
                        float num = Mathf.Abs((float)x) + Mathf.Abs((float)y);
                        float num2 = lastNode.distance + num;
                        if (num2 < this.closed[coord.y, coord.x])
                        {
                            this.parents[coord.y, coord.x] = crumbCoord;
                            this.closed[coord.y, coord.x] = num2;
                            SearchNode item2 = this.CreateSearchNode(coord, num2);
                            this.open.Add(item2);
                        }
                    }
                }
            }
        }
        return null;
    }

    public CellState GetCellState(Coord2 coord)
    {
        return this.GetCellState(coord.x, coord.y);
    }

    /// <summary>
    /// No bounds check. An empty slot is filled with a new Hidden cell, so reads can grow cellGrid.
    /// </summary>
    public CellState GetCellState(int x, int y)
    {
        CellState cellState = this.cellGrid[y, x];
        if (cellState == null)
        {
            cellState = new CellState(new Coord2(x, y), CellState.State.Hidden);
            this.cellGrid[y, x] = cellState;
        }
        return cellState;
    }

    public CellState GetCellStateSafe(int x, int y)
    {
        if (x >= 0 && x < this.width && y >= 0 && y < this.height)
        {
            return this.GetCellState(x, y);
        }
        return null;
    }

    /// <summary>
    /// Column-major order (x outer). Slots never filled yield null.
    /// </summary>
    public IEnumerable<CellState> AllCells()
    {
        for (int x = 0; x < this.cellGrid.GetLength(1); x++)
        {
            for (int y = 0; y < this.cellGrid.GetLength(0); y++)
            {
                yield return this.cellGrid[y, x];
            }
        }
        yield break;
    }

    /// <summary>
    /// Distance is floored before comparing. Example: 2.9 becomes 2 and passes a maxRadius of 2.
    /// </summary>
    public static bool DistanceCheck(Coord2 from, Coord2 dest, float minRadius, float maxRadius)
    {
        float num = Coord2.DistanceCrow(from, dest);
        num = Mathf.Floor(num);
        return num >= minRadius && num <= maxRadius;
    }

    public static bool DistanceCheck(Coord2 from, Coord2 dest, float minRadius, float maxRadius, out float dist)
    {
        dist = Coord2.DistanceCrow(from, dest);
        dist = Mathf.Floor(dist);
        return dist >= minRadius && dist <= maxRadius;
    }

    /// <summary>
    /// If dest is not walkable, backs off toward src in 0.5 steps, starting at the full length
    /// minus 0.5 and ending at src itself. Example: length 3 tries 2.5, 2.0 … 0. If nothing passes,
    /// dest is returned unchanged.
    /// </summary>
    public Coord2 MovePointAdjust(Coord2 src, Coord2 dest)
    {
        if (!this.MovePointAdjustTest(src, dest))
        {
            GameVec gameVec = KTTransform.CoordToGame(src);
            GameVec gameVec2 = KTTransform.CoordToGame(dest);
            GameVec gameVec3 = gameVec2 - gameVec;
            float num = gameVec3.magnitude - 0.5f;
            while (num >= 0f)
            {
                GameVec lhs = gameVec3.normalized * num;
                GameVec gameVec4 = gameVec + lhs;
                Coord2 coord = KTTransform.GameToCoord(gameVec4);
                if (this.MovePointAdjustTest(src, coord))
                {
                    dest = coord;
                    break;
                }
                num -= 0.5f;
            }
        }
        return dest;
    }

    public bool MovePointAdjustTest(Coord2 src, Coord2 dest)
    {
        return dest.IsValid(this.width, this.height) && this.cellGrid[dest.y, dest.x].IsWalkable;
    }

    public bool RaycastShootable(Coord2 from, Coord2 dest)
    {
        return !MapHelper.RaycastSimple(from, dest, this.cellGrid);
    }

    public bool RaycastShootableClamped(GameVec from, GameVec dest)
    {
        // The (int) cast truncates toward zero, so -0.5 becomes 0 before clamping.
        int x = Mathf.Clamp((int)from.x, 0, MapHelper.inst.width - 1);
        int y = Mathf.Clamp((int)from.y, 0, MapHelper.inst.height - 1);
        int x2 = Mathf.Clamp((int)dest.x, 0, MapHelper.inst.width - 1);
        int y2 = Mathf.Clamp((int)dest.y, 0, MapHelper.inst.height - 1);
        return !MapHelper.RaycastSimple(new Coord2(x, y), new Coord2(x2, y2), this.cellGrid);
    }

    /// <summary>
    /// Returns true when the line is blocked. Walks the longer axis from the origin cell, which is
    /// included, up to dest, which is excluded. At each step it blends the two cells the line lies
    /// between by its fractional offset. Example: offset 0.3 with only the floor cell unwalkable
    /// gives 0.7 blocked, which blocks at a threshold of 0.5.
    /// </summary>
    private static bool RaycastSimple(Coord2 from, Coord2 dest, CellState[,] grid)
    {
        float num = ProtoSingleton<ProtoBoardTuning>.inst.RaycastBlockThreshold;
        int num2 = dest.x - from.x;
        int num3 = dest.y - from.y;
        // The same cell counts as blocked, so RaycastShootable is false when from equals dest.
        if (num2 == 0 && num3 == 0)
        {
            return true;
        }
        if (Mathf.Abs(num2) >= Mathf.Abs(num3))
        {
            // num2 cannot be 0 here: both-zero returned above, and |num2| is at least |num3|.
            float num4 = (float)num3 / (float)num2;
            int num5;
            if (num2 > 0)
            {
                num5 = 1;
            }
            else
            {
                num5 = -1;
            }
            int num6 = 0;
            while (num6 != num2)
            {
                float num7 = (float)num6 * num4;
                int num8 = Mathf.FloorToInt(num7);
                int num9 = Mathf.CeilToInt(num7);
                float num10 = num7 - (float)num8;
                float num11 = 1f - num10;
                int num12 = from.x + num6;
                int num13 = from.y + num8;
                int num14 = from.y + num9;
                try
                {
                    float num15 = num11 * ((!grid[num13, num12].IsWalkable) ? 1f : 0f) + num10 * ((!grid[num14, num12].IsWalkable) ? 1f : 0f);
                    num = num15;
                    num = ProtoSingleton<ProtoBoardTuning>.inst.RaycastBlockThreshold;
                }
                catch
                {
                    Debug.LogError("Failed to run the tryRun");
                }
                float num16 = num11 * ((!grid[num13, num12].IsWalkable) ? 1f : 0f) + num10 * ((!grid[num14, num12].IsWalkable) ? 1f : 0f);
                if (num16 > num)
                {
                    return true;
                }
                num6 += num5;
            }
        }
        else
        {
            float num17 = (float)num2 / (float)num3;
            int num18;
            if (num3 > 0)
            {
                num18 = 1;
            }
            else
            {
                num18 = -1;
            }
            int num19 = 0;
            while (num19 != num3)
            {
                float num20 = (float)num19 * num17;
                int num21 = Mathf.FloorToInt(num20);
                int num22 = Mathf.CeilToInt(num20);
                float num23 = num20 - (float)num21;
                float num24 = 1f - num23;
                int num25 = from.x + num21;
                int num26 = from.x + num22;
                int num27 = from.y + num19;
                float num28 = num24 * ((!grid[num27, num25].IsWalkable) ? 1f : 0f) + num23 * ((!grid[num27, num26].IsWalkable) ? 1f : 0f);
                if (num28 > num)
                {
                    return true;
                }
                num19 += num18;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans a square of half-size ceil(maxRadius) and excludes the origin. Stored distances are
    /// the floored whole-number distance.
    /// </summary>
    public CellArea GetTargettableArea(Coord2 from, float minRadius, float maxRadius)
    {
        CellArea cellArea = new CellArea();
        int num = Mathf.CeilToInt(maxRadius);
        for (int i = -num; i <= num; i++)
        {
            for (int j = -num; j <= num; j++)
            {
                if ((j != 0 || i != 0))
                {
                    Coord2 coord = new Coord2(from.x + j, from.y + i);
                    float dist;
                    if (coord.IsValid(this.width, this.height) && MapHelper.DistanceCheck(from, coord, minRadius, maxRadius, out dist) && this.RaycastShootable(from, coord))
                    {
                        SearchNode item = new SearchNode
                        {
                            distance = (float)Mathf.CeilToInt(dist),
                            coord = coord
                        };
                        cellArea.coords.Add(item);
                    }
                }
            }
        }
        return cellArea;
    }

    public IEnumerable<Coord2> GetCoordsInCircle(Coord2 from, float maxRadius, float minRadius = 0f, bool onlyWalkable = false)
    {
        int maxRadiusI = Mathf.CeilToInt(maxRadius);
        for (int dy = -maxRadiusI; dy <= maxRadiusI; dy++)
        {
            for (int dx = -maxRadiusI; dx <= maxRadiusI; dx++)
            {
                Coord2 dest = new Coord2(from.x + dx, from.y + dy);
                // Only in-bounds unwalkable cells are skipped here. Out-of-bounds cells are
                // dropped by IsValid below. The origin is yielded when minRadius is 0 or less.
                if (onlyWalkable)
                {
                    CellState cellStateSafe = this.GetCellStateSafe(dest.x, dest.y);
                    if (cellStateSafe != null && !cellStateSafe.IsWalkable)
                    {
                        continue;
                    }
                }
                float dist;
                if (dest.IsValid(this.width, this.height) && MapHelper.DistanceCheck(from, dest, minRadius, maxRadius, out dist))
                {
                    yield return dest;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns world-space bounds as (minX, minZ, maxX, maxZ), padding each cell by 0.5. Example:
    /// one cell at world (2, 0, 3) gives (1.5, 2.5, 2.5, 3.5). Empty cellData gives zero.
    /// </summary>
    public Vector4 CalcMinMaxVector4(ProtoMapData mapData)
    {
        Vector4 result = Vector4.zero;
        bool flag = true;
        foreach (ProtoMapData.ProtoCellData protoCellData in mapData.cellData)
        {
            Vector3 vector = KTTransform.CoordToWorld(protoCellData.coord);
            Vector3 lhs = vector - new Vector3(0.5f, 0f, 0.5f);
            Vector3 rhs = vector + new Vector3(0.5f, 0f, 0.5f);
            if (flag || lhs.x < result.x)
            {
                result.x = lhs.x;
            }
            if (flag || lhs.z < result.y)
            {
                result.y = lhs.z;
            }
            if (flag || rhs.x > result.z)
            {
                result.z = rhs.x;
            }
            if (flag || rhs.z > result.w)
            {
                result.w = rhs.z;
            }
            flag = false;
        }
        return result;
    }

    /// <summary>
    /// Moves a round body one step and resolves overlap with blocked cells. The result is rebuilt
    /// from pos, not from the unresolved target.
    /// </summary>
    public GameVec MoveBody_Charge(GameVec pos, GameVec vel, float radius, float dtime, bool ignoreWalls, out bool didCollide, out bool hitEdgeOfMap)
    {
        hitEdgeOfMap = false;
        GameVec lhs = pos;
        GameVec a = lhs + vel * dtime;
        GameVec result = a;
        float num = a.x + 0.5f;
        float num2 = a.y + 0.5f;
        float num3 = num - radius;
        float num4 = num;
        float num5 = num + radius;
        float num6 = num2 - radius;
        float num7 = num2;
        float num8 = num2 + radius;
        int num9 = Mathf.FloorToInt(num3);
        int num10 = Mathf.FloorToInt(num4);
        int num11 = Mathf.FloorToInt(num5);
        int num12 = Mathf.FloorToInt(num6);
        int num13 = Mathf.FloorToInt(num7);
        int num14 = Mathf.FloorToInt(num8);
        float num15 = 0.5f;
        float num16 = 0f;
        // Radius at which a corner cell counts as touching: sqrt(r² + (r + 0.5)²). Example: r 0.5
        // gives about 1.118. Cached per exact float radius in a static dictionary shared by all
        // instances.
        if (!MapHelper.heroRadiusToAngledCollideDist.TryGetValue(radius, out num16))
        {
            float num17 = radius;
            float num18 = radius + num15;
            num16 = Mathf.Sqrt(num17 * num17 + num18 * num18);
            MapHelper.heroRadiusToAngledCollideDist[radius] = num16;
        }
        didCollide = false;
        float num19 = 0f;
        GameVec gameVec = GameVec.zero;
        int num20 = 0;
        int num21 = 0;
        for (int i = num9; i <= num11; i++)
        {
            for (int j = num12; j <= num14; j++)
            {
                CellState cellStateSafe = this.GetCellStateSafe(i, j);
                bool flag = false;
                // Cells off the map always block and set hitEdgeOfMap. With ignoreWalls, only
                // cells that cannot be charged through block.
                if (cellStateSafe == null)
                {
                    flag = true;
                    hitEdgeOfMap = true;
                }
                else if (ignoreWalls)
                {
                    flag = !cellStateSafe.CanBeChargedThrough;
                }
                else
                {
                    flag = !cellStateSafe.IsWalkable;
                }
                if (flag)
                {
                    float num22 = 0f;
                    GameVec rhs = GameVec.zero;
                    if (j == num13)
                    {
                        if (i >= num10)
                        {
                            num22 = MathUtils.Frac(num5);
                            rhs = new GameVec(-1f, 0f);
                        }
                        else
                        {
                            num22 = 1f - MathUtils.Frac(num3);
                            rhs = new GameVec(1f, 0f);
                        }
                        if (num22 > 0f)
                        {
                            num20++;
                        }
                    }
                    else if (i == num10)
                    {
                        if (j >= num13)
                        {
                            num22 = MathUtils.Frac(num8);
                            rhs = new GameVec(0f, -1f);
                        }
                        else
                        {
                            num22 = 1f - MathUtils.Frac(num6);
                            rhs = new GameVec(0f, 1f);
                        }
                        if (num22 > 0f)
                        {
                            num20++;
                        }
                    }
                    else
                    {
                        // Corner cells measure from the starting pos, not the moved position.
                        // Penetration is how far inside the angled touch radius the centre is.
                        GameVec lhs2 = new GameVec((float)i, (float)j);
                        GameVec lhs3 = pos - lhs2;
                        float magnitude = lhs3.magnitude;
                        num22 = num16 - magnitude;
                        if (num22 > 0f)
                        {
                            rhs = lhs3.normalized;
                            num21++;
                        }
                    }
                    // Only the deepest penetration supplies the push normal.
                    if (num22 > num19)
                    {
                        num19 = num22;
                        gameVec = rhs;
                        didCollide = true;
                    }
                }
            }
        }
        if (didCollide)
        {
            // Adds the normal scaled by |v·n|, then rescales to the original speed, so the body
            // slides without losing speed. If the sum is zero, as in a head-on hit, the velocity
            // is turned clockwise instead.
            float magnitude2 = vel.magnitude;
            GameVec lhs4 = gameVec * Mathf.Abs(GameVec.Dot(vel, gameVec));
            GameVec b = vel + lhs4;
            float magnitude3 = b.magnitude;
            float d = 1f;
            if (magnitude3 > 0f)
            {
                d = magnitude2 / magnitude3;
                b *= d;
            }
            else
            {
                b = vel.RotatedCW;
            }
            result = lhs + b * dtime;
            // An extra push out by the full depth is applied only for a corner hit or for more
            // than one orthogonal hit.
            if (num21 > 0 || num20 > 1)
            {
                GameVec b2 = gameVec * num19;
                result += b2;
            }
        }
        return result;
    }

    public GameVec MoveBodySquare(GameVec pos, GameVec vel, float radius, float dtime, bool ignoreWalls, out bool didCollide, out bool hitEdgeOfMap)
    {
        return MapHelper.MoveBodySquare(pos, vel, radius, dtime, ignoreWalls, this.WalkableGrid, out didCollide, out hitEdgeOfMap);
    }

    /// <summary>
    /// Shared by both collision helpers and usable with any grid indexed [y, x]. The results go
    /// into the static orthoPenetrations and dots arrays, so two calls must not run at the same
    /// time.
    /// </summary>
    public static GameVec MoveBodySquare(GameVec pos, GameVec vel, float radius, float dtime, bool ignoreWalls, bool[,] walkableGrid, out bool didCollide, out bool hitEdgeOfMap)
    {
        hitEdgeOfMap = false;
        didCollide = false;
        if (vel.magnitudeSqr < 0f)
        {
            return pos;
        }
        int length = walkableGrid.GetLength(1);
        int length2 = walkableGrid.GetLength(0);
        GameVec lhs = pos;
        GameVec a = lhs + vel * dtime;
        GameVec result = a;
        // Adding 0.5 before Floor maps cell i to the span [i - 0.5, i + 0.5). Example: x 3.3,
        // radius 0.4 gives a right edge of 4.2, which is cell 4 with a penetration of 0.2.
        float num = a.x + 0.5f;
        float num2 = a.y + 0.5f;
        float num3 = num - radius;
        float num4 = num;
        float num5 = num + radius;
        float num6 = num2 - radius;
        float num7 = num2;
        float num8 = num2 + radius;
        int num9 = Mathf.FloorToInt(num3);
        int num10 = Mathf.FloorToInt(num4);
        int num11 = Mathf.FloorToInt(num5);
        int num12 = Mathf.FloorToInt(num6);
        int num13 = Mathf.FloorToInt(num7);
        int num14 = Mathf.FloorToInt(num8);
        // If the centre cell is off the grid, the body stays where it was and is reported as
        // touching the edge.
        if (num10 < 0 || num10 >= length || num13 < 0 || num13 >= length2)
        {
            hitEdgeOfMap = true;
            return pos;
        }
        int num15 = 0;
        MapHelper.orthoPenetrations[0] = 0f;
        MapHelper.orthoPenetrations[1] = 0f;
        MapHelper.orthoPenetrations[2] = 0f;
        MapHelper.orthoPenetrations[3] = 0f;
        float num16 = 0f;
        // Orthogonal checks use only the centre row and centre column. Leaving the grid counts as
        // blocked and also sets hitEdgeOfMap. num16 sums every push so the slide below can move
        // the same total distance.
        if (num9 < 0 || (!ignoreWalls && !walkableGrid[num13, num9]))
        {
            if (num9 < 0)
            {
                hitEdgeOfMap = true;
            }
            float num17 = 1f - MathUtils.Frac(num3);
            MapHelper.orthoPenetrations[0] = num17;
            num15++;
            result += new GameVec(num17, 0f);
            num16 += num17;
        }
        if (num11 >= length || (!ignoreWalls && !walkableGrid[num13, num11]))
        {
            if (num11 >= length)
            {
                hitEdgeOfMap = true;
            }
            float num18 = MathUtils.Frac(num5);
            MapHelper.orthoPenetrations[1] = num18;
            num15++;
            result -= new GameVec(num18, 0f);
            num16 += num18;
        }
        if (num12 < 0 || (!ignoreWalls && !walkableGrid[num12, num10]))
        {
            if (num12 < 0)
            {
                hitEdgeOfMap = true;
            }
            float num19 = 1f - MathUtils.Frac(num6);
            MapHelper.orthoPenetrations[2] = num19;
            num15++;
            result += new GameVec(0f, num19);
            num16 += num19;
        }
        if (num14 >= length2 || (!ignoreWalls && !walkableGrid[num14, num10]))
        {
            if (num14 >= length2)
            {
                hitEdgeOfMap = true;
            }
            float num20 = MathUtils.Frac(num8);
            MapHelper.orthoPenetrations[3] = num20;
            num15++;
            result -= new GameVec(0f, num20);
            num16 += num20;
        }
        if (num15 > 0)
        {
            didCollide = true;
        }
        else
        {
            // Corner cells are tested only when no orthogonal cell blocked. That means num9,
            // num11, num12 and num14 are all inside the grid here, so these lookups stay in range.
            // Each blocked corner pushes out along its shallower axis.
            if (!ignoreWalls && !walkableGrid[num12, num9])
            {
                float num21 = 1f - MathUtils.Frac(num3);
                float num22 = 1f - MathUtils.Frac(num6);
                if (num21 < num22)
                {
                    MapHelper.orthoPenetrations[0] = num21;
                    result += new GameVec(num21, 0f);
                    num16 += num21;
                }
                else
                {
                    MapHelper.orthoPenetrations[2] = num22;
                    result += new GameVec(0f, num22);
                    num16 += num22;
                }
                didCollide = true;
            }
            if (!ignoreWalls && !walkableGrid[num12, num11])
            {
                float num23 = MathUtils.Frac(num5);
                float num24 = 1f - MathUtils.Frac(num6);
                if (num23 < num24)
                {
                    MapHelper.orthoPenetrations[1] = num23;
                    result -= new GameVec(num23, 0f);
                    num16 += num23;
                }
                else
                {
                    MapHelper.orthoPenetrations[2] = num24;
                    result += new GameVec(0f, num24);
                    num16 += num24;
                }
                didCollide = true;
            }
            if (!ignoreWalls && !walkableGrid[num14, num9])
            {
                float num25 = 1f - MathUtils.Frac(num3);
                float num26 = MathUtils.Frac(num8);
                if (num25 < num26)
                {
                    MapHelper.orthoPenetrations[0] = num25;
                    result += new GameVec(num25, 0f);
                    num16 += num25;
                }
                else
                {
                    MapHelper.orthoPenetrations[3] = num26;
                    result -= new GameVec(0f, num26);
                    num16 += num26;
                }
                didCollide = true;
            }
            if (!ignoreWalls && !walkableGrid[num14, num11])
            {
                float num27 = MathUtils.Frac(num5);
                float num28 = MathUtils.Frac(num8);
                if (num27 < num28)
                {
                    MapHelper.orthoPenetrations[1] = num27;
                    result -= new GameVec(num27, 0f);
                    num16 += num27;
                }
                else
                {
                    MapHelper.orthoPenetrations[3] = num28;
                    result -= new GameVec(0f, num28);
                    num16 += num28;
                }
                didCollide = true;
            }
        }
        if (didCollide)
        {
            GameVec normalized = vel.normalized;
            // A direction is only a slide candidate when the side it moves toward had no
            // penetration. Blocked sides get -1, which can never win.
            if (MapHelper.orthoPenetrations[1] <= 0f)
            {
                MapHelper.dots[0] = GameVec.Dot(new GameVec(1f, 0f), normalized);
            }
            else
            {
                MapHelper.dots[0] = -1f;
            }
            if (MapHelper.orthoPenetrations[0] <= 0f)
            {
                MapHelper.dots[1] = GameVec.Dot(new GameVec(-1f, 0f), normalized);
            }
            else
            {
                MapHelper.dots[1] = -1f;
            }
            if (MapHelper.orthoPenetrations[3] <= 0f)
            {
                MapHelper.dots[2] = GameVec.Dot(new GameVec(0f, 1f), normalized);
            }
            else
            {
                MapHelper.dots[2] = -1f;
            }
            if (MapHelper.orthoPenetrations[2] <= 0f)
            {
                MapHelper.dots[3] = GameVec.Dot(new GameVec(0f, -1f), normalized);
            }
            else
            {
                MapHelper.dots[3] = -1f;
            }
            float num29 = 0f;
            int num30 = -1;
            // Picks the free direction best aligned with the velocity. A direction counts only
            // with a dot above 0, so if none qualifies num30 stays -1 and no slide happens.
            for (int i = 0; i < MapHelper.dots.Length; i++)
            {
                if (MapHelper.dots[i] > num29)
                {
                    num30 = i;
                    num29 = MapHelper.dots[i];
                }
            }
            // Slides along the chosen axis by the total penetration, then pushes back out if the
            // new leading edge is now inside a blocked or off-grid cell.
            switch (num30)
            {
            case 0:
            {
                GameVec rhs = new GameVec(num16, 0f);
                result += rhs;
                float num31 = result.x + 0.5f + radius;
                int num32 = Mathf.FloorToInt(num31);
                if (num32 >= length || (!ignoreWalls && !walkableGrid[num13, num32]))
                {
                    if (num32 >= length)
                    {
                        hitEdgeOfMap = true;
                    }
                    float num33 = MathUtils.Frac(num31);
                    result -= new GameVec(num33, 0f);
                }
                break;
            }
            case 1:
            {
                GameVec rhs = new GameVec(-num16, 0f);
                result += rhs;
                float num34 = result.x + 0.5f - radius;
                int num35 = Mathf.FloorToInt(num34);
                if (num35 < 0 || (!ignoreWalls && !walkableGrid[num13, num35]))
                {
                    if (num35 < 0)
                    {
                        hitEdgeOfMap = true;
                    }
                    float num36 = 1f - MathUtils.Frac(num34);
                    result += new GameVec(num36, 0f);
                }
                break;
            }
            case 2:
            {
                GameVec rhs = new GameVec(0f, num16);
                result += rhs;
                float num37 = result.y + 0.5f + radius;
                int num38 = Mathf.FloorToInt(num37);
                if (num38 >= length2 || (!ignoreWalls && !walkableGrid[num38, num10]))
                {
                    if (num38 >= length2)
                    {
                        hitEdgeOfMap = true;
                    }
                    float num39 = MathUtils.Frac(num37);
                    result -= new GameVec(0f, num39);
                }
                break;
            }
            case 3:
            {
                GameVec rhs = new GameVec(0f, -num16);
                result += rhs;
                float num40 = result.y + 0.5f - radius;
                int num41 = Mathf.FloorToInt(num40);
                if (num41 < 0 || (!ignoreWalls && !walkableGrid[num41, num10]))
                {
                    if (num41 < 0)
                    {
                        hitEdgeOfMap = true;
                    }
                    float num42 = 1f - MathUtils.Frac(num40);
                    result += new GameVec(0f, num42);
                }
                break;
            }
            }
            // Caps the corrected step so it is never longer than the unobstructed step. Example: a
            // 0.1 step that resolves to 0.25 is scaled by 0.4.
            float magnitude = (a - lhs).magnitude;
            float magnitude2 = (result - lhs).magnitude;
            if (magnitude2 > magnitude)
            {
                result = lhs + (result - lhs) * (magnitude / magnitude2);
            }
        }
        return result;
    }

    private bool setup;

    private bool ready;

    private float[,] closed;

    private Coord2[,] parents;

    private Coord2[] orderedOffsets;

    public int height;

    public int width;

    public CellState[,] cellGrid;

    public bool[,] WalkableGrid;

    public bool[,] NotWalkableGrid;

    public bool[,] ConsumesProjectilesGrid;

    private BinaryHeap<SearchNode> open = new BinaryHeap<SearchNode>();

    private Stack<SearchNode> searchNodePool = new Stack<SearchNode>();

    private static Dictionary<float, float> heroRadiusToAngledCollideDist = new Dictionary<float, float>();

    internal static float[] orthoPenetrations = new float[4];

    internal static float[] dots = new float[4];
}
