// Stand-in for the path-finding package: not the package's code. AstarPath holds one grid graph;
// a node is walkable where no "Reflect" collider stands, and ABPath runs A* over eight neighbours.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        private bool done;
        internal Vector3 start, end;
        internal OnPathDelegate callback;

        public bool error { get; internal set; }
        public List<Vector3> vectorPath { get; } = new List<Vector3>();
        public bool IsDone() => done;

        internal void Complete()
        {
            if (done) return;
            done = true;
            callback?.Invoke(this);
        }
    }

    public class ABPath : Path
    {
        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) =>
            new ABPath { start = start, end = end, callback = callback };
    }

    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active { get; private set; }

        /// <summary>The grid graph: its centre, its size in nodes and the size of a node.</summary>
        public Vector3 center;
        public int width = 20, depth = 20;
        public float nodeSize = 1f;

        private bool[,] walkable;

        private void Awake()
        {
            active = this;
            Scan();
        }

        private void OnDestroy()
        {
            if (active == this) active = null;
        }

        public void Scan()
        {
            walkable = new bool[width, depth];
            int mask = LayerMask.GetMask("Reflect");
            for (int x = 0; x < width; x++)
                for (int z = 0; z < depth; z++)
                    walkable[x, z] = !Physics.OverlapSphere(Position(x, z), nodeSize * 0.5f).Any(c => (mask & 1 << c.gameObject.layer) != 0 || c.CompareTag("Reflect"));
        }

        private Vector3 Position(int x, int z) =>
            center + new Vector3((x - (width - 1) * 0.5f) * nodeSize, 0f, (z - (depth - 1) * 0.5f) * nodeSize);

        public static void StartPath(Path p) { }

        /// <summary>Finishes the path and runs its callback before returning.</summary>
        public static void BlockUntilCalculated(Path p)
        {
            if (!p.IsDone()) active.Search(p);
            p.Complete();
        }

        private void Search(Path p)
        {
            (int x, int z)? start = Nearest(p.start), end = Nearest(p.end);
            if (start == null || end == null)
            {
                p.error = true;
                return;
            }
            var cost = new Dictionary<(int, int), float> { [start.Value] = 0f };
            var from = new Dictionary<(int, int), (int, int)>();
            var open = new PriorityQueue<(int x, int z), float>();
            open.Enqueue(start.Value, 0f);
            while (open.TryDequeue(out var node, out _))
            {
                if (node == end.Value)
                {
                    for (var n = node; ; n = from[n])
                    {
                        p.vectorPath.Insert(0, Position(n.Item1, n.Item2));
                        if (n == start.Value) return;
                    }
                }
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        var next = (x: node.x + dx, z: node.z + dz);
                        // A diagonal step needs both nodes beside it free, so paths keep off wall corners.
                        if ((dx == 0 && dz == 0) || !Walkable(next.x, next.z) || !Walkable(node.x + dx, node.z) || !Walkable(node.x, node.z + dz)) continue;
                        float nextCost = cost[node] + (dx != 0 && dz != 0 ? 1.41421356f : 1f);
                        if (cost.TryGetValue(next, out float known) && known <= nextCost) continue;
                        cost[next] = nextCost;
                        from[next] = node;
                        open.Enqueue(next, nextCost + Mathf.Sqrt((next.x - end.Value.x) * (next.x - end.Value.x) + (next.z - end.Value.z) * (next.z - end.Value.z)));
                    }
            }
            p.error = true;
        }

        private bool Walkable(int x, int z) => x >= 0 && z >= 0 && x < width && z < depth && walkable[x, z];

        // Start and end snap to the nearest walkable node, as a grid graph does.
        private (int, int)? Nearest(Vector3 point)
        {
            (int, int)? best = null;
            float bestDistance = float.MaxValue;
            for (int x = 0; x < width; x++)
                for (int z = 0; z < depth; z++)
                {
                    float distance = (Position(x, z) - point).sqrMagnitude;
                    if (walkable[x, z] && distance < bestDistance)
                    {
                        best = (x, z);
                        bestDistance = distance;
                    }
                }
            return best;
        }
    }
}
