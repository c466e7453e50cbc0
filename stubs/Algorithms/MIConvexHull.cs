// Stand-in for the MIConvexHull package (not served here): not the real thing. Only what SyroVel
// calls: the vertex interfaces and a 2-D Delaunay triangulation (Bowyer-Watson), computed for real.
namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public interface IVertex2D
    {
        double X { get; }
        double Y { get; }
    }

    public abstract class TriangulationCell<TVertex, TCell> where TVertex : IVertex where TCell : TriangulationCell<TVertex, TCell>
    {
        /// <summary>
        /// Only Vertices is kept here; MIConvexHull cells also carry Adjacency, their neighbouring
        /// cells, which this stub neither declares nor fills.
        /// </summary>
        public TVertex[] Vertices { get; set; } = new TVertex[0];
    }

    public class DefaultTriangulationCell<TVertex> : TriangulationCell<TVertex, DefaultTriangulationCell<TVertex>> where TVertex : IVertex { }

    public class DelaunayTriangulation<TVertex, TCell> where TVertex : IVertex where TCell : TriangulationCell<TVertex, TCell>, new()
    {
        public IEnumerable<TCell> Cells { get; private set; } = new List<TCell>();

        /// <summary>Triangulates the points on their first two coordinates; a repeated point is taken once.</summary>
        public static DelaunayTriangulation<TVertex, TCell> Create(IList<TVertex> data, double planeDistanceTolerance)
        {
            // planeDistanceTolerance is never read in this stub, whereas MIConvexHull uses it as
            // the distance under which points count as lying in one plane.
            var pts = new List<TVertex>();
            foreach (var v in data)
                if (!pts.Any(p => p.Position[0] == v.Position[0] && p.Position[1] == v.Position[1])) pts.Add(v);
            int n = pts.Count;
            var x = pts.Select(p => p.Position[0]).ToList();
            var y = pts.Select(p => p.Position[1]).ToList();
            var result = new DelaunayTriangulation<TVertex, TCell>();
            if (n < 3) return result;
            double minX = x.Min(), minY = y.Min(), d = Math.Max(x.Max() - minX, y.Max() - minY) * 20 + 1;
            // A triangle around every point; its corners are dropped at the end.
            x.AddRange(new[] { minX - d, minX + 2 * d, minX - d }); y.AddRange(new[] { minY - d, minY - d, minY + 2 * d });
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                var bad = tris.Where(t => InCircle(x, y, t, x[i], y[i])).ToList();
                var edges = bad.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
                var border = edges.Where(e => edges.Count(f => f.Item1 == e.Item2 && f.Item2 == e.Item1) == 0);
                tris = tris.Except(bad).Concat(border.Select(e => new[] { e.Item1, e.Item2, i })).ToList();
            }
            result.Cells = tris.Where(t => t.All(k => k < n)).Select(t => new TCell { Vertices = t.Select(k => pts[k]).ToArray() }).ToList();
            return result;
        }

        private static bool InCircle(List<double> x, List<double> y, int[] t, double px, double py)
        {
            double ax = x[t[0]] - px, ay = y[t[0]] - py, bx = x[t[1]] - px, by = y[t[1]] - py, cx = x[t[2]] - px, cy = y[t[2]] - py;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double orient = (x[t[1]] - x[t[0]]) * (y[t[2]] - y[t[0]]) - (y[t[1]] - y[t[0]]) * (x[t[2]] - x[t[0]]);
            return orient > 0 ? det > 0 : det < 0;
        }
    }
}
