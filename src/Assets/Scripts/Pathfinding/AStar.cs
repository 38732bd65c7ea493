/*
 * Finds a walking route over a grid of nodes with A*, either at once on the caller's thread or on
 * a worker thread whose result is polled. UpdateGrid must run before any search: it stores the
 * grid and copies each node's flags, and searches read only that copy, so later flag changes count
 * only after the next UpdateGrid. One lock guards the grid, the copy and the async result. The
 * caller starts FindPathAsync, polls IsAsyncPathReady, then takes the path with GetAsyncPath.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BELVONO.Pathfinding
{
    public class AStar
    {
        /// <summary>
        /// The nodes a path is built from; Search indexes them by the same x and y as the flags.
        /// </summary>
        Node[,] grid;
        NodeType[,] flags;
        readonly object sync = new object();
        /// <summary>
        /// Volatile, so IsAsyncPathWorking and IsAsyncPathReady read the latest values without
        /// taking the lock.
        /// </summary>
        volatile bool working, ready;
        List<Node> asyncPath;

        // Keeps the grid and a snapshot of its flags, so a search on another thread sees a stable grid
        public void UpdateGrid(Node[,] grid)
        {
            // Built before the lock and into a new array, so a worker search keeps the arrays it
            // took and never sees this one.
            var snapshot = new NodeType[grid.GetLength(0), grid.GetLength(1)];
            for (int x = 0; x < grid.GetLength(0); x++)
                for (int y = 0; y < grid.GetLength(1); y++)
                    snapshot[x, y] = grid[x, y].GetNodeTypeFlags();

            lock (sync)
            {
                this.grid = grid;
                flags = snapshot;
            }
        }

        public List<Node> FindPath(Vector2Int start, Vector2Int target, int radiusInGrid)
        {
            // The lock is held for the whole search, so UpdateGrid, FindPathAsync and GetAsyncPath
            // wait until it ends.
            lock (sync)
                return Search(grid, flags, start.x, start.y, target.x, target.y, radiusInGrid);
        }

        // Runs the search on a worker thread
        public void FindPathAsync(Vector2Int start, Vector2Int target, int radiusInGrid)
        {
            Node[,] searchGrid;
            NodeType[,] searchFlags;
            lock (sync)
            {
                // A call made while a search runs is dropped, along with its start and target.
                if (working)
                    return;
                working = true;
                ready = false;
                asyncPath = null;
                searchGrid = grid;
                searchFlags = flags;
            }

            int startX = start.x, startY = start.y, targetX = target.x, targetY = target.y;
            Task.Run(() =>
            {
                List<Node> path = null;
                try
                {
                    path = Search(searchGrid, searchFlags, startX, startY, targetX, targetY, radiusInGrid);
                }
                finally
                {
                    // Ready before not working, so the state is never seen as idle in between
                    lock (sync)
                    {
                        // Runs even when Search throws, for example on a start outside the grid;
                        // the result is then null, as for no path, and the exception stays in the
                        // task.
                        asyncPath = path;
                        ready = true;
                        working = false;
                    }
                }
            });
        }

        public bool IsAsyncPathWorking()
        {
            return working;
        }

        public bool IsAsyncPathReady()
        {
            return ready;
        }

        // Hands over the result (null when none) and clears the ready state
        public List<Node> GetAsyncPath()
        {
            lock (sync)
            {
                var path = asyncPath;
                asyncPath = null;
                ready = false;
                return path;
            }
        }

        static bool Walkable(NodeType nodeType)
        {
            // Obstruction always blocks; Ocuppied blocks unless ForceAllowPathfinding is also set.
            // Ocuppied | ForceAllowPathfinding (12) is walkable, Obstruction |
            // ForceAllowPathfinding (10) is not.
            return (nodeType & NodeType.Obstruction) == 0 && ((nodeType & NodeType.Ocuppied) == 0 || (nodeType & NodeType.ForceAllowPathfinding) != 0);
        }

        // A* over 8 neighbours; returns the grid's nodes from start to target, or null
        static List<Node> Search(Node[,] grid, NodeType[,] flags, int startX, int startY, int targetX, int targetY, int radius)
        {
            // Cells are packed as x + y * width: with width 10, (3, 2) becomes 23, and 23 % 10 and
            // 23 / 10 give back 3 and 2.
            int width = flags.GetLength(0), height = flags.GetLength(1);
            var allowed = new sbyte[width, height]; // 0 unknown, 1 allowed, -1 not
            var cost = new int[width, height]; // cost + 1, 0 not reached
            var from = new int[width, height];
            var closed = new bool[width, height];
            // Priority is cost so far plus heuristic; a cell can be queued more than once, and the
            // closed check below skips the older entries.
            var open = new PriorityQueue<int, int>();

            // Walkable and either forced or clear of unwalkable nodes within radius
            bool Allowed(int x, int y)
            {
                if (allowed[x, y] == 0)
                {
                    var nodeType = flags[x, y];
                    bool isAllowed = Walkable(nodeType);
                    // A forced cell skips the clearance check. Otherwise every cell within the
                    // circle of that radius must be walkable: radius 1 checks the cell and its
                    // four straight neighbours (distance² 1) but not the diagonals (2), and radius
                    // 0 checks the cell alone.
                    if (isAllowed && (nodeType & NodeType.ForceAllowPathfinding) == 0)
                        for (int nearX = Mathf.Max(x - radius, 0); isAllowed && nearX <= Mathf.Min(x + radius, width - 1); nearX++)
                            for (int nearY = Mathf.Max(y - radius, 0); isAllowed && nearY <= Mathf.Min(y + radius, height - 1); nearY++)
                                if ((nearX - x) * (nearX - x) + (nearY - y) * (nearY - y) <= radius * radius && !Walkable(flags[nearX, nearY]))
                                    isAllowed = false;
                    allowed[x, y] = (sbyte)(isAllowed ? 1 : -1);
                }
                return allowed[x, y] > 0;
            }

            // Octile distance
            int Heuristic(int x, int y)
            {
                int distanceX = Mathf.Abs(x - targetX), distanceY = Mathf.Abs(y - targetY);
                // Straight steps cost 10 and diagonal ones 14; dx 3, dy 1 gives 40 − 6 = 34, which
                // is one diagonal plus two straight steps.
                return 10 * (distanceX + distanceY) - 6 * Mathf.Min(distanceX, distanceY);
            }

            // Clearance applies to both ends too, so a start or target close to an obstacle gives
            // null.
            if (!Allowed(startX, startY) || !Allowed(targetX, targetY))
                return null;

            cost[startX, startY] = 1;
            open.Enqueue(startX + startY * width, Heuristic(startX, startY));
            while (open.TryDequeue(out int index, out _))
            {
                int x = index % width, y = index / width;
                if (closed[x, y])
                    continue;

                // The target is tested when it is taken from the queue, not when it is queued, so
                // a cheaper route found in the meantime still wins.
                if (x == targetX && y == targetY)
                {
                    var path = new List<Node>();
                    // Walks back to the start; the path holds both ends, and when start equals
                    // target it is that single node.
                    for (int pathIndex = index; ; pathIndex = from[pathIndex % width, pathIndex / width])
                    {
                        path.Add(grid[pathIndex % width, pathIndex / width]);
                        if (pathIndex == startX + startY * width)
                            break;
                    }
                    path.Reverse();
                    return path;
                }

                closed[x, y] = true;
                for (int stepX = -1; stepX <= 1; stepX++)
                {
                    for (int stepY = -1; stepY <= 1; stepY++)
                    {
                        int neighbourX = x + stepX, neighbourY = y + stepY;
                        if ((stepX == 0 && stepY == 0) || neighbourX < 0 || neighbourY < 0 || neighbourX >= width || neighbourY >= height || closed[neighbourX, neighbourY] || !Allowed(neighbourX, neighbourY))
                            continue;

                        // A diagonal step does not slip between two unwalkable nodes
                        if (stepX != 0 && stepY != 0 && (!Walkable(flags[neighbourX, y]) || !Walkable(flags[x, neighbourY])))
                            continue;

                        int newCost = cost[x, y] + (stepX != 0 && stepY != 0 ? 14 : 10);
                        // A cell already reached keeps its cost unless this route is strictly
                        // cheaper.
                        if (cost[neighbourX, neighbourY] != 0 && newCost >= cost[neighbourX, neighbourY])
                            continue;

                        cost[neighbourX, neighbourY] = newCost;
                        from[neighbourX, neighbourY] = index;
                        open.Enqueue(neighbourX + neighbourY * width, newCost + Heuristic(neighbourX, neighbourY));
                    }
                }
            }
            return null;
        }
    }
}
