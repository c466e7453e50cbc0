/*
 * Produces concave hulls of 2D AutoCAD points using the ConcaveHull.Hull routines. Both public
 * entry points first call Hull.Clear, then call setConvexHull on nodes built from the points, and
 * only then read hull lines, so that order must be kept. Execute asks Hull for the concave hull
 * directly and flattens its lines into distinct points. Execute_cpp takes Hull's hull lines and
 * leftover nodes, hands them to a native routine and returns the points it writes back. Errors in
 * Execute are logged through the shared log service.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

using SyroVel.Services;

namespace SyroVel.Core.Algorithms.ConcavityHull
{
    public static class Main
    {
        private const string dllName = @"C:\LorvaBex\2026\Civil3DIL\concaveman.dll";

        /// <summary>
        /// Coordinates go in as a flat x, y array, hull holds indexes of the hull points in that
        /// array, and outConcave receives x, y pairs; the return value is read as the number of
        /// pairs written.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int pyconcaveman2d(
                double[] flatCoordinates,
                int numPoints,
                int[] hull,
                int numHull,
                [MarshalAs(UnmanagedType.R8)] double concavity,
                double lengthThreshold,
                double[] outConcave);

        /// <summary>
        /// Node ids count from 1 in input order, so three points get ids 1, 2 and 3.
        /// </summary>
        private static List<ConcaveHull.Node> convertPoint2dToConcaveNode(List<Point2d> points)
        {
            List<ConcaveHull.Node> ret = new();
            int idcont = 0;
            foreach (Point2d item in points)
            {
                idcont++;
                ret.Add(new(item.X, item.Y, idcont));
            }

            return ret;
        }

        public static List<System.Windows.Point> Execute_cpp(List<Point2d> points)
        {
            List<ConcaveHull.Node> inputvertexs = convertPoint2dToConcaveNode(points);

            ConcaveHull.Hull.Clear();
            ConcaveHull.Hull.setConvexHull(inputvertexs);
            List<ConcaveHull.Line> hull = ConcaveHull.Hull.getHull(inputvertexs);

            List<System.Windows.Point> line_connect = new();
            List<System.Windows.Point> not_conenct = new();

            // Endpoints are added in the order the hull lines list them, each point once; e.g.
            // lines A–B, B–C, C–A give [A, B, C].
            foreach (ConcaveHull.Line line in hull)
            {
                ConcaveHull.Node start = line.nodes[0];
                ConcaveHull.Node end = line.nodes[1];
                System.Windows.Point startpoint = new(start.x, start.y);
                System.Windows.Point endpoint = new(end.x, end.y);

                if (!line_connect.Contains(startpoint)) line_connect.Add(startpoint);

                if (!line_connect.Contains(endpoint)) line_connect.Add(endpoint);
            }

            // Nodes that Hull left unused are appended after the hull points, so the hull points
            // sit at indexes 0 to line_connect.Count − 1 of point2ds.
            foreach (ConcaveHull.Node node in ConcaveHull.Hull.unused_nodes)
            {
                System.Windows.Point Not_connect = new(node.x, node.y);
                if (!not_conenct.Contains(Not_connect))
                    not_conenct.Add(Not_connect);
            }

            List<System.Windows.Point> concaveHull = new();
            List<System.Windows.Point> point2ds = new();
            point2ds.AddRange(line_connect);
            point2ds.AddRange(not_conenct);

            double[] points_bodies = new double[point2ds.Count * 2];

            int i = 0;
            foreach (System.Windows.Point item in point2ds)
            {
                points_bodies[i] = item.X;
                points_bodies[i + 1] = item.Y;

                i += 2;
            }

            // hullidx is therefore just 0, 1, …; e.g. [0, 1, 2] for three hull points.
            int[] hullidx = new int[line_connect.Count];
            for (int h = 0; h < line_connect.Count; h++)
            {
                hullidx[h] = h;
            }

            // outConcave has room for every input point; concavity 2.0 and length threshold 1 are
            // fixed, and result pairs are copied out of it.
            int length = point2ds.Count * 2;
            double[] outConcave = new double[length];

            int result = pyconcaveman2d(points_bodies, point2ds.Count, hullidx, line_connect.Count, 2.0, 1, outConcave);
            for (int j = 0; j != result; j++)
            {
                concaveHull.Add(new(outConcave[j * 2], outConcave[(j * 2) + 1]));
            }

            return concaveHull;
        }

        /// <summary>
        /// Keeps each line endpoint once, in first-seen order.
        /// </summary>
        private static List<Point2d> convertLinetoPoint2d(List<ConcaveHull.Line> lines)
        {
            List<Point2d> ret = new();
            foreach (ConcaveHull.Line item in lines)
            {
                Point2d start = new(item.nodes[0].x, item.nodes[0].y);
                Point2d end = new(item.nodes[1].x, item.nodes[1].y);

                if (!ret.Contains(start)) ret.Add(start);
                if (!ret.Contains(end)) ret.Add(end);
            }

            return ret;
        }

        /// <summary>
        /// Mirrors a point across the X axis, e.g. (2, 5) becomes (2, −5).
        /// </summary>
        public static Point2d transformY(this Point2d p)
        {
            return new Point2d(p.X, p.Y * -1);
        }

        public static List<Point2d> Execute(List<Point2d> points, double concavity = 0.5, int distance = 100)
        {
            List<Point2d> concavehull = new();

            try
            {
                ConcaveHull.Hull.Clear();

                ConcaveHull.Hull.setConvexHull(convertPoint2dToConcaveNode(points));
                List<ConcaveHull.Line> lines = ConcaveHull.Hull.setConcaveHull(concavity, distance);

                // If any Hull call throws, the error is logged and the still-empty list is
                // returned.
                concavehull = convertLinetoPoint2d(lines);
            }
            catch (Exception ex)
            {
                log.Err("EROR in 'Algorithms': " + ex.Message + "\n");
            }

            return concavehull;
        }

        private static ILogService log = App.GetService<ILogService>();
    }
}
