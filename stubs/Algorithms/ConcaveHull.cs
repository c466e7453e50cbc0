// Stand-in for the ConcaveHull source library (not in the code base): not the real thing. Only
// what SyroVel calls: nodes, lines and a hull computed for real - the convex hull (monotone chain),
// then dug in towards inner nodes while the angle they make with an edge is wide enough.
namespace ConcaveHull
{
    public class Node
    {
        public double x;
        public double y;
        public int id;

        public Node(double x, double y, int id)
        {
            this.x = x;
            this.y = y;
            this.id = id;
        }
    }

    public class Line
    {
        public Node[] nodes;

        public Line(Node n0, Node n1) { nodes = new[] { n0, n1 }; }

        public double Length => Math.Sqrt(Math.Pow(nodes[0].x - nodes[1].x, 2) + Math.Pow(nodes[0].y - nodes[1].y, 2));
    }

    public static class Hull
    {
        public static List<Node> unused_nodes = new();
        public static List<Line> hull_edges = new();
        public static List<Line> hull_concave_edges = new();

        public static void Clear()
        {
            unused_nodes = new();
            hull_edges = new();
            hull_concave_edges = new();
        }

        /// <summary>The convex hull as closed edges in counter-clockwise order; the other nodes stay unused.</summary>
        public static void setConvexHull(List<Node> nodes)
        {
            var sorted = nodes.OrderBy(n => n.x).ThenBy(n => n.y).ToList();
            var hull = new List<Node>();
            for (int pass = 0; pass < 2 && sorted.Count > 2; pass++)
            {
                int start = hull.Count;
                foreach (Node n in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], n) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(n);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            if (sorted.Count <= 2) hull = sorted;
            hull_edges = hull.Select((n, i) => new Line(n, hull[(i + 1) % hull.Count])).ToList();
            unused_nodes = nodes.Except(hull).ToList();
        }

        public static List<Line> getHull(List<Node> nodes)
        {
            setConvexHull(nodes);
            return hull_edges;
        }

        /// <summary>
        /// Replaces an edge a-b by a-p, p-b for the unused node p nearest the edge (among the
        /// scaleFactor nearest its middle) while cos(a-p-b) is at most concavity and the new edges
        /// cross no other; 1 keeps the convex hull, lower values dig deeper.
        /// </summary>
        public static List<Line> setConcaveHull(double concavity, int scaleFactor)
        {
            hull_concave_edges = new List<Line>(hull_edges);
            for (int i = 0; i < hull_concave_edges.Count; i++)
            {
                Line e = hull_concave_edges[i];
                Node a = e.nodes[0], b = e.nodes[1];
                double mx = (a.x + b.x) / 2, my = (a.y + b.y) / 2;
                Node? p = unused_nodes.OrderBy(n => Math.Pow(n.x - mx, 2) + Math.Pow(n.y - my, 2)).Take(scaleFactor)
                    .Where(n => Cos(a, n, b) <= concavity && Cross(a, b, n) > 0)
                    .Where(n => !hull_concave_edges.Any(h => h != e && (Crosses(h, a, n) || Crosses(h, n, b))))
                    .OrderBy(n => Math.Pow(n.x - mx, 2) + Math.Pow(n.y - my, 2)).FirstOrDefault();
                if (p == null) continue;
                hull_concave_edges[i] = new Line(a, p);
                hull_concave_edges.Insert(i + 1, new Line(p, b));
                unused_nodes.Remove(p);
                i--;
            }
            return hull_concave_edges;
        }

        private static double Cross(Node o, Node a, Node b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        private static double Cos(Node a, Node p, Node b)
        {
            double ax = a.x - p.x, ay = a.y - p.y, bx = b.x - p.x, by = b.y - p.y;
            return (ax * bx + ay * by) / Math.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by));
        }

        /// <summary>True when the segment p-q crosses the edge inside both (shared ends do not count).</summary>
        private static bool Crosses(Line h, Node p, Node q)
        {
            Node c = h.nodes[0], d = h.nodes[1];
            if (c == p || c == q || d == p || d == q) return false;
            return Cross(p, q, c) * Cross(p, q, d) < 0 && Cross(c, d, p) * Cross(c, d, q) < 0;
        }
    }
}
