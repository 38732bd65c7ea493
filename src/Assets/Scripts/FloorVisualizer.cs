/*
 * Lays a grid of pathfinding nodes over the room floor, draws it into a texture and runs A*
 * searches on it. GenerateGrid must run first, because it creates the grid, the texture and the
 * AStar instance that the other methods read. UpdateGridAndPaths rebuilds the node flags from
 * walls, doors and props through SetLine, SetRectangle and SetCircle. It then queues people for
 * path updates. Found paths are written back with SetPath, and UpdateTexture repaints the texture
 * from the flags, filtered by nodesToShow.
 */
using BELVONO.Pathfinding;
using System.Collections.Generic;
using UnityEngine;

public class FloorVisualizer : Singleton<FloorVisualizer>
{
    /// <summary>
    /// Cell size in world units, so a scale of 0.1 gives ten cells per unit.
    /// </summary>
    public float scale = 0.1f;
    /// <summary>
    /// 255 sets the low eight bits, so every flag in them is drawn until UpdateNodesToShow narrows
    /// the mask.
    /// </summary>
    NodeType nodesToShow = (NodeType)255;
    bool generated = false;
    public Renderer target;
    Texture2D gridTexture;
    public AStar pathfinding;

    public Node[,] grid;

    public void GenerateGrid(float realWidth, float realDepth)
    {
        // A later call does nothing, even with new sizes, until ResetFloorVisualizer clears the
        // flag.
        if (generated)
            return;

        transform.localScale = new Vector3(realWidth, 1, realDepth);

        // Rounding turns a float result such as 49.9999 into 50 cells; the counts must stay below
        // 32768 to fit the short cast.
        short gridWidth = (short)Mathf.RoundToInt(realWidth / scale);
        short gridHeight = (short)Mathf.RoundToInt(realDepth / scale);

        grid = new Node[gridWidth, gridHeight];
        for (short i = 0; i < gridWidth; i++)
        {
            for (short j = 0; j < gridHeight; j++)
            {
                grid[i, j] = new Node(new Vector2Int(i, j));
            }
        }

        Debug.Log("Floor visualizer nodes: " + gridWidth * gridHeight);
        pathfinding = new AStar();
        gridTexture = new Texture2D(gridWidth, gridHeight, TextureFormat.RGBA32, false, false);
        gridTexture.filterMode = FilterMode.Point;
        // Setting the texture on sharedMaterial shows it on every renderer that uses that
        // material.
        target.sharedMaterial.mainTexture = gridTexture;
        UpdateTexture();
        generated = true;
    }

    public void UpdateNodesToShow(NodeType nodesToShow)
    {
        this.nodesToShow = nodesToShow;
        UpdateTexture();
    }

    public void ResetFloorVisualizer()
    {
        if (!generated)
            return;

        // Scaling to zero only hides the overlay; the grid, texture and pathfinder stay until
        // GenerateGrid replaces them.
        transform.localScale = Vector3.zero;
        generated = false;
    }

    /// <summary>
    /// Treats the grid as centred on the world origin: it scales to cells, shifts by half the grid
    /// size, rounds, then clamps, so points outside the room map to the nearest edge cell. For a
    /// 50×40 grid at scale 0.1, (0.26, 0, -0.1) becomes (2.6, -1), then (27.6, 19), then cell (28,
    /// 19).
    /// </summary>
    public Vector2Int WorldToGridPos(Vector3 worldPos)
    {
        Vector3 scaledPos = worldPos * (1 / scale);
        scaledPos += new Vector3Int(grid.GetLength(0) / 2, 0, grid.GetLength(1) / 2);
        Vector2Int localPos = new Vector2Int(Mathf.RoundToInt(scaledPos.x), Mathf.RoundToInt(scaledPos.z));

        localPos.x = Mathf.Clamp(localPos.x, 0, grid.GetLength(0) - 1);
        localPos.y = Mathf.Clamp(localPos.y, 0, grid.GetLength(1) - 1);

        return localPos;
    }

    /// <summary>
    /// Colours follow a priority, so a cell flagged as both path and obstruction shows as path.
    /// Cells with no shown flag get green with zero alpha.
    /// </summary>
    public void UpdateTexture()
    {
        gridTexture.filterMode = FilterMode.Point;
        for (short i = 0; i < grid.GetLength(0); i++)
        {
            for (short j = 0; j < grid.GetLength(1); j++)
            {
                NodeType nodeType = grid[i, j].GetNodeTypeFlags() & nodesToShow;

                if ((nodeType & NodeType.Path) != 0)
                    gridTexture.SetPixel(i, j, Colors.Blue);

                else if ((nodeType & NodeType.Obstruction) != 0)
                    gridTexture.SetPixel(i, j, Colors.Red);

                else if ((nodeType & NodeType.Ocuppied) != 0)
                    gridTexture.SetPixel(i, j, Colors.Orange);
                else
                    gridTexture.SetPixel(i, j, new Color32(124, 252, 0, 0));
            }
        }
        gridTexture.Apply();
    }

