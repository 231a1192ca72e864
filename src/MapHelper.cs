/*
 * Keeps a cached, row-major [y, x] grid of cell states for the current map and answers spatial
 * queries against it: walkability, movement areas, paths, line of sight, target areas and body
 * movement with wall collision. CreateCache builds the grid once from the prototype map,
 * preferring entries in the game state's modified cell list. It also builds the derived boolean
 * grids and flood-fill regions, then sets ready. FindPath and FindMovementArea check ready before
 * searching, but most other queries index cellGrid directly and need the cache built first. Both
 * searches reuse the same open heap and the same closed and parents arrays, and MoveBodySquare
 * writes static scratch arrays, so none of these calls may overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

/// <summary>
/// The shared instance is reached through inst, which reads it from GameStateManager rather than
/// from a static field here.
/// </summary>
public class MapHelper
{
    /// <summary>
    /// If GameStateManager.inst is not available yet, setup stays false, and FindPath or
    /// FindMovementArea retry the hookup on each call.
    /// </summary>
    public MapHelper()
    {
        this.EnsureSetup();
    }

    /// <summary>
    /// If GameStateManager.inst is null, this member access throws.
    /// </summary>
    public static MapHelper inst
    {
        get
        {
            return GameStateManager.inst.MapHelper;
        }
    }

    /// <summary>
    /// Half of width and height as floats; for example width 9 and height 6 give (4.5, 3). Before
    /// the cache is built both are 0, so the result is (0, 0).
    /// </summary>
    public GameVec Center
    {
        get
        {
            return new GameVec((float)this.width / 2f, (float)this.height / 2f);
        }
    }

    /// <summary>
    /// The setup flag keeps CreateCache from being subscribed twice. If a game state already exists
    /// the cache is built now; otherwise the GameStateUpdated event builds it later. CreateCache
    /// unsubscribes itself once it has run.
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

    /// <summary>
    /// Does nothing once ready is set. Unlike EnsureSetup, it does not check GameStateManager.inst
    /// for null before CreateCache reads it.
    /// </summary>
    public void EnsureCache()
    {
        this.CreateCache();
    }

    /// <summary>
    /// Runs at most once, because the ready flag returns early on every later call. The search
    /// buffers are sized height by width and indexed [y, x], matching cellGrid.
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
        // Each prototype cell scans the whole modified list, with no early break. If several
        // modified entries share a coord, the last one in the list wins.
        for (int i = 0; i < map.cellData.Count; i++)
        {
            ProtoMapData.ProtoCellData protoCellData = map.cellData[i];
            CellState matchedState = null;
            using (List<CellState>.Enumerator enumerator = gameState.modifiedCellStates.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CellState modifiedCell = enumerator.Current;
                    if (modifiedCell.coord == protoCellData.coord)
                    {
                        matchedState = modifiedCell;
                    }
                }
            }
            // Cells that are not listed in map.cellData stay null here. GetCellState later fills
            // such a cell with a Hidden state on first access.
            CellState cellState = matchedState ?? new CellState(map.cellData[i]);
            this.cellGrid[cellState.coord.y, cellState.coord.x] = cellState;
        }
        // Diagonals come first, then orthogonals. FindPath_Internal expands neighbours in this
        // order and only replaces a cost that is strictly lower, so on equal costs the neighbour
        // visited first keeps its parent.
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
        // The derived grids are reallocated only when the map size changes; otherwise they are
        // overwritten in place. Any caller holding a reference, such as one passed to the static
        // MoveBodySquare, then sees the new values.
        if (this.ConsumesProjectilesGrid == null || this.ConsumesProjectilesGrid.GetLength(0) != this.cellGrid.GetLength(0) || this.ConsumesProjectilesGrid.GetLength(1) != this.cellGrid.GetLength(1))
        {
            this.ConsumesProjectilesGrid = new bool[this.height, this.width];
        }
        if (this.WalkableGrid == null || this.WalkableGrid.GetLength(0) != this.cellGrid.GetLength(0) || this.WalkableGrid.GetLength(1) != this.cellGrid.GetLength(1))
        {
            this.WalkableGrid = new bool[this.height, this.width];
            this.NotWalkableGrid = new bool[this.height, this.width];
        }
        // Every cellGrid entry is dereferenced here, so the prototype map must cover every cell of
        // the width by height rectangle. A null entry throws.
        for (int y = 0; y < this.height; y++)
        {
            for (int x = 0; x < this.width; x++)
            {
                this.ConsumesProjectilesGrid[y, x] = this.cellGrid[y, x].ConsumesProjectiles;
                this.WalkableGrid[y, x] = this.cellGrid[y, x].IsWalkable;
                this.NotWalkableGrid[y, x] = !this.cellGrid[y, x].IsWalkable;
            }
        }
        // Regions are built before ready is set. After unsubscribing, later game state updates do
        // not rebuild the cache; single cell changes reach only the derived grids, through
        // HandleChangedCell.
        this.UpdateRegions();
        this.ready = true;
        GameStateManager.inst.GameStateUpdated -= this.CreateCache;
    }

    /// <summary>
    /// Region 0 means unassigned. UpdateRegionSub only claims cells whose region is still 0, so
    /// this reset must come before any flood fill.
    /// </summary>
    public void ClearRegions()
    {
        for (int y = 0; y < this.height; y++)
        {
            for (int x = 0; x < this.width; x++)
            {
                CellState cellState = this.cellGrid[y, x];
                if (cellState != null)
                {
                    cellState.region = 0;
                }
            }
        }
    }

    /// <summary>
    /// Scans row by row and seeds a flood fill from every non-Hidden cell. The id increases for
    /// every cell, even skipped ones, so cell (x, y) seeds with id 1 + y * width + x. Ids are
    /// therefore unique but not consecutive. Cells already claimed by an earlier fill are ignored,
    /// and Hidden cells keep region 0.
    /// </summary>
    private void UpdateRegions()
    {
        this.ClearRegions();
        int regionId = 1;
        for (int y = 0; y < this.height; y++)
        {
            for (int x = 0; x < this.width; x++)
            {
                CellState cellState = this.cellGrid[y, x];
                if (cellState != null)
                {
                    if (cellState.state != CellState.State.Hidden)
                    {
                        this.UpdateRegionSub(x, y, cellState.state, regionId);
                    }
                }
                regionId++;
            }
        }
    }

    /// <summary>
    /// Recursive four-way flood fill. It stops at the grid bounds, at null cells, at cells of a
    /// different state and at cells that already have a region. Only orthogonal neighbours join a
    /// region, so two cells that touch only diagonally get separate ids.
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
    /// Both searches must start here. closed is set to float.MaxValue, which means "not reached".
    /// parents is not cleared, because each search only follows parent links it wrote itself.
    /// </summary>
    private void ResetOpenAndClosed()
    {
        this.open.Clear();
        for (int y = 0; y < this.height; y++)
        {
            for (int x = 0; x < this.width; x++)
            {
                this.closed[y, x] = float.MaxValue;
            }
        }
    }

    /// <summary>
    /// Only the three derived boolean grids are refreshed for this cell. Regions and the cellGrid
    /// entry are left unchanged. Before ready it does nothing, since CreateCache will read current
    /// states when it runs.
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

    /// <summary>
    /// Out-of-range coords return false. An in-range coord with no cell is given a Hidden state
    /// through GetCellState, which becomes a lasting side effect on cellGrid.
    /// </summary>
    public bool IsWalkable(Coord2 coord)
    {
        CellState cellStateSafe = this.GetCellStateSafe(coord.x, coord.y);
        return cellStateSafe != null && cellStateSafe.IsWalkable;
    }

    /// <summary>
    /// Tests the cells under the four corners of a square with half-size radius around pos, and is
    /// true only if all four are walkable. Evaluation stops at the first corner that fails.
    /// </summary>
    public bool WalkableTest(GameVec pos, float radius)
    {
        return this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(-radius, -radius))) && this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(radius, -radius))) && this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(-radius, radius))) && this.IsWalkable(KTTransform.GameToCoord(pos + new GameVec(radius, radius)));
    }

    /// <summary>
    /// When the map is not ready, this logs an error and returns an empty area. The internal search
    /// returns null instead when the origin is out of bounds.
    /// </summary>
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
    /// Returns null for a non-positive maxDistance, for a map that is not ready, or when no path
    /// within maxDistance exists.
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
    /// Dijkstra-style expansion over four-way steps that each cost 1, so a distance equals the
    /// number of steps taken. Every walkable cell reached within radius is returned with its
    /// distance. Worked example in an open field with radius 2: the origin at 0, four cells at 1
    /// and eight at 2, 13 nodes in all. Nodes at exactly radius are added but not expanded.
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
        SearchNode node = new SearchNode
        {
            distance = 0f,
            coord = origin
        };
        binaryHeap.Add(node);
        // The origin's closed cost is set to 0 so that its own popped node passes the stale check
        // below.
        this.closed[origin.y, origin.x] = 0f;
        while (this.open.HasItems)
        {
            SearchNode searchNode = this.open.Pop();
            Coord2 coord = searchNode.coord;
            // A cell can be queued more than once as its cost improves. Outdated entries, whose
            // distance is above the recorded best, are dropped here.
            if (searchNode.distance <= this.closed[coord.y, coord.x])
            {
                // Blocked cells still get a closed cost when queued, but they are neither returned
                // nor expanded, so walls cut off the area. A blocked origin yields an empty area.
                if (this.cellGrid[coord.y, coord.x].IsWalkable)
                {
                    cellArea.coords.Add(searchNode);
                    if (searchNode.distance < (float)radius)
                    {
                        int neighbourCount = 0;
                        // Steps by 2, so only dy = -1 and dy = +1 are visited; the next loop
                        // handles dx the same way.
                        for (int dy = -1; dy <= 1; dy += 2)
                        {
                            Coord2 neighbour = new Coord2(coord.x, coord.y + dy);
                            float stepCost = 1f;
                            float newDistance = searchNode.distance + stepCost;
                            if (neighbour.IsValid(this.width, this.height) && newDistance < this.closed[neighbour.y, neighbour.x])
                            {
                                this.closed[neighbour.y, neighbour.x] = newDistance;
                                this.parents[neighbour.y, neighbour.x] = coord;
                                node = new SearchNode();
                                node.coord = neighbour;
                                node.distance = newDistance;
                                SearchNode neighbourNode = node;
                                this.open.Add(neighbourNode);
                            }
                            neighbourCount++;
                        }
                        for (int dx = -1; dx <= 1; dx += 2)
                        {
                            Coord2 neighbour = new Coord2(coord.x + dx, coord.y);
                            float stepCost = 1f;
                            float newDistance = searchNode.distance + stepCost;
                            if (neighbour.IsValid(this.width, this.height) && newDistance < this.closed[neighbour.y, neighbour.x])
                            {
                                this.closed[neighbour.y, neighbour.x] = newDistance;
                                this.parents[neighbour.y, neighbour.x] = coord;
                                node = new SearchNode();
                                node.coord = neighbour;
                                node.distance = newDistance;
                                SearchNode neighbourNode = node;
                                this.open.Add(neighbourNode);
                            }
                            neighbourCount++;
                        }
                    }
                }
            }
        }
        return cellArea;
    }

    /// <summary>
    /// Takes a pooled node when one exists and overwrites both of its fields. Nodes built by
    /// FindMovementArea_Internal and GetTargettableArea do not use the pool, because they stay
    /// referenced in the returned CellArea.
    /// </summary>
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

    /// <summary>
    /// The caller must not keep any reference to sn, since CreateSearchNode will reuse and
    /// overwrite it.
    /// </summary>
    private void ReleaseSearchNode(SearchNode sn)
    {
        this.searchNodePool.Push(sn);
    }

    /// <summary>
    /// Dijkstra-style search over eight neighbours. An orthogonal step costs 1 and a diagonal step
    /// costs 2, so a diagonal is never cheaper than two orthogonal steps. from is indexed without a
    /// bounds check, so it must lie inside the grid.
    /// </summary>
    private MovementPath FindPath_Internal(Coord2 from, Coord2 dest, int maxDistance)
    {
        this.ResetOpenAndClosed();
        this.closed[from.y, from.x] = 0f;
        this.open.Add(this.CreateSearchNode(from, 0f));
        SearchNode lastNode = null;
        while (this.open.HasItems)
        {
            // The node popped on the previous pass is returned to the pool only now, once the loop
            // has finished using it.
            if (lastNode != null)
            {
                this.ReleaseSearchNode(lastNode);
            }
            lastNode = this.open.Pop();
            Coord2 crumbCoord = lastNode.coord;
            bool isWalkable = false;
            if (this.cellGrid[crumbCoord.y, crumbCoord.x].IsWalkable)
            {
                isWalkable = true;
            }
            // There is no stale-entry check here. An outdated node is still expanded, but its
            // neighbours change only when a new cost beats closed. Nodes on blocked cells or past
            // maxDistance are dropped, so a blocked start gives null.
            if (isWalkable && lastNode.distanceI <= maxDistance)
            {
                // Follows parents back from dest to from, then reverses the list so it runs from
                // start to end with both ends included. For example, (0,0) to (2,0) gives [(0,0),
                // (1,0), (2,0)], and from equal to dest gives [from].
                if (crumbCoord == dest)
                {
                    MovementPath movementPath = new MovementPath();
                    Coord2 pathCoord = crumbCoord;
                    while (pathCoord != from)
                    {
                        movementPath.Add(pathCoord);
                        pathCoord = this.parents[pathCoord.y, pathCoord.x];
                    }
                    movementPath.Add(pathCoord);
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
                        // A diagonal step is refused only when both orthogonal cells it passes
                        // between are blocked; one open side is enough. Moving from (3,3) to (4,4)
                        // checks (4,3) and (3,4).
                        if (crumbCoord.x != coord.x && crumbCoord.y != coord.y)
                        {
                            if (!this.cellGrid[crumbCoord.y, coord.x].IsWalkable && !this.cellGrid[coord.y, crumbCoord.x].IsWalkable)
                            {
                                continue;
                            }
                        }
                        float stepCost = Mathf.Abs((float)x) + Mathf.Abs((float)y);
                        float newDistance = lastNode.distance + stepCost;
                        if (newDistance < this.closed[coord.y, coord.x])
                        {
                            this.parents[coord.y, coord.x] = crumbCoord;
                            this.closed[coord.y, coord.x] = newDistance;
                            SearchNode neighbourNode = this.CreateSearchNode(coord, newDistance);
                            this.open.Add(neighbourNode);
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
    /// Out-of-range x or y throws, and so does a call before the cache exists, when cellGrid is
    /// still null. An in-range null entry is replaced by a new Hidden cell, which is stored and
    /// returned.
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

    /// <summary>
    /// Returns null outside the grid; inside it, this behaves like GetCellState, including creating
    /// Hidden cells.
    /// </summary>
    public CellState GetCellStateSafe(int x, int y)
    {
        if (x >= 0 && x < this.width && y >= 0 && y < this.height)
        {
            return this.GetCellState(x, y);
        }
        return null;
    }

    /// <summary>
    /// Enumerates lazily in column-major order, with x outer and y inner. It yields null entries as
    /// they are and, unlike GetCellState, creates no cells.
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
    /// The distance from Coord2.DistanceCrow is floored before an inclusive range test. For
    /// example, 2.83 becomes 2, which passes a range of 1 to 2.
    /// </summary>
    public static bool DistanceCheck(Coord2 from, Coord2 dest, float minRadius, float maxRadius)
    {
        float distance = Coord2.DistanceCrow(from, dest);
        distance = Mathf.Floor(distance);
        return distance >= minRadius && distance <= maxRadius;
    }

    /// <summary>
    /// Same test as the overload above, but it also hands back the floored distance that was
    /// tested.
    /// </summary>
    public static bool DistanceCheck(Coord2 from, Coord2 dest, float minRadius, float maxRadius, out float dist)
    {
        dist = Coord2.DistanceCrow(from, dest);
        dist = Mathf.Floor(dist);
        return dist >= minRadius && dist <= maxRadius;
    }

    /// <summary>
    /// If dest is not an in-bounds walkable cell, this walks back toward src along the straight
    /// line in 0.5 steps. It starts 0.5 short of dest and takes the first walkable cell found. For
    /// a dest 3 units away the tries are at 2.5, 2.0, and so on down to 0, which is src itself. If
    /// none passes, dest is returned unchanged.
    /// </summary>
    public Coord2 MovePointAdjust(Coord2 src, Coord2 dest)
    {
        if (!this.MovePointAdjustTest(src, dest))
        {
            GameVec srcPos = KTTransform.CoordToGame(src);
            GameVec destPos = KTTransform.CoordToGame(dest);
            GameVec toDest = destPos - srcPos;
            float distance = toDest.magnitude - 0.5f;
            while (distance >= 0f)
            {
                GameVec offset = toDest.normalized * distance;
                GameVec candidatePos = srcPos + offset;
                Coord2 coord = KTTransform.GameToCoord(candidatePos);
                if (this.MovePointAdjustTest(src, coord))
                {
                    dest = coord;
                    break;
                }
                distance -= 0.5f;
            }
        }
        return dest;
    }

    /// <summary>
    /// src is ignored; only dest is bounds-checked and tested for walkability.
    /// </summary>
    public bool MovePointAdjustTest(Coord2 src, Coord2 dest)
    {
        return dest.IsValid(this.width, this.height) && this.cellGrid[dest.y, dest.x].IsWalkable;
    }

    /// <summary>
    /// RaycastSimple returns true when the line is blocked, hence the negation. from equal to dest
    /// counts as blocked, so a cell is never shootable from itself.
    /// </summary>
    public bool RaycastShootable(Coord2 from, Coord2 dest)
    {
        return !MapHelper.RaycastSimple(from, dest, this.cellGrid);
    }

    /// <summary>
    /// Positions are truncated toward zero by the int cast and then clamped into the grid, so -0.7
    /// maps to 0 and a coordinate past the edge maps to the last row or column. The bounds come
    /// from MapHelper.inst, not from this instance.
    /// </summary>
    public bool RaycastShootableClamped(GameVec from, GameVec dest)
    {
        int fromX = Mathf.Clamp((int)from.x, 0, MapHelper.inst.width - 1);
        int fromY = Mathf.Clamp((int)from.y, 0, MapHelper.inst.height - 1);
        int destX = Mathf.Clamp((int)dest.x, 0, MapHelper.inst.width - 1);
        int destY = Mathf.Clamp((int)dest.y, 0, MapHelper.inst.height - 1);
        return !MapHelper.RaycastSimple(new Coord2(fromX, fromY), new Coord2(destX, destY), this.cellGrid);
    }

    /// <summary>
    /// Steps one cell at a time along the longer axis and tracks the fractional position on the
    /// shorter axis. At each step it blends the two cells straddling that position by their overlap
    /// and reports blocked when the blend exceeds the tuning threshold. The offset runs from 0 up
    /// to but not including the full delta, so the start cell is tested but the destination cell is
    /// not. Example from (0,0) to (4,1): yPerX is 0.25, and at xOffset 2 the y offset is 0.5. Cells
    /// (2,0) and (2,1) are then weighted 0.5 each, so one blocked cell scores 0.5.
    /// </summary>
    private static bool RaycastSimple(Coord2 from, Coord2 dest, CellState[,] grid)
    {
        float threshold = ProtoSingleton<ProtoBoardTuning>.inst.RaycastBlockThreshold;
        int dx = dest.x - from.x;
        int dy = dest.y - from.y;
        if (dx == 0 && dy == 0)
        {
            return true;
        }
        if (Mathf.Abs(dx) >= Mathf.Abs(dy))
        {
            // dx cannot be 0 here: both-zero returned above, and |dx| is at least |dy|.
            float yPerX = (float)dy / (float)dx;
            int xStep;
            if (dx > 0)
            {
                xStep = 1;
            }
            else
            {
                xStep = -1;
            }
            int xOffset = 0;
            while (xOffset != dx)
            {
                float yOffset = (float)xOffset * yPerX;
                int yOffsetFloor = Mathf.FloorToInt(yOffset);
                int yOffsetCeil = Mathf.CeilToInt(yOffset);
                // When the y offset is a whole number, floor equals ceil and ceilWeight is 0, so
                // only one cell contributes, with full weight.
                float ceilWeight = yOffset - (float)yOffsetFloor;
                float floorWeight = 1f - ceilWeight;
                int cellX = from.x + xOffset;
                int floorCellY = from.y + yOffsetFloor;
                int ceilCellY = from.y + yOffsetCeil;
                try
                {
                    float tryBlockedAmount = floorWeight * ((!grid[floorCellY, cellX].IsWalkable) ? 1f : 0f) + ceilWeight * ((!grid[ceilCellY, cellX].IsWalkable) ? 1f : 0f);
                    threshold = tryBlockedAmount;
                    threshold = ProtoSingleton<ProtoBoardTuning>.inst.RaycastBlockThreshold;
                }
                catch
                {
                    Debug.LogError("Failed to run the tryRun");
                }
                float blockedAmount = floorWeight * ((!grid[floorCellY, cellX].IsWalkable) ? 1f : 0f) + ceilWeight * ((!grid[ceilCellY, cellX].IsWalkable) ? 1f : 0f);
                if (blockedAmount > threshold)
                {
                    return true;
                }
                xOffset += xStep;
            }
        }
        else
        {
            // Mirror of the branch above with the axes swapped. dy is non-zero here because |dy|
            // is greater than |dx|.
            float xPerY = (float)dx / (float)dy;
            int yStep;
            if (dy > 0)
            {
                yStep = 1;
            }
            else
            {
                yStep = -1;
            }
            int yOffset = 0;
            while (yOffset != dy)
            {
                float xOffset = (float)yOffset * xPerY;
                int xOffsetFloor = Mathf.FloorToInt(xOffset);
                int xOffsetCeil = Mathf.CeilToInt(xOffset);
                float ceilWeight = xOffset - (float)xOffsetFloor;
                float floorWeight = 1f - ceilWeight;
                int floorCellX = from.x + xOffsetFloor;
                int ceilCellX = from.x + xOffsetCeil;
                int cellY = from.y + yOffset;
                float blockedAmount = floorWeight * ((!grid[cellY, floorCellX].IsWalkable) ? 1f : 0f) + ceilWeight * ((!grid[cellY, ceilCellX].IsWalkable) ? 1f : 0f);
                if (blockedAmount > threshold)
                {
                    return true;
                }
                yOffset += yStep;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans the square of side 2 * ceil(maxRadius) + 1 around from, skipping from itself. It keeps
    /// in-bounds cells whose floored distance is in range and whose line is unblocked. dist is
    /// already floored, so CeilToInt leaves it unchanged.
    /// </summary>
    public CellArea GetTargettableArea(Coord2 from, float minRadius, float maxRadius)
    {
        CellArea cellArea = new CellArea();
        int searchRadius = Mathf.CeilToInt(maxRadius);
        for (int dy = -searchRadius; dy <= searchRadius; dy++)
        {
            for (int dx = -searchRadius; dx <= searchRadius; dx++)
            {
                if ((dx != 0 || dy != 0))
                {
                    Coord2 coord = new Coord2(from.x + dx, from.y + dy);
                    float dist;
                    if (coord.IsValid(this.width, this.height) && MapHelper.DistanceCheck(from, coord, minRadius, maxRadius, out dist) && this.RaycastShootable(from, coord))
                    {
                        SearchNode node = new SearchNode
                        {
                            distance = (float)Mathf.CeilToInt(dist),
                            coord = coord
                        };
                        cellArea.coords.Add(node);
                    }
                }
            }
        }
        return cellArea;
    }

    /// <summary>
    /// Lazily yields in-bounds coords whose floored distance is between minRadius and maxRadius.
    /// With the default minRadius of 0 this includes from itself. With onlyWalkable, in-range
    /// blocked cells are skipped, and the lookup can create Hidden cells as a side effect.
    /// </summary>
    public IEnumerable<Coord2> GetCoordsInCircle(Coord2 from, float maxRadius, float minRadius = 0f, bool onlyWalkable = false)
    {
        int maxRadiusI = Mathf.CeilToInt(maxRadius);
        for (int dy = -maxRadiusI; dy <= maxRadiusI; dy++)
        {
            for (int dx = -maxRadiusI; dx <= maxRadiusI; dx++)
            {
                Coord2 dest = new Coord2(from.x + dx, from.y + dy);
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
    /// Returns world-space XZ bounds packed as (minX, minZ, maxX, maxZ). Each cell centre from
    /// KTTransform.CoordToWorld is widened by 0.5 on X and Z. The first cell seeds all four values,
    /// and an empty cellData returns Vector4.zero.
    /// </summary>
    public Vector4 CalcMinMaxVector4(ProtoMapData mapData)
    {
        Vector4 result = Vector4.zero;
        bool isFirst = true;
        foreach (ProtoMapData.ProtoCellData protoCellData in mapData.cellData)
        {
            Vector3 cellCenter = KTTransform.CoordToWorld(protoCellData.coord);
            Vector3 cellMin = cellCenter - new Vector3(0.5f, 0f, 0.5f);
            Vector3 cellMax = cellCenter + new Vector3(0.5f, 0f, 0.5f);
            if (isFirst || cellMin.x < result.x)
            {
                result.x = cellMin.x;
            }
            if (isFirst || cellMin.z < result.y)
            {
                result.y = cellMin.z;
            }
            if (isFirst || cellMax.x > result.z)
            {
                result.z = cellMax.x;
            }
            if (isFirst || cellMax.z > result.w)
            {
                result.w = cellMax.z;
            }
            isFirst = false;
        }
        return result;
    }

    /// <summary>
    /// Moves the body to pos + vel * dtime, then tests each cell under the body's square at that
    /// target. Cells outside the grid count as blocked and set hitEdgeOfMap, and ignoreWalls
    /// switches the test to CanBeChargedThrough. Only the single deepest penetration is used: the
    /// velocity is deflected along its normal at unchanged speed, and a positional push-out is
    /// added only for corner hits or more than one orthogonal hit.
    /// </summary>
    public GameVec MoveBody_Charge(GameVec pos, GameVec vel, float radius, float dtime, bool ignoreWalls, out bool didCollide, out bool hitEdgeOfMap)
    {
        hitEdgeOfMap = false;
        GameVec startPos = pos;
        GameVec targetPos = startPos + vel * dtime;
        GameVec result = targetPos;
        // The +0.5 shift makes cell n cover [n - 0.5, n + 0.5) in game units, so flooring gives
        // the cell index. Example with target x 2.7 and radius 0.4: shifted 3.2, left edge 2.8
        // falls in cell 2, and right edge 3.6 falls in cell 3.
        float shiftedX = targetPos.x + 0.5f;
        float shiftedY = targetPos.y + 0.5f;
        float left = shiftedX - radius;
        float centerX = shiftedX;
        float right = shiftedX + radius;
        float bottom = shiftedY - radius;
        float centerY = shiftedY;
        float top = shiftedY + radius;
        int leftCell = Mathf.FloorToInt(left);
        int centerCellX = Mathf.FloorToInt(centerX);
        int rightCell = Mathf.FloorToInt(right);
        int bottomCell = Mathf.FloorToInt(bottom);
        int centerCellY = Mathf.FloorToInt(centerY);
        int topCell = Mathf.FloorToInt(top);
        float halfCell = 0.5f;
        float angledCollideDistance = 0f;
        // The value is sqrt(r^2 + (r + 0.5)^2), cached per exact radius in a static dictionary
        // shared by all instances. For r = 0.5 it is sqrt(0.25 + 1), about 1.118.
        if (!MapHelper.heroRadiusToAngledCollideDist.TryGetValue(radius, out angledCollideDistance))
        {
            float shortSide = radius;
            float longSide = radius + halfCell;
            angledCollideDistance = Mathf.Sqrt(shortSide * shortSide + longSide * longSide);
            MapHelper.heroRadiusToAngledCollideDist[radius] = angledCollideDistance;
        }
        didCollide = false;
        float deepestPenetration = 0f;
        GameVec pushNormal = GameVec.zero;
        int orthogonalHits = 0;
        int cornerHits = 0;
        for (int cellX = leftCell; cellX <= rightCell; cellX++)
        {
            for (int cellY = bottomCell; cellY <= topCell; cellY++)
            {
                CellState cellStateSafe = this.GetCellStateSafe(cellX, cellY);
                bool isBlocked = false;
                if (cellStateSafe == null)
                {
                    isBlocked = true;
                    hitEdgeOfMap = true;
                }
                else if (ignoreWalls)
                {
                    isBlocked = !cellStateSafe.CanBeChargedThrough;
                }
                else
                {
                    isBlocked = !cellStateSafe.IsWalkable;
                }
                if (isBlocked)
                {
                    float penetration = 0f;
                    GameVec normal = GameVec.zero;
                    // For cells in the centre row, penetration is how far the leading edge reaches
                    // into the cell. For example, a right edge of 3.6 gives 0.6 with a normal of
                    // (-1, 0).
                    if (cellY == centerCellY)
                    {
                        if (cellX >= centerCellX)
                        {
                            penetration = MathUtils.Frac(right);
                            normal = new GameVec(-1f, 0f);
                        }
                        else
                        {
                            penetration = 1f - MathUtils.Frac(left);
                            normal = new GameVec(1f, 0f);
                        }
                        if (penetration > 0f)
                        {
                            orthogonalHits++;
                        }
                    }
                    else if (cellX == centerCellX)
                    {
                        if (cellY >= centerCellY)
                        {
                            penetration = MathUtils.Frac(top);
                            normal = new GameVec(0f, -1f);
                        }
                        else
                        {
                            penetration = 1f - MathUtils.Frac(bottom);
                            normal = new GameVec(0f, 1f);
                        }
                        if (penetration > 0f)
                        {
                            orthogonalHits++;
                        }
                    }
                    else
                    {
                        // Cells that are neither in the centre row nor the centre column are
                        // corner cells. They are measured from pos to the point (cellX, cellY),
                        // and they count as hits only within angledCollideDistance.
                        GameVec cornerPos = new GameVec((float)cellX, (float)cellY);
                        GameVec fromCorner = pos - cornerPos;
                        float cornerDistance = fromCorner.magnitude;
                        penetration = angledCollideDistance - cornerDistance;
                        if (penetration > 0f)
                        {
                            normal = fromCorner.normalized;
                            cornerHits++;
                        }
                    }
                    // Only the deepest hit sets the normal. On an exact tie, the cell scanned
                    // first (x outer, y inner) keeps it.
                    if (penetration > deepestPenetration)
                    {
                        deepestPenetration = penetration;
                        pushNormal = normal;
                        didCollide = true;
                    }
                }
            }
        }
        if (didCollide)
        {
            float speed = vel.magnitude;
            // Adds the normal scaled by |vel · normal|, then rescales the result back to the
            // original speed. Glancing example: vel (1,1) with normal (-1,0) gives (0,1), rescaled
            // to (0, 1.414). Head-on example: vel (1,0) with normal (-1,0) gives (0,0), which
            // takes the branch below.
            GameVec deflection = pushNormal * Mathf.Abs(GameVec.Dot(vel, pushNormal));
            GameVec newVel = vel + deflection;
            float newSpeed = newVel.magnitude;
            float speedScale = 1f;
            if (newSpeed > 0f)
            {
                speedScale = speed / newSpeed;
                newVel *= speedScale;
            }
            else
            {
                // When the deflection cancels the velocity exactly, the body continues along
                // vel.RotatedCW rather than stopping.
                newVel = vel.RotatedCW;
            }
            result = startPos + newVel * dtime;
            // A single orthogonal hit relies on the deflected velocity alone. Corner hits, or two
            // or more orthogonal hits, are also pushed out along the normal by the full
            // penetration.
            if (cornerHits > 0 || orthogonalHits > 1)
            {
                GameVec pushOut = pushNormal * deepestPenetration;
                result += pushOut;
            }
        }
        return result;
    }

    /// <summary>
    /// Runs the static version against this instance's WalkableGrid.
    /// </summary>
    public GameVec MoveBodySquare(GameVec pos, GameVec vel, float radius, float dtime, bool ignoreWalls, out bool didCollide, out bool hitEdgeOfMap)
    {
        return MapHelper.MoveBodySquare(pos, vel, radius, dtime, ignoreWalls, this.WalkableGrid, out didCollide, out hitEdgeOfMap);
    }

    /// <summary>
    /// Works only from the given bool grid, plus the static scratch arrays orthoPenetrations and
    /// dots, so overlapping calls would corrupt each other. There are three phases: push out of
    /// blocked orthogonal cells, or else out of blocked corner cells; slide along the free axis
    /// best aligned with vel by the total push; then cap the step length. ignoreWalls skips wall
    /// tests, but grid edges still block.
    /// </summary>
    public static GameVec MoveBodySquare(GameVec pos, GameVec vel, float radius, float dtime, bool ignoreWalls, bool[,] walkableGrid, out bool didCollide, out bool hitEdgeOfMap)
    {
        hitEdgeOfMap = false;
        didCollide = false;
        if (vel.magnitudeSqr < 0f)
        {
            return pos;
        }
        int gridWidth = walkableGrid.GetLength(1);
        int gridHeight = walkableGrid.GetLength(0);
        GameVec startPos = pos;
        GameVec targetPos = startPos + vel * dtime;
        GameVec result = targetPos;
        float shiftedX = targetPos.x + 0.5f;
        float shiftedY = targetPos.y + 0.5f;
        float left = shiftedX - radius;
        float centerX = shiftedX;
        float right = shiftedX + radius;
        float bottom = shiftedY - radius;
        float centerY = shiftedY;
        float top = shiftedY + radius;
        int leftCell = Mathf.FloorToInt(left);
        int centerCellX = Mathf.FloorToInt(centerX);
        int rightCell = Mathf.FloorToInt(right);
        int bottomCell = Mathf.FloorToInt(bottom);
        int centerCellY = Mathf.FloorToInt(centerY);
        int topCell = Mathf.FloorToInt(top);
        // If the centre cell of the target is outside the grid, the body does not move at all.
        if (centerCellX < 0 || centerCellX >= gridWidth || centerCellY < 0 || centerCellY >= gridHeight)
        {
            hitEdgeOfMap = true;
            return pos;
        }
        // The indices of orthoPenetrations mean 0 left, 1 right, 2 bottom and 3 top. A positive
        // entry marks that side as pushed.
        int orthogonalHits = 0;
        MapHelper.orthoPenetrations[0] = 0f;
        MapHelper.orthoPenetrations[1] = 0f;
        MapHelper.orthoPenetrations[2] = 0f;
        MapHelper.orthoPenetrations[3] = 0f;
        float totalPenetration = 0f;
        // Orthogonal checks use only the centre row and centre column. Leaving the grid counts as
        // blocked and also sets hitEdgeOfMap. totalPenetration sums every push so the slide below can move
        // the same total distance.
        if (leftCell < 0 || (!ignoreWalls && !walkableGrid[centerCellY, leftCell]))
        {
            if (leftCell < 0)
            {
                hitEdgeOfMap = true;
            }
            // Example: a left edge of 2.8 lies 0.2 inside blocked cell 2, since that cell ends at
            // 3 in shifted units. The body is pushed +0.2 on x.
            float leftPenetration = 1f - MathUtils.Frac(left);
            MapHelper.orthoPenetrations[0] = leftPenetration;
            orthogonalHits++;
            result += new GameVec(leftPenetration, 0f);
            totalPenetration += leftPenetration;
        }
        if (rightCell >= gridWidth || (!ignoreWalls && !walkableGrid[centerCellY, rightCell]))
        {
            if (rightCell >= gridWidth)
            {
                hitEdgeOfMap = true;
            }
            // Example: a right edge of 3.6 lies 0.6 into cell 3, so the body is pushed -0.6 on x.
            float rightPenetration = MathUtils.Frac(right);
            MapHelper.orthoPenetrations[1] = rightPenetration;
            orthogonalHits++;
            result -= new GameVec(rightPenetration, 0f);
            totalPenetration += rightPenetration;
        }
        if (bottomCell < 0 || (!ignoreWalls && !walkableGrid[bottomCell, centerCellX]))
        {
            if (bottomCell < 0)
            {
                hitEdgeOfMap = true;
            }
            float bottomPenetration = 1f - MathUtils.Frac(bottom);
            MapHelper.orthoPenetrations[2] = bottomPenetration;
            orthogonalHits++;
            result += new GameVec(0f, bottomPenetration);
            totalPenetration += bottomPenetration;
        }
        if (topCell >= gridHeight || (!ignoreWalls && !walkableGrid[topCell, centerCellX]))
        {
            if (topCell >= gridHeight)
            {
                hitEdgeOfMap = true;
            }
            float topPenetration = MathUtils.Frac(top);
            MapHelper.orthoPenetrations[3] = topPenetration;
            orthogonalHits++;
            result -= new GameVec(0f, topPenetration);
            totalPenetration += topPenetration;
        }
        if (orthogonalHits > 0)
        {
            didCollide = true;
        }
        else
        {
            // Corner cells are tested only when no orthogonal cell blocked. That means leftCell,
            // rightCell, bottomCell and topCell are all inside the grid here, so these lookups stay in range.
            // Each blocked corner pushes out along its shallower axis.
            if (!ignoreWalls && !walkableGrid[bottomCell, leftCell])
            {
                float xPenetration = 1f - MathUtils.Frac(left);
                float yPenetration = 1f - MathUtils.Frac(bottom);
                if (xPenetration < yPenetration)
                {
                    MapHelper.orthoPenetrations[0] = xPenetration;
                    result += new GameVec(xPenetration, 0f);
                    totalPenetration += xPenetration;
                }
                else
                {
                    MapHelper.orthoPenetrations[2] = yPenetration;
                    result += new GameVec(0f, yPenetration);
                    totalPenetration += yPenetration;
                }
                didCollide = true;
            }
            if (!ignoreWalls && !walkableGrid[bottomCell, rightCell])
            {
                float xPenetration = MathUtils.Frac(right);
                float yPenetration = 1f - MathUtils.Frac(bottom);
                if (xPenetration < yPenetration)
                {
                    MapHelper.orthoPenetrations[1] = xPenetration;
                    result -= new GameVec(xPenetration, 0f);
                    totalPenetration += xPenetration;
                }
                else
                {
                    MapHelper.orthoPenetrations[2] = yPenetration;
                    result += new GameVec(0f, yPenetration);
                    totalPenetration += yPenetration;
                }
                didCollide = true;
            }
            if (!ignoreWalls && !walkableGrid[topCell, leftCell])
            {
                float xPenetration = 1f - MathUtils.Frac(left);
                float yPenetration = MathUtils.Frac(top);
                if (xPenetration < yPenetration)
                {
                    MapHelper.orthoPenetrations[0] = xPenetration;
                    result += new GameVec(xPenetration, 0f);
                    totalPenetration += xPenetration;
                }
                else
                {
                    MapHelper.orthoPenetrations[3] = yPenetration;
                    result -= new GameVec(0f, yPenetration);
                    totalPenetration += yPenetration;
                }
                didCollide = true;
            }
            if (!ignoreWalls && !walkableGrid[topCell, rightCell])
            {
                float xPenetration = MathUtils.Frac(right);
                float yPenetration = MathUtils.Frac(top);
                if (xPenetration < yPenetration)
                {
                    MapHelper.orthoPenetrations[1] = xPenetration;
                    result -= new GameVec(xPenetration, 0f);
                    totalPenetration += xPenetration;
                }
                else
                {
                    MapHelper.orthoPenetrations[3] = yPenetration;
                    result -= new GameVec(0f, yPenetration);
                    totalPenetration += yPenetration;
                }
                didCollide = true;
            }
        }
        // The indices of dots mean 0 +x, 1 -x, 2 +y and 3 -y. A direction whose side was pushed
        // scores -1 so it cannot win; the others score their alignment with the velocity.
        if (didCollide)
        {
            GameVec direction = vel.normalized;
            if (MapHelper.orthoPenetrations[1] <= 0f)
            {
                MapHelper.dots[0] = GameVec.Dot(new GameVec(1f, 0f), direction);
            }
            else
            {
                MapHelper.dots[0] = -1f;
            }
            if (MapHelper.orthoPenetrations[0] <= 0f)
            {
                MapHelper.dots[1] = GameVec.Dot(new GameVec(-1f, 0f), direction);
            }
            else
            {
                MapHelper.dots[1] = -1f;
            }
            if (MapHelper.orthoPenetrations[3] <= 0f)
            {
                MapHelper.dots[2] = GameVec.Dot(new GameVec(0f, 1f), direction);
            }
            else
            {
                MapHelper.dots[2] = -1f;
            }
            if (MapHelper.orthoPenetrations[2] <= 0f)
            {
                MapHelper.dots[3] = GameVec.Dot(new GameVec(0f, -1f), direction);
            }
            else
            {
                MapHelper.dots[3] = -1f;
            }
            float bestDot = 0f;
            int bestDirection = -1;
            // Picks the free direction best aligned with the velocity. A direction counts only
            // with a dot above 0, so if none qualifies bestDirection stays -1 and no slide happens.
            for (int i = 0; i < MapHelper.dots.Length; i++)
            {
                if (MapHelper.dots[i] > bestDot)
                {
                    bestDirection = i;
                    bestDot = MapHelper.dots[i];
                }
            }
            switch (bestDirection)
            {
            // Slides +x by the total push, then re-tests the new leading edge in the centre row
            // and pulls back by its penetration. That centre row is the one found before the
            // slide. The other three cases mirror this on their own axis.
            case 0:
            {
                GameVec slide = new GameVec(totalPenetration, 0f);
                result += slide;
                float leadingEdge = result.x + 0.5f + radius;
                int edgeCell = Mathf.FloorToInt(leadingEdge);
                if (edgeCell >= gridWidth || (!ignoreWalls && !walkableGrid[centerCellY, edgeCell]))
                {
                    if (edgeCell >= gridWidth)
                    {
                        hitEdgeOfMap = true;
                    }
                    float penetration = MathUtils.Frac(leadingEdge);
                    result -= new GameVec(penetration, 0f);
                }
                break;
            }
            case 1:
            {
                GameVec slide = new GameVec(-totalPenetration, 0f);
                result += slide;
                float leadingEdge = result.x + 0.5f - radius;
                int edgeCell = Mathf.FloorToInt(leadingEdge);
                if (edgeCell < 0 || (!ignoreWalls && !walkableGrid[centerCellY, edgeCell]))
                {
                    if (edgeCell < 0)
                    {
                        hitEdgeOfMap = true;
                    }
                    float penetration = 1f - MathUtils.Frac(leadingEdge);
                    result += new GameVec(penetration, 0f);
                }
                break;
            }
            case 2:
            {
                GameVec slide = new GameVec(0f, totalPenetration);
                result += slide;
                float leadingEdge = result.y + 0.5f + radius;
                int edgeCell = Mathf.FloorToInt(leadingEdge);
                if (edgeCell >= gridHeight || (!ignoreWalls && !walkableGrid[edgeCell, centerCellX]))
                {
                    if (edgeCell >= gridHeight)
                    {
                        hitEdgeOfMap = true;
                    }
                    float penetration = MathUtils.Frac(leadingEdge);
                    result -= new GameVec(0f, penetration);
                }
                break;
            }
            case 3:
            {
                GameVec slide = new GameVec(0f, -totalPenetration);
                result += slide;
                float leadingEdge = result.y + 0.5f - radius;
                int edgeCell = Mathf.FloorToInt(leadingEdge);
                if (edgeCell < 0 || (!ignoreWalls && !walkableGrid[edgeCell, centerCellX]))
                {
                    if (edgeCell < 0)
                    {
                        hitEdgeOfMap = true;
                    }
                    float penetration = 1f - MathUtils.Frac(leadingEdge);
                    result += new GameVec(0f, penetration);
                }
                break;
            }
            }
            // The result may never land farther from the start than the unobstructed step. For
            // example, a free step of 1.0 and a resolved step of 1.25 scale the offset by 0.8.
            float freeStepLength = (targetPos - startPos).magnitude;
            float resolvedStepLength = (result - startPos).magnitude;
            if (resolvedStepLength > freeStepLength)
            {
                result = startPos + (result - startPos) * (freeStepLength / resolvedStepLength);
            }
        }
        return result;
    }

    /// <summary>
    /// True once CreateCache is subscribed to GameStateUpdated, or has been run directly.
    /// </summary>
    private bool setup;

    /// <summary>
    /// Set when the cache is complete. It stops CreateCache from rebuilding and lets
    /// HandleChangedCell write the derived grids.
    /// </summary>
    private bool ready;

    /// <summary>
    /// Best known search cost per cell, indexed [y, x]; float.MaxValue means the cell has not been
    /// reached in the current search.
    /// </summary>
    private float[,] closed;

    /// <summary>
    /// Predecessor of each cell in the latest search; only cells that search reached hold
    /// meaningful values.
    /// </summary>
    private Coord2[,] parents;

    /// <summary>
    /// Neighbour offsets for FindPath_Internal, with diagonals first.
    /// </summary>
    private Coord2[] orderedOffsets;

    /// <summary>
    /// Copied from the prototype map in CreateCache; 0 until then.
    /// </summary>
    public int height;

    public int width;

    /// <summary>
    /// Indexed [y, x]. Entries may be null until GetCellState fills them with Hidden cells.
    /// </summary>
    public CellState[,] cellGrid;

    /// <summary>
    /// Per-cell walkability copied from cellGrid and kept current by HandleChangedCell;
    /// MoveBodySquare reads it.
    /// </summary>
    public bool[,] WalkableGrid;

    /// <summary>
    /// Always the inverse of WalkableGrid, updated at the same points.
    /// </summary>
    public bool[,] NotWalkableGrid;

    public bool[,] ConsumesProjectilesGrid;

    /// <summary>
    /// Priority queue shared by both searches; ResetOpenAndClosed clears it at the start of each
    /// one.
    /// </summary>
    private BinaryHeap<SearchNode> open = new BinaryHeap<SearchNode>();

    /// <summary>
    /// Recycled nodes for FindPath_Internal, filled through ReleaseSearchNode.
    /// </summary>
    private Stack<SearchNode> searchNodePool = new Stack<SearchNode>();

    /// <summary>
    /// Shared by all instances and keyed by the exact float radius, so each distinct radius adds
    /// one entry.
    /// </summary>
    private static Dictionary<float, float> heroRadiusToAngledCollideDist = new Dictionary<float, float>();

    /// <summary>
    /// Scratch storage for MoveBodySquare, indexed left, right, bottom, top, and reset to zero at
    /// the start of each call.
    /// </summary>
    internal static float[] orthoPenetrations = new float[4];

    /// <summary>
    /// Scratch storage for MoveBodySquare holding the alignment of +x, -x, +y and -y with the
    /// velocity.
    /// </summary>
    internal static float[] dots = new float[4];
}
