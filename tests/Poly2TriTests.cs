/*
 * Runs the Poly2Tri triangulator over each input kind and checks the results with plain geometry:
 * polygons, holes, polygon sets, point sets, constrained point sets and a prepared context. Check
 * asserts the triangle count, the total area, a positive winding for every triangle and that every
 * vertex comes from the input. Inside tests concave and holed polygons by triangle centroids. The
 * last test checks the empty-circumcircle rule over random points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Poly2Tri;
using Xunit;

namespace Game.Tests
{
    public class Poly2TriTests
    {
        /// <summary>
        /// Pairs the flat coordinates into points: Ring(0, 0, 1, 0, 0, 1) gives three points.
        /// </summary>
        static List<PolygonPoint> Ring(params double[] xy) =>
            Enumerable.Range(0, xy.Length / 2).Select(i => new PolygonPoint(xy[2 * i], xy[2 * i + 1])).ToList();

        /// <summary>
        /// Half the cross product of two edge vectors. It is positive for counter-clockwise order,
        /// e.g. (0,0), (1,0), (0,1) gives 0.5.
        /// </summary>
        static double Area(DelaunayTriangle t)
        {
            var p = t.Points;
            return ((p[1].X - p[0].X) * (p[2].Y - p[0].Y) - (p[1].Y - p[0].Y) * (p[2].X - p[0].X)) / 2;
        }

        static double[] Centroid(DelaunayTriangle t) =>
            new[] { t.Points.Average(p => p.X), t.Points.Average(p => p.Y) };

        /// <summary>
        /// Even-odd ray cast toward +x. Each edge that straddles the point's y and lies to its
        /// right flips the result, and horizontal edges never straddle.
        /// </summary>
        static bool Inside(IList<PolygonPoint> r, double[] c)
        {
            bool inside = false;
            for (int i = 0, j = r.Count - 1; i < r.Count; j = i++)
                if ((r[i].Y > c[1]) != (r[j].Y > c[1]) && c[0] < (r[j].X - r[i].X) * (c[1] - r[i].Y) / (r[j].Y - r[i].Y) + r[i].X)
                    inside = !inside;
            return inside;
        }

        static void Check(ITriangulatable t, int count, double area, IEnumerable<TriangulationPoint> input)
        {
            Assert.Equal(count, t.Triangles.Count);
            Assert.Equal(area, t.Triangles.Sum(Area), 9);
            // Every triangle has to be counter-clockwise with non-zero area.
            Assert.All(t.Triangles, tri => Assert.True(Area(tri) > 0));
            Assert.All(t.Triangles.SelectMany(tri => tri.Points), p => Assert.Contains(p, input));
        }

        static Polygon SquareWithHole(out List<PolygonPoint> all)
        {
            var outer = Ring(0, 0, 4, 0, 4, 4, 0, 4);
            var hole = Ring(1, 1, 1, 3, 3, 3, 3, 1);
            var p = new Polygon(outer);
            p.AddHole(new Polygon(hole));
            all = outer.Concat(hole).ToList();
            return p;
        }

        [Fact]
        public void TriangulatesEveryInputKind()
        {
            var holed = SquareWithHole(out var holedPts);
            P2T.Triangulate(holed);
            // A ring with h holes and n vertices in all gives n + 2h - 2 triangles: 8 + 2 - 2 = 8,
            // with area 16 - 4 = 12.
            Check(holed, 8, 12, holedPts);

            var lPts = Ring(0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2);
            var l = new Polygon(lPts);
            P2T.Triangulate(l);
            // Six vertices give 4 triangles, and the L covers 4 - 1 = 3.
            Check(l, 4, 3, lPts);

            var aPts = Ring(0, 0, 1, 0, 0, 1);
            var bPts = Ring(5, 5, 7, 5, 7, 7, 5, 7);
            var set = new PolygonSet();
            set.Add(new Polygon(aPts));
            set.Add(new Polygon(bPts));
            P2T.Triangulate(set);
            // Each polygon in the set is triangulated on its own: 1 triangle of area 0.5 and 2 of
            // area 4.
            Check(set.Polygons[0], 1, 0.5, aPts);
            Check(set.Polygons[1], 2, 4, bPts);

            var psPts = new List<TriangulationPoint> { new(0, 0), new(3, 0), new(3, 2), new(0, 2), new(1, 1) };
            var ps = new PointSet(psPts);
            P2T.Triangulate(ps);
            // For n points with h on the hull the count is 2n - h - 2: 10 - 4 - 2 = 4, over the 3
            // × 2 rectangle.
            Check(ps, 4, 6, psPts);

            // The constraint 0-1 is the long diagonal, which Delaunay alone would not pick.
            var cPts = new List<TriangulationPoint> { new(0, 0), new(4, 0), new(2, 1), new(2, -1) };
            // The constraint edge is given by point indices, here points 0 and 1.
            var cps = new ConstrainedPointSet(cPts, new[] { 0, 1 });
            P2T.Triangulate(cps);
            Check(cps, 2, 4, cPts);
            // Both triangles contain the forced edge's two ends.
            Assert.All(cps.Triangles, t => Assert.True(t.Points.Contains(cPts[0]) && t.Points.Contains(cPts[1])));

            var viaContext = SquareWithHole(out var ctxPts);
            // Preparing a context by hand has to give the same result as the direct call.
            TriangulationContext tcx = P2T.CreateContext(TriangulationAlgorithm.DTSweep);
            tcx.PrepareTriangulation(viaContext);
            P2T.Triangulate(tcx);
            Check(viaContext, 8, 12, ctxPts);
        }

        [Fact]
        public void ConcavePolygonTrianglesStayInside()
        {
            // A comb: three teeth pointing up from a base.
            var comb = Ring(0, 0, 5, 0, 5, 3, 4, 3, 4, 1, 3, 1, 3, 3, 2, 3, 2, 1, 1, 1, 1, 3, 0, 3);
            var p = new Polygon(comb);
            P2T.Triangulate(p);
            // Twelve vertices give 10 triangles; the 5 × 3 block minus two 1 × 2 notches leaves
            // 11.
            Check(p, comb.Count - 2, 11, comb);
            Assert.All(p.Triangles, t => Assert.True(Inside(comb, Centroid(t))));
        }

        [Fact]
        public void HoleStaysEmpty()
        {
            var outer = Ring(0, 0, 10, 0, 10, 6, 0, 6);
            var h1 = Ring(1, 1, 4, 1, 2, 5);
            var h2 = Ring(6, 1, 9, 2, 8, 5, 7, 3);
            var p = new Polygon(outer);
            p.AddHole(new Polygon(h1));
            p.AddHole(new Polygon(h2));
            P2T.Triangulate(p);
            // 11 vertices and 2 holes give 11 + 4 - 2 = 13 triangles. The holes have areas 6 and 5
            // by the shoelace formula.
            Check(p, 11 + 2 * 2 - 2, 60 - 6 - 5, outer.Concat(h1).Concat(h2));
            Assert.All(p.Triangles, t => Assert.False(Inside(h1, Centroid(t)) || Inside(h2, Centroid(t))));
        }

        [Fact]
        public void PointSetIsDelaunay()
        {
            var rnd = new Random(7);
            var pts = new List<TriangulationPoint> { new(0, 0), new(1, 0), new(1, 1), new(0, 1) };
            // Sixty random interior points, kept 0.05 away from the square's edges, plus the 4
            // corners.
            for (int i = 0; i < 60; i++) pts.Add(new(0.05 + 0.9 * rnd.NextDouble(), 0.05 + 0.9 * rnd.NextDouble()));
            var ps = new PointSet(pts);
            P2T.Triangulate(ps);
            // 64 points with 4 on the hull give 2·64 - 4 - 2 = 122 triangles covering the unit
            // square.
            Check(ps, 2 * pts.Count - 4 - 2, 1, pts);
            foreach (var t in ps.Triangles)
            {
                var (a, b, c) = (t.Points[0], t.Points[1], t.Points[2]);
                foreach (var d in pts)
                {
                    double ax = a.X - d.X, ay = a.Y - d.Y, bx = b.X - d.X, by = b.Y - d.Y, cx = c.X - d.X, cy = c.Y - d.Y;
                    // The in-circle determinant is positive when d lies strictly inside the
                    // circumcircle of a counter-clockwise triangle. The small tolerance accepts
                    // points on the circle, including the triangle's own corners, where it is 0.
                    double det = (ax * ax + ay * ay) * (bx * cy - cx * by) + (bx * bx + by * by) * (cx * ay - ax * cy) + (cx * cx + cy * cy) * (ax * by - bx * ay);
                    Assert.True(det <= 1e-12, "point inside a circumcircle");
                }
            }
        }
    }
}
