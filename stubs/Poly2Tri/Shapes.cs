// Replacement for the part of the Poly2Tri library that src/Poly2Tri/P2T.cs calls:
// the point, triangle and input-shape types. Written from those calls, not from the library.
// Inputs: Polygon (outline plus holes), PointSet, ConstrainedPointSet (points plus index-pair
// constraint edges). After P2T.Triangulate, each input's Triangles holds the result.
using System.Collections.Generic;

namespace Poly2Tri
{
    public class TriangulationPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public TriangulationPoint(double x, double y) { X = x; Y = y; }
    }

    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y) : base(x, y) { }
    }

    /// <summary>A result triangle; Points are input points in counter-clockwise order.</summary>
    public class DelaunayTriangle
    {
        public TriangulationPoint[] Points { get; }

        public DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            Points = new[] { a, b, c };
        }
    }

    /// <summary>Something P2T can triangulate; the result goes to Triangles.</summary>
    public interface ITriangulatable
    {
        IList<DelaunayTriangle> Triangles { get; }
    }

    /// <summary>A simple polygon (either winding) with optional holes inside it.</summary>
    public class Polygon : ITriangulatable
    {
        internal readonly List<TriangulationPoint> Points;
        internal readonly List<Polygon> Holes = new List<Polygon>();
        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        public Polygon(IList<PolygonPoint> points) { Points = new List<TriangulationPoint>(points); }

        public void AddHole(Polygon hole) { Holes.Add(hole); }
    }

    public class PolygonSet
    {
        public IList<Polygon> Polygons { get; } = new List<Polygon>();

        public void Add(Polygon p) { Polygons.Add(p); }
    }

    /// <summary>Points to get their Delaunay triangulation (covering their convex hull).</summary>
    public class PointSet : ITriangulatable
    {
        internal readonly List<TriangulationPoint> Points;
        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        public PointSet(IList<TriangulationPoint> points) { Points = new List<TriangulationPoint>(points); }
    }

    /// <summary>
    /// Points plus constraint edges given as index pairs into the points ({a0, b0, a1, b1, ...}).
    /// Result: constrained Delaunay triangulation of the points' convex hull with every edge present.
    /// A closed outline is not treated as a polygon: triangles outside it are kept (use Polygon).
    /// </summary>
    public class ConstrainedPointSet : PointSet
    {
        internal readonly int[] Constraints;

        public ConstrainedPointSet(IList<TriangulationPoint> points, int[] constraints) : base(points)
        {
            Constraints = constraints;
        }
    }
}
