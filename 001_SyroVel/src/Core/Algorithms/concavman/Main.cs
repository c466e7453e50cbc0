/*
 * Flattens AutoCAD 2D points into an interleaved X,Y array and hands it to the native concave-hull
 * routine in concaveman.dll, with fixed starting hull indices, concavity 2.0 and length threshold
 * 1.0.
 */
using Autodesk.AutoCAD.Geometry;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SyroVel.Core.Algorithms.concavman
{
    public static class Main
    {
        /// <summary>
        /// Bound with the C calling convention; each array is passed as a pointer to its first
        /// element.
        /// </summary>
        [DllImport("concaveman.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int pyconcaveman2d(
            [MarshalAs(UnmanagedType.LPArray)] double[] points,
            int num_points,
            [MarshalAs(UnmanagedType.LPArray)] int[] hull_points,
            int num_hull_points,
            double concavity,
            double lengthThreshold,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] outputHullPoints);

        public static void Execute(List<Point2d> points)
        {

            // Interleaved as x0,y0,x1,y1; points (1,2),(3,4) become {1,2,3,4}.
            double[] flat_points = new double[points.Count * 2];
            for (int i = 0; i < points.Count; i++)
            {
                flat_points[i * 2] = points[i].X;
                flat_points[i * 2 + 1] = points[i].Y;
            }

            int[] hullInputIndices = { 0, 1, 3 };
            // Room for one X,Y pair per input point.
            double[] outputHullPoints = new double[(points.Count * 2)];

            pyconcaveman2d(flat_points, points.Count, hullInputIndices, 3, 2.0, 1.0, outputHullPoints);
        }
    }
}
