// Replacement for the A* Pathfinding Project: one grid graph of square cells over the room, scanned against
// the obstacle colliders, and an A* search over it with moves to the four neighbours. Paths are returned as
// the plug-in does, after the frame's Updates rather than inside the StartPath call.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/// <summary>
/// Holds the grid. Scan marks each cell blocked when an obstacle's collider covers its centre.
/// </summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    /// <summary>The grid: its centre in world units, its size in cells (x by y) and the side of a cell.
    /// The defaults cover one room of 15 x 9 tiles of one unit, centred on the origin.</summary>
    public Vector3 center = Vector3.zero;
    public int width = 15;
    public int depth = 9;
    public float nodeSize = 1f;

    bool[,] blocked;

    static AstarPath()
    {
        StandIn.OnReset += () => active = null;
    }

    void Awake()
    {
        active = this;
        Scan();
    }

    void OnDestroy()
    {
        if (active == this)
            active = null;
    }

    /// <summary>
    /// A cell is blocked when an enabled collider of an active object covers its centre, and the
    /// object is an obstacle as the game tells them apart: on the layer "Obstacle" or tagged "Obstacle".
    /// </summary>
    public void Scan()
    {
        blocked = new bool[width, depth];
        int obstacleLayer = LayerMask.NameToLayer("Obstacle");

        foreach (Collider2D collider in FindObjectsOfType<Collider2D>())
        {
            GameObject go = collider.gameObject;
            if (!collider.enabled || !go.activeInHierarchy)
                continue;
            if (go.layer != obstacleLayer && !go.CompareTag("Obstacle"))
                continue;

            collider.GetBox(out Vector2 min, out Vector2 max);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < depth; y++)
                {
                    Vector3 cell = CellCenter(x, y);
                    if (cell.x >= min.x && cell.x <= max.x && cell.y >= min.y && cell.y <= max.y)
                        blocked[x, y] = true;
                }
            }
        }
    }

    Vector3 CellCenter(int x, int y)
    {
        return new Vector3(
            center.x + (x - (width - 1) / 2f) * nodeSize,
            center.y + (y - (depth - 1) / 2f) * nodeSize,
            center.z);
    }

    /// <summary>The cell nearest to a point; points outside the grid go to the nearest edge cell.</summary>
    int NearestCell(Vector3 point)
    {
        int x = Mathf.Clamp(Mathf.RoundToInt((point.x - center.x) / nodeSize + (width - 1) / 2f), 0, width - 1);
        int y = Mathf.Clamp(Mathf.RoundToInt((point.y - center.y) / nodeSize + (depth - 1) / 2f), 0, depth - 1);
        return y * width + x;
    }

    /// <summary>
    /// A* from the start's cell to the end's cell over free cells (those two are always allowed), one
    /// step to a side neighbour at a time. Fills the path with the cell centres, start first; with no
    /// way through it stays empty.
    /// </summary>
    internal void Search(Path path, Vector3 start, Vector3 end)
    {
        if (blocked == null)
            Scan();

        int from = NearestCell(start);
        int to = NearestCell(end);
        int count = width * depth;
        int[] cost = new int[count];
        int[] previous = new int[count];
        bool[] closed = new bool[count];
        for (int i = 0; i < count; i++)
            cost[i] = int.MaxValue;

        // Ties on the estimate go to the cell nearer the target, then to the one queued first.
        PriorityQueue<int, (int, int, int)> open = new PriorityQueue<int, (int, int, int)>();
        int queued = 0;
        cost[from] = 0;
        previous[from] = -1;
        open.Enqueue(from, (Distance(from, to), Distance(from, to), queued++));

        int[] dx = { 1, 0, -1, 0 };
        int[] dy = { 0, 1, 0, -1 };

        while (open.Count > 0)
        {
            int cell = open.Dequeue();
            if (closed[cell])
                continue;
            closed[cell] = true;

            if (cell == to)
            {
                for (int c = to; c != -1; c = previous[c])
                    path.vectorPath.Add(CellCenter(c % width, c / width));
                path.vectorPath.Reverse();
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                int x = cell % width + dx[i];
                int y = cell / width + dy[i];
                if (x < 0 || y < 0 || x >= width || y >= depth)
                    continue;

                int next = y * width + x;
                if (closed[next] || (blocked[x, y] && next != to))
                    continue;

                int nextCost = cost[cell] + 1;
                if (nextCost < cost[next])
                {
                    cost[next] = nextCost;
                    previous[next] = cell;
                    int estimate = Distance(next, to);
                    open.Enqueue(next, (nextCost + estimate, estimate, queued++));
                }
            }
        }
    }

    int Distance(int a, int b)
    {
        return Mathf.Abs(a % width - b % width) + Mathf.Abs(a / width - b / width);
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>A path request's result: the cell centres from the start to the end, empty when the end
    /// cannot be reached.</summary>
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    /// <summary>
    /// Asks the graph for paths. The search runs, and the callback is called, after this frame's Updates;
    /// a new request replaces one still waiting.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
        static readonly List<Seeker> waiting = new List<Seeker>();

        Path path;
        Vector3 start;
        Vector3 end;
        OnPathDelegate callback;

        static Seeker()
        {
            StandIn.AfterUpdate += ReturnPaths;
            StandIn.OnReset += waiting.Clear;
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            if (path == null)
                waiting.Add(this);

            path = new Path();
            this.start = start;
            this.end = end;
            this.callback = callback;
            return path;
        }

        static void ReturnPaths()
        {
            if (waiting.Count == 0)
                return;

            // Requests made by the callbacks wait for the next frame.
            List<Seeker> seekers = new List<Seeker>(waiting);
            waiting.Clear();

            foreach (Seeker seeker in seekers)
            {
                Path done = seeker.path;
                OnPathDelegate doneCallback = seeker.callback;
                seeker.path = null;
                seeker.callback = null;

                if (seeker == null)
                    continue;

                if (AstarPath.active != null)
                    AstarPath.active.Search(done, seeker.start, seeker.end);

                if (doneCallback != null)
                    doneCallback(done);
            }
        }
    }
}
