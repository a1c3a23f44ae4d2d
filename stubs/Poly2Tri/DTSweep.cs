// Replacement for the part of the Poly2Tri library that src/Poly2Tri/P2T.cs calls:
// the algorithm enum, the contexts and DTSweep.Triangulate. Written from those calls, not from
// the library, and not a sweep: Bowyer-Watson Delaunay inside a super triangle, then each
// constraint edge (polygon rings, given edges, convex hull edges) is recovered by flipping the
// edges crossing it, unwanted triangles are dropped (those using a super vertex and, for a
// polygon, those whose centroid is outside the outline or inside a hole, by the even-odd rule),
// and remaining non-constraint edges are flipped until Delaunay.
// Input is assumed valid: no duplicate points, no self-intersecting rings, holes inside the outline.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
    public enum TriangulationAlgorithm { DTSweep }

    public abstract class TriangulationContext
    {
        public abstract TriangulationAlgorithm Algorithm { get; }

        internal ITriangulatable Input;
        internal List<TriangulationPoint> Points = new List<TriangulationPoint>();
        internal List<int> Edges = new List<int>();                 // index pairs into Points
        internal List<List<TriangulationPoint>> Rings;              // set for polygons only

        /// <summary>Loads the input's points and constraint edges; clears its Triangles.</summary>
        public void PrepareTriangulation(ITriangulatable t)
        {
            Input = t;
            Points = new List<TriangulationPoint>();
            Edges = new List<int>();
            Rings = null;
            t.Triangles.Clear();
            if (t is Polygon p)
            {
                Rings = new List<List<TriangulationPoint>>();
                var all = new List<Polygon> { p };
                all.AddRange(p.Holes);
                foreach (Polygon ring in all)
                {
                    int start = Points.Count, n = ring.Points.Count;
                    Points.AddRange(ring.Points);
                    Rings.Add(ring.Points);
                    for (int i = 0; i < n; i++) { Edges.Add(start + i); Edges.Add(start + (i + 1) % n); }
                }
            }
            else if (t is PointSet ps)
            {
                Points.AddRange(ps.Points);
                if (ps is ConstrainedPointSet cps) Edges.AddRange(cps.Constraints);
            }
            else throw new ArgumentException("Unsupported ITriangulatable: " + t.GetType().Name);
        }
    }

    public class DTSweepContext : TriangulationContext
    {
        public override TriangulationAlgorithm Algorithm => TriangulationAlgorithm.DTSweep;
    }

    public static class DTSweep
    {
        public static void Triangulate(DTSweepContext tcx) { new Mesh().Run(tcx); }
    }

    internal class Mesh
    {
        double[] xs, ys;
        List<int[]> tris;                       // vertex indices, counter-clockwise
        HashSet<(int, int)> fixedEdges;

        public void Run(DTSweepContext tcx)
        {
            var pts = tcx.Points;
            int n = pts.Count;
            if (n < 3) return;
            xs = new double[n + 3]; ys = new double[n + 3];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                xs[i] = pts[i].X; ys[i] = pts[i].Y;
                minX = Math.Min(minX, xs[i]); maxX = Math.Max(maxX, xs[i]);
                minY = Math.Min(minY, ys[i]); maxY = Math.Max(maxY, ys[i]);
            }
            double d = Math.Max(Math.Max(maxX - minX, maxY - minY), 1), cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            xs[n] = cx - 20 * d; ys[n] = cy - d;
            xs[n + 1] = cx + 20 * d; ys[n + 1] = cy - d;
            xs[n + 2] = cx; ys[n + 2] = cy + 20 * d;
            tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++) Insert(i);

            var edges = new List<int>(tcx.Edges);
            if (tcx.Rings == null) edges.AddRange(Hull(n));
            fixedEdges = new HashSet<(int, int)>();
            for (int i = 0; i + 1 < edges.Count; i += 2)
            {
                int a = edges[i], b = edges[i + 1];
                fixedEdges.Add((Math.Min(a, b), Math.Max(a, b)));
                Recover(a, b);
            }
            tris.RemoveAll(t => t[0] >= n || t[1] >= n || t[2] >= n ||
                tcx.Rings != null && !Inside(tcx.Rings, (xs[t[0]] + xs[t[1]] + xs[t[2]]) / 3, (ys[t[0]] + ys[t[1]] + ys[t[2]]) / 3));
            Legalize();
            foreach (int[] t in tris) tcx.Input.Triangles.Add(new DelaunayTriangle(pts[t[0]], pts[t[1]], pts[t[2]]));
        }

        double Orient(int a, int b, int c) => (xs[b] - xs[a]) * (ys[c] - ys[a]) - (ys[b] - ys[a]) * (xs[c] - xs[a]);

        // > 0 when d is strictly inside the circumcircle of counter-clockwise a, b, c.
        double InCircle(int a, int b, int c, int d)
        {
            double ax = xs[a] - xs[d], ay = ys[a] - ys[d], bx = xs[b] - xs[d], by = ys[b] - ys[d], cx = xs[c] - xs[d], cy = ys[c] - ys[d];
            return (ax * ax + ay * ay) * (bx * cy - cx * by) + (bx * bx + by * by) * (cx * ay - ax * cy) + (cx * cx + cy * cy) * (ax * by - bx * ay);
        }

        void Insert(int p)
        {
            var bad = tris.FindAll(t => InCircle(t[0], t[1], t[2], p) > 0);
            var boundary = new List<(int, int)>();
            foreach (int[] t in bad)
                for (int k = 0; k < 3; k++)
                {
                    int u = t[k], v = t[(k + 1) % 3];
                    if (!bad.Exists(o => Has(o, v, u))) boundary.Add((u, v));
                }
            tris.RemoveAll(bad.Contains);
            foreach (var (u, v) in boundary) tris.Add(new[] { u, v, p });
        }

        bool Has(int[] t, int u, int v) =>
            t[0] == u && t[1] == v || t[1] == u && t[2] == v || t[2] == u && t[0] == v;

        // Index of the triangle with directed edge u->v (or -1) and its third vertex.
        int Find(int u, int v, out int w)
        {
            w = -1;
            int i = tris.FindIndex(t => Has(t, u, v));
            if (i >= 0) { int[] t = tris[i]; w = t[0] + t[1] + t[2] - u - v; }
            return i;
        }

        // Replaces edge u-v by edge p-q (p, q the opposite vertices) if the quad is convex.
        bool Flip(int u, int v, out int p, out int q)
        {
            int i = Find(u, v, out p), j = Find(v, u, out q);
            if (i < 0 || j < 0 || !Crosses(p, q, u, v)) return false;
            tris[i] = new[] { u, q, p };
            tris[j] = new[] { v, p, q };
            return true;
        }

        bool Crosses(int a, int b, int c, int d) =>
            Orient(a, b, c) * Orient(a, b, d) < 0 && Orient(c, d, a) * Orient(c, d, b) < 0;

        void Recover(int a, int b)
        {
            var queue = new Queue<(int, int)>();
            foreach (int[] t in tris)
                for (int k = 0; k < 3; k++)
                {
                    int u = t[k], v = t[(k + 1) % 3];
                    if (u < v && Crosses(u, v, a, b)) queue.Enqueue((u, v));
                }
            while (queue.Count > 0)
            {
                var (u, v) = queue.Dequeue();
                if (!Flip(u, v, out int p, out int q)) queue.Enqueue((u, v));
                else if (Crosses(p, q, a, b)) queue.Enqueue((p, q));
            }
        }

        void Legalize()
        {
            for (bool changed = true; changed;)
            {
                changed = false;
                for (int i = 0; i < tris.Count; i++)
                    for (int k = 0; k < 3; k++)
                    {
                        int[] t = tris[i];
                        int u = t[k], v = t[(k + 1) % 3], w = t[(k + 2) % 3];
                        if (fixedEdges.Contains((Math.Min(u, v), Math.Max(u, v))) || Find(v, u, out int q) < 0) continue;
                        if (InCircle(u, v, w, q) > 0 && Flip(u, v, out _, out _)) { changed = true; break; }
                    }
            }
        }

        // Convex hull edges (monotone chain), keeping collinear points so each edge is recoverable.
        List<int> Hull(int n)
        {
            var order = new List<int>();
            for (int i = 0; i < n; i++) order.Add(i);
            order.Sort((a, b) => xs[a] != xs[b] ? xs[a].CompareTo(xs[b]) : ys[a].CompareTo(ys[b]));
            var h = new List<int>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = h.Count;
                foreach (int p in order)
                {
                    while (h.Count >= start + 2 && Orient(h[h.Count - 2], h[h.Count - 1], p) < 0) h.RemoveAt(h.Count - 1);
                    h.Add(p);
                }
                h.RemoveAt(h.Count - 1);
                order.Reverse();
            }
            var edges = new List<int>();
            for (int i = 0; i < h.Count; i++) { edges.Add(h[i]); edges.Add(h[(i + 1) % h.Count]); }
            return edges;
        }

        bool Inside(List<List<TriangulationPoint>> rings, double x, double y)
        {
            bool inside = false;
            foreach (var r in rings)
                for (int i = 0, j = r.Count - 1; i < r.Count; j = i++)
                    if ((r[i].Y > y) != (r[j].Y > y) && x < (r[j].X - r[i].X) * (y - r[i].Y) / (r[j].Y - r[i].Y) + r[i].X)
                        inside = !inside;
            return inside;
        }
    }
}