    /// <summary>
    /// Order matters: flags are cleared, then walls and props are stamped, views are told the floor
    /// changed, and only then are people queued against the new grid. excludeProp is not stamped at
    /// all.
    /// </summary>
    public void UpdateGridAndPaths(Prop excludeProp = null)
    {
        foreach (var item in grid)
        {
            // Only the Path bit survives; every other flag is rebuilt below.
            item.nodeTypeFlags &= NodeType.Path;
        }
        foreach (var wall in Room.instance.walls)
        {
            if (wall.startCollider && wall.endCollider)
                SetLine(wall.startCollider.transform.position, wall.endCollider.transform.position, NodeType.Obstruction);
        }
        foreach (var prop in Props.instance.spawnedProps)
        {
            if (prop == excludeProp)
                continue;

            if (prop.propTemplate.specialPropType == SpecialPropType.Door)
            {
                float width = prop.transform.localScale.x;
                Vector3 leftToRight = (prop.transform.rotation * Vector3.left * 0.5f * width);
                // The half-disc has a radius of one door width and is centred on the door's left
                // edge, taken from its rotation.
                SetCircle(prop.transform.position + leftToRight, width, prop.transform.rotation, NodeType.Ocuppied | NodeType.ForceAllowPathfinding);
                SetLine(prop.transform.position + leftToRight, prop.transform.position - leftToRight, NodeType.Free);
                SetLine(prop.transform.position + leftToRight, prop.transform.position - leftToRight, NodeType.Ocuppied | NodeType.ForceAllowPathfinding);
            }
            else
            {
                NodeType nodeType = NodeType.Obstruction;

                // Chairs, regulated chairs and people mark their footprint as occupied but
                // passable; any other prop blocks it.
                if (prop.propTemplate.specialPropType switch
                {
                    SpecialPropType.Chair => true,
                    SpecialPropType.ChairWithRegulation => true,
                    SpecialPropType.Person => true,
                    _ => false,
                })
                    nodeType = NodeType.Ocuppied | NodeType.ForceAllowPathfinding;

                SetRectangle(prop.transform.position, prop.propTemplate.dimensions, prop.transform.rotation, nodeType);
                foreach (var item in prop.propAreas)
                    SetRectangle(item.transform.position, item.size, item.transform.rotation, NodeType.Ocuppied | NodeType.ForceAllowPathfinding);

            }
        }
        Views.instance.FloorSurfaceUpdated();

        foreach (var prop in Props.instance.spawnedProps)
        {
            if (prop.propTemplate.specialPropType == SpecialPropType.Person)
                PropPathUpdater.instance.EnqueueProp(prop);
        }
        PropPathUpdater.instance.Begin();
    }

    /// <summary>
    /// Samples the rotated rectangle every half cell and rounds each sample, so rotated edges leave
    /// no gaps; size.y is ignored. A size x of 1 at scale 0.1 gives a half-width of 5, and i runs
    /// -5, -4.5 … 4.5. Samples outside the grid are skipped.
    /// </summary>
    public void SetRectangle(Vector3 centerInWorld, Vector3 size, Quaternion orientation, NodeType nodeType = NodeType.Obstruction)
    {
        Vector2Int centerInGrid = WorldToGridPos(centerInWorld);
        Vector3 dimensions = size * (1 / scale) * 0.5f;

        for (float i = -dimensions.x; i < dimensions.x; i += 0.5f)
        {
            for (float j = -dimensions.z; j < dimensions.z; j += 0.5f)
            {
                Vector3 relativePos = orientation * new Vector3(i, 0, j);

                Vector3Int currentPos = new Vector3Int(centerInGrid.x + Mathf.RoundToInt(relativePos.x), 0, centerInGrid.y + Mathf.RoundToInt(relativePos.z));
                if (currentPos.x >= grid.GetLength(0) || currentPos.x < 0 || currentPos.z >= grid.GetLength(1) || currentPos.z < 0)
                    continue;

                grid[currentPos.x, currentPos.z].SetNodeType(nodeType);
            }
        }
    }

    /// <summary>
    /// Both ends are clamped into the grid by WorldToGridPos before the line points are indexed.
    /// </summary>
    public void SetLine(Vector3 startPos, Vector3 endPos, NodeType nodeType = NodeType.Obstruction)
    {
        var one = WorldToGridPos(startPos);
        var two = WorldToGridPos(endPos);

        var line = Utils.GetPointsOnLine(one, two);
        foreach (var pointInLine in line)
        {
            grid[pointInLine.x, pointInLine.y].SetNodeType(nodeType);
        }
    }

