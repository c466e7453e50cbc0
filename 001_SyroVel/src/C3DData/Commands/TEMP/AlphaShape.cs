/*
 * Builds an alpha-shape outline from 2D points: each pair of points within Radius of each other is
 * tested against the two circles of radius Radius that pass through both points. The pair becomes
 * an edge when either circle holds no other input point. Vertices are recorded only as edges are
 * added, so Shape edges index the outline points, not the input array. With CloseShape set,
 * vertices on exactly one edge are then joined to their nearest such vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace SyroVel.C3DData.Commands.TEMP
{
    public class AlphaShapeCalculator
    {
        /// <summary>
        /// Radius is 1 / Alpha, so Alpha 0.5 probes with circles of radius 2.
        /// </summary>
        public double Alpha { get; set; }

        public bool CloseShape { get; set; }

        /// <summary>
        /// The closing pass needs the finished edge list, so it must follow CreateAlphaShapes.
        /// </summary>
        public Shape CalculateShape(Point2d[] points)
        {
            InitializeBasicGeometry(points);
            CreateAlphaShapes();
            if (CloseShape) CheckClosedLines();
            return GetShape();
        }

        private void CheckClosedLines()
        {
            // A vertex on exactly one edge is an open end of the outline.
            var closedLines = ClosedLinesCounter().FindClosedVertices(1);
            DefineClosedLines(closedLines);
        }

        private void DefineClosedLines(int[] closedLines)
        {
            if (closedLines.Length < 2) return;
            foreach (int vertex in closedLines)
            {
                // With fewer than two open ends there is no candidate to join, so nothing is added.
                int closestJ = FindClosestOf(closedLines, vertex);
                // When two ends pick each other, the second AddEdge sees the reversed pair and
                // adds nothing.
                AddEdge(_vertices[vertex], _vertices[closestJ]);
            }
        }


        private void InitializeBasicGeometry(Point2d[] points)
        {
            _edges.Clear();
            _vertices.Clear();
            _regionOfInterest = points;
        }

        private void CreateAlphaShapes()
        {
            foreach (var point in _regionOfInterest)
            {
                CreateAlphaShape(point);
            }
        }

        private VertexCounter ClosedLinesCounter()
        {
            var counter = new VertexCounter();
            foreach (var edge in _edges)
            {
                counter.Increment(edge.Item1);
                counter.Increment(edge.Item2);
            }
            return counter;
        }


        private int FindClosestOf(int[] vertexIndices, int vertexIndex)
        {
            // Picks the nearest other listed vertex, and on equal distances the later entry wins.
            // Aggregate needs at least one other entry, which the early return in
            // DefineClosedLines ensures.
            return (from v in vertexIndices where v != vertexIndex select (Index: v, Distance: GetVertexByIndex(v).GetDistanceTo(GetVertexByIndex(vertexIndex)))).Aggregate((a, b) => a.Distance < b.Distance ? a : b).Index;
        }
        private Point2d GetVertexByIndex(int i)
        {
            return _vertices[i];
        }

        private void CreateAlphaShape(Point2d point)
        {
            foreach (var p in GetInclusiveVertices(point))
            {
                var centers = AlphaShapeCenters(point, p);
                // The edge is kept when either circle has no other point within Radius of its
                // center.
                if (!HasEligibleCenter(centers.Item1, point, p) || !HasEligibleCenter(centers.Item2, point, p))
                    AddEdge(point, p);
            }
        }

        private bool HasEligibleCenter(Point2d center, Point2d pointIncluded, Point2d pointOther)
            => GetInclusiveVertices(center).Count(p => p != pointIncluded && p != pointOther) > 0;

        private void AddEdge(Point2d first, Point2d second)
        {
            var firstIndex = GetVertexIndex(first);
            var secondIndex = GetVertexIndex(second);
            AddEdge(firstIndex, secondIndex);
        }

        private void AddEdge(int firstIndex, int secondIndex)
        {
            // Edges are undirected: (a,b) and (b,a) count as one edge, stored in the first
            // orientation seen.
            if (!_edges.Contains(new Tuple<int, int>(firstIndex, secondIndex)) &&
                    !_edges.Contains(new Tuple<int, int>(secondIndex, firstIndex)))
                _edges.Add(new Tuple<int, int>(firstIndex, secondIndex));
        }

        private int GetVertexIndex(Point2d first)
        {
            // Vertices are only appended, so an index returned earlier stays valid.
            if (!_vertices.Contains(first))
                _vertices.Add(first);

            return _vertices.IndexOf(first);
        }

        private Point2d[] GetInclusiveVertices(Point2d point)
            => _regionOfInterest.Where(p => p.GetDistanceTo(point) <= Radius && p != point).ToArray();

        private Tuple<Point2d, Point2d> AlphaShapeCenters(Point2d p1, Point2d p2)
        {
            double dist = p1.GetDistanceTo(p2);
            // This is the center's offset from the chord midpoint, by Pythagoras: Radius 2 with
            // points 2 apart gives sqrt(4 - 1) ≈ 1.732. Pairs lie within Radius of each other, so
            // the root argument stays positive.
            double sqrtTerm = Math.Sqrt(Radius * Radius - (dist * dist) / 4d);
            return CalcCalcSpareCenter(p1.GetVectorTo(p2), p1.CenterTo(p2), sqrtTerm);
        }

        private static Tuple<Point2d, Point2d> CalcCalcSpareCenter(Vector2d vector, Point2d center, double distance)
        {
            // This is the unit normal to the chord, the chord direction turned a quarter turn
            // clockwise. The two centers lie along it, one on each side of the midpoint.
            var spareCenter = new Point2d(vector.Y / vector.Length, -vector.X / vector.Length);
            var cen1 = new Point2d(center.X + spareCenter.X * distance, center.Y + spareCenter.Y * distance);
            var cen2 = new Point2d(center.X - spareCenter.X * distance, center.Y - spareCenter.Y * distance);
            return new Tuple<Point2d, Point2d>(cen1, cen2);
        }

        private Shape GetShape()
            => new Shape(_vertices.ToArray(), _edges.ToArray());

        public double Radius => 1 / Alpha;
        private List<Tuple<int, int>> _edges = new List<Tuple<int, int>>();
        private List<Point2d> _vertices = new List<Point2d>();
        private Point2d[] _regionOfInterest;
    }


    public static class Extensions
    {
        public static Point2d CenterTo(this Point2d p1, Point2d p2)
            => new Point2d((p1.X + p2.X) / 2d, (p1.Y + p2.Y) / 2d);
    }


    /// <summary>
    /// Each edge tuple holds two indices into Vertices.
    /// </summary>
    public class Shape
    {
        public Shape(Point2d[] vertices, Tuple<int, int>[] edges)
        {
            Vertices = vertices;
            Edges = edges;
        }

        public Point2d[] Vertices { get; private set; }
        public Tuple<int, int>[] Edges { get; private set; }
    }
}
