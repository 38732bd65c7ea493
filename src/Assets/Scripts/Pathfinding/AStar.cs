using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BELVONO.Pathfinding
{
    public class AStar
    {
        Node[,] grid;
        NodeType[,] flags;
        readonly object sync = new object();
        volatile bool working, ready;
        List<Node> asyncPath;

        // Keeps the grid and a snapshot of its flags, so a search on another thread sees a stable grid
        public void UpdateGrid(Node[,] grid)
        {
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
            lock (sync)
                return Search(grid, flags, start.x, start.y, target.x, target.y, radiusInGrid);
        }

        // Runs the search on a worker thread
        public void FindPathAsync(Vector2Int start, Vector2Int target, int radiusInGrid)
        {
            Node[,] g;
            NodeType[,] f;
            lock (sync)
            {
                if (working)
                    return;
                working = true;
                ready = false;
                asyncPath = null;
                g = grid;
                f = flags;
            }

            int sx = start.x, sy = start.y, tx = target.x, ty = target.y;
            Task.Run(() =>
            {
                List<Node> path = null;
                try
                {
                    path = Search(g, f, sx, sy, tx, ty, radiusInGrid);
                }
                finally
                {
                    // Ready before not working, so the state is never seen as idle in between
                    lock (sync)
                    {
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

        static bool Walkable(NodeType t)
        {
            return (t & NodeType.Obstruction) == 0 && ((t & NodeType.Ocuppied) == 0 || (t & NodeType.ForceAllowPathfinding) != 0);
        }

        // A* over 8 neighbours; returns the grid's nodes from start to target, or null
        static List<Node> Search(Node[,] grid, NodeType[,] flags, int sx, int sy, int tx, int ty, int r)
        {
            int w = flags.GetLength(0), h = flags.GetLength(1);
            var allowed = new sbyte[w, h]; // 0 unknown, 1 allowed, -1 not
            var cost = new int[w, h]; // cost + 1, 0 not reached
            var from = new int[w, h];
            var closed = new bool[w, h];
            var open = new PriorityQueue<int, int>();

            // Walkable and either forced or clear of unwalkable nodes within r
            bool Allowed(int x, int y)
            {
                if (allowed[x, y] == 0)
                {
                    var t = flags[x, y];
                    bool ok = Walkable(t);
                    if (ok && (t & NodeType.ForceAllowPathfinding) == 0)
                        for (int i = Mathf.Max(x - r, 0); ok && i <= Mathf.Min(x + r, w - 1); i++)
                            for (int j = Mathf.Max(y - r, 0); ok && j <= Mathf.Min(y + r, h - 1); j++)
                                if ((i - x) * (i - x) + (j - y) * (j - y) <= r * r && !Walkable(flags[i, j]))
                                    ok = false;
                    allowed[x, y] = (sbyte)(ok ? 1 : -1);
                }
                return allowed[x, y] > 0;
            }

            // Octile distance
            int Heuristic(int x, int y)
            {
                int dx = Mathf.Abs(x - tx), dy = Mathf.Abs(y - ty);
                return 10 * (dx + dy) - 6 * Mathf.Min(dx, dy);
            }

            if (!Allowed(sx, sy) || !Allowed(tx, ty))
                return null;

            cost[sx, sy] = 1;
            open.Enqueue(sx + sy * w, Heuristic(sx, sy));
            while (open.TryDequeue(out int index, out _))
            {
                int x = index % w, y = index / w;
                if (closed[x, y])
                    continue;

                if (x == tx && y == ty)
                {
                    var path = new List<Node>();
                    for (int k = index; ; k = from[k % w, k / w])
                    {
                        path.Add(grid[k % w, k / w]);
                        if (k == sx + sy * w)
                            break;
                    }
                    path.Reverse();
                    return path;
                }

                closed[x, y] = true;
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int nx = x + dx, ny = y + dy;
                        if ((dx == 0 && dy == 0) || nx < 0 || ny < 0 || nx >= w || ny >= h || closed[nx, ny] || !Allowed(nx, ny))
                            continue;

                        // A diagonal step does not slip between two unwalkable nodes
                        if (dx != 0 && dy != 0 && (!Walkable(flags[nx, y]) || !Walkable(flags[x, ny])))
                            continue;

                        int c = cost[x, y] + (dx != 0 && dy != 0 ? 14 : 10);
                        if (cost[nx, ny] != 0 && c >= cost[nx, ny])
                            continue;

                        cost[nx, ny] = c;
                        from[nx, ny] = index;
                        open.Enqueue(nx + ny * w, c + Heuristic(nx, ny));
                    }
                }
            }
            return null;
        }
    }
}
