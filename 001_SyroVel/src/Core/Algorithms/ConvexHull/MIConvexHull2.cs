/*
 * Builds a concave outline from 2D points: Concavity2D wraps each [x, y] pair in a Vertex, runs
 * ComputeConcaveHull with a fixed alpha of 0.5 and returns the visited vertices as new [x, y]
 * arrays. ComputeConcaveHull triangulates with MIConvexHull's Delaunay triangulation, keeps only
 * triangle edges shorter than alpha, then walks those edges from the first point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MIConvexHull;

namespace SyroVel.Core.Algorithms.ConvexHull
{
    public class MIConvexHull2
    {
        public static List<double[]> Concavity2D(List<double[]> input)
        {
            List<double[]> ret = new();

            List<Vertex> vertexes = new();

            foreach (double[] item in input)
            {
                vertexes.Add(new Vertex(item[0], item[1]));
            }

            double concavity = 0.5d;

            List<Vertex> vList = ComputeConcaveHull(vertexes, concavity);
            foreach (Vertex vertex in vList)
            {
                ret.Add(new double[2] { vertex.X, vertex.Y });
            }

            return ret;
        }

        // https://stackoverflow.com/questions/24467972/calculate-concave-hull-mapbox-polylabel

        public static List<Vertex> ComputeConcaveHull(List<Vertex> points, double alpha)
        {
            var delaunay = DelaunayTriangulation<Vertex, DefaultTriangulationCell<Vertex>>.Create(points, Constants.DefaultTolerance);

            HashSet<(Vertex, Vertex)> edges = new();

            foreach (var cell in delaunay.Cells)
            {
                for (int i = 0; i < cell.Vertices.Length; i++)
                {
                    for (int j = i + 1; j < cell.Vertices.Length; j++)
                    {
                        var v1 = cell.Vertices[i];
                        var v2 = cell.Vertices[j];

                        // Only edges strictly shorter than alpha survive, stored in both
                        // directions so they can be looked up from either end; e.g.
                        // (0,0)–(0.3,0.4) has length 0.5 and is dropped when alpha is 0.5.
                        if (Math.Sqrt(Math.Pow(v1.X - v2.X, 2) + Math.Pow(v1.Y - v2.Y, 2)) < alpha)
                        {
                            edges.Add((v1, v2));
                            edges.Add((v2, v1));
                        }
                    }
                }
            }

            var concaveHull = new List<Vertex>();
            var visited = new HashSet<Vertex>();
            // The walk starts at points[0], so at least one point is needed; each step follows the
            // first stored edge to an unvisited vertex and stops when no unvisited neighbour
            // remains.
            var current = points[0];

            do
            {
                concaveHull.Add(current);
                visited.Add(current);

                // 後続の頂点をここで変更
                current = edges.Where(e => e.Item1.Equals(current) && !visited.Contains(e.Item2)).Select(e => e.Item2).FirstOrDefault();
            } while (current != null && current != points[0]);

            return concaveHull;
        }
    }
}
