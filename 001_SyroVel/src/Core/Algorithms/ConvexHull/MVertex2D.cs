/*
 * Mutable 2D vertex struct whose X and Y can be set after construction.
 */
namespace SyroVel.Core.Algorithms.ConvexHull
{
    public struct MVertex2D : IVertex2D
    {
        public MVertex2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
