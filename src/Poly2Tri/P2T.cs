namespace Poly2Tri
{
    /// <summary>
    /// Static entry points. Every overload ends in DTSweep, the only algorithm handled.
    /// </summary>
    public static class P2T
    {
        private static TriangulationAlgorithm _defaultAlgorithm = TriangulationAlgorithm.DTSweep;

        /// <summary>
        /// Triangulate a set of polygons
        /// </summary>
        public static void Triangulate(PolygonSet ps)
        {
            // Each polygon gets its own new context and is triangulated on its own.
            foreach (Polygon p in ps.Polygons)
            {
                Triangulate(p);
            }
        }

        /// <summary>
        /// Triangulate a polygon
        /// </summary>
        public static void Triangulate(Polygon p)
        {
            Triangulate(_defaultAlgorithm, p);
        }

        /// <summary>
        /// Triangulate a polygon with holes
        /// </summary>
        public static void Triangulate(ConstrainedPointSet cps)
        {
            Triangulate(_defaultAlgorithm, cps);
        }

        /// <summary>
        /// Use default Algorithm to perform triangulation
        /// </summary>
        /// <param name="ps"></param>
        public static void Triangulate(PointSet ps)
        {
            Triangulate(_defaultAlgorithm, ps);
        }

        /// <summary>
        /// Create a context to use with the specified triangulation algorithm
        /// </summary>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        public static TriangulationContext CreateContext(TriangulationAlgorithm algorithm)
        {
            // Any algorithm value gets a DTSweep context, so the DTSweepContext casts below always
            // hold for contexts made here.
            switch (algorithm)
            {
                case TriangulationAlgorithm.DTSweep:
                default:
                    return new DTSweepContext();
            }
        }

        /// <summary>
        /// Triangualte using specific triangulation algorithm
        /// </summary>
        /// <param name="algorithm"></param>
        /// <param name="t"></param>
        public static void Triangulate(TriangulationAlgorithm algorithm, ITriangulatable t)
        {
            TriangulationContext tcx = CreateContext(algorithm);
            // The context must be loaded with the input before the sweep runs.
            tcx.PrepareTriangulation(t);

            switch (algorithm)
            {

                case TriangulationAlgorithm.DTSweep:
                default:
                    DTSweep.Triangulate((DTSweepContext)tcx);
                    break;
            }
        }

        /// <summary>
        /// Start triangulation and fill in all the TriangulationPoint
        /// </summary>
        public static void Triangulate(TriangulationContext tcx)
        {
            // The caller must pass a context that is already prepared. A context that is not a
            // DTSweepContext throws InvalidCastException at the cast.
            switch (tcx.Algorithm)
            {
                case TriangulationAlgorithm.DTSweep:
                default:
                    DTSweep.Triangulate((DTSweepContext)tcx);
                    break;
            }
        }

        public static void Warmup()
        {
        }

    }
}