    /// <summary>
    /// Marks half a disc, sampled every quarter cell: samples need a non-negative local x and a
    /// distance strictly under the radius, and are then rotated by orientation. A radius of 0.8 at
    /// scale 0.1 is 8 cells.
    /// </summary>
    public void SetCircle(Vector3 center, float radius, Quaternion orientation, NodeType nodeType = NodeType.Obstruction)
    {
        Vector2Int centerInGrid = WorldToGridPos(center);
        float gridRadius = radius * (1 / scale);

        for (float i = -gridRadius; i < gridRadius; i += 0.25f)
        {
            for (float j = -gridRadius; j < gridRadius; j += 0.25f)
            {
                Vector3 relativePos = new(i, 0, j);
                if (relativePos.x < 0)
                    continue;

                if (relativePos.magnitude >= gridRadius)
                    continue;

                relativePos = orientation * relativePos;

                Vector3Int currentPos = new(Mathf.RoundToInt(centerInGrid.x + relativePos.x), 0, Mathf.RoundToInt(centerInGrid.y + relativePos.z));
                if (currentPos.x >= grid.GetLength(0) || currentPos.x < 0 || currentPos.z >= grid.GetLength(1) || currentPos.z < 0)
                    continue;

                grid[currentPos.x, currentPos.z].SetNodeType(nodeType);
            }
        }
    }

    /// <summary>
    /// Marks each node and, for radius r, the offsets -r to r-1 whose squared length is at most r².
    /// With r = 2, (-2, 0) is marked but (-2, 1) is not. A null path does nothing, and
    /// UpdateTexture must run to show the changes.
    /// </summary>
    public void SetPath(List<Node> path, int radiusInGrid = 0)
    {
        if (path != null)
            foreach (Node node in path)
            {
                grid[node.position.x, node.position.y].SetPath();

                for (int i = -radiusInGrid; i < radiusInGrid; i++)
                {
                    for (int j = -radiusInGrid; j < radiusInGrid; j++)
                    {
                        if (i * i + j * j > radiusInGrid * radiusInGrid)
                            continue;

                        int x = node.position.x + i;
                        if (x < 0 || x >= grid.GetLength(0))
                            continue;

                        int z = node.position.y + j;
                        if (z < 0 || z >= grid.GetLength(1))
                            continue;

                        grid[x, z].SetPath();
                    }
                }
            }
    }

    /// <summary>
    /// Calls made while a search runs or an unread result waits are dropped. The radius is raised
    /// to at least one cell.
    /// </summary>
    public void ScheduleAsyncDisplayPath(Vector3 startPosInWorld, Vector3 targetPosInWorld, float radiusInMeters)
    {
        if (!pathfinding.IsAsyncPathWorking() && !pathfinding.IsAsyncPathReady())
        {
            int radiusInGrid = Mathf.RoundToInt(radiusInMeters / scale);
            radiusInGrid = Mathf.Max(radiusInGrid, 1);

            Vector2Int startPos = WorldToGridPos(startPosInWorld);
            Vector2Int targetPos = WorldToGridPos(targetPosInWorld);

            pathfinding.UpdateGrid(grid);
            pathfinding.FindPathAsync(startPos, targetPos, radiusInGrid);
        }
    }

    /// <summary>
    /// Polled until done: Idle with no pathfinder or search, Working while running, then Found or
    /// NotFound once the result is read. The radius here is not raised, so 0.04 m at scale 0.1
    /// rounds to 0 and marks only the path cells.
    /// </summary>
    public AsyncDisplayPathStatus DisplayAsyncPath(float radiusInMeters)
    {
        if (pathfinding == null)
            return AsyncDisplayPathStatus.Idle;

        if (!pathfinding.IsAsyncPathWorking() && !pathfinding.IsAsyncPathReady())
            return AsyncDisplayPathStatus.Idle;

        if (pathfinding.IsAsyncPathWorking() && !pathfinding.IsAsyncPathReady())
            return AsyncDisplayPathStatus.Working;

        var path = pathfinding.GetAsyncPath();
        if (path != null)
        {
            int radiusInGrid = Mathf.RoundToInt(radiusInMeters / scale);
            SetPath(path, radiusInGrid);
            return AsyncDisplayPathStatus.Found;
        }

        return AsyncDisplayPathStatus.NotFound;
    }

    public bool DisplayPath(Vector3 startPosInWorld, Vector3 targetPosInWorld, float radiusInMeters = 0)
    {
        Vector2Int startPos = WorldToGridPos(startPosInWorld);
        Vector2Int targetPos = WorldToGridPos(targetPosInWorld);
        int radiusInGrid = Mathf.RoundToInt(radiusInMeters / scale);

        pathfinding.UpdateGrid(grid);
        var path = pathfinding.FindPath(startPos, targetPos, radiusInGrid);
        if (path != null)
        {
            SetPath(path, radiusInGrid);
            return true;
        }

        return false;
    }

    /// <summary>
    /// sqrt(count)·scale squared equals count·scale², the free area in square units; 2500 cells at
    /// 0.1 give 5², or 25.
    /// </summary>
    public float GetSurfaceAmount()
    {
        int freeCells = 0;
        foreach (var node in grid)
        {
            if (node.IsFree())
                freeCells++;
        }
        float totalLength = Mathf.Sqrt(freeCells) * scale;
        return totalLength * totalLength;
    }

    public void HideAll()
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
            renderer.enabled = false;
    }

    public void ShowAll()
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
            renderer.enabled = true;
    }
}
