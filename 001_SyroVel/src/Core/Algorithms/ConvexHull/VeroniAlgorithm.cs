/*
 * Execute returns a new empty list; points and normLength are never read.
 */
using System.Collections.Generic;

namespace SyroVel.Core.Algorithms.ConvexHull
{
    public static class VeroniAlgorithm
    {
        public static List<MVertex2D> Execute(List<MVertex2D> points, double normLength)
        {
            List<MVertex2D> hull = new();

            return hull;
        }
    }
}
