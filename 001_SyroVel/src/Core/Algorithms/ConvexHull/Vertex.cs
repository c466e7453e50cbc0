/*
 * Adapts a 2D point to MIConvexHull's IVertex, storing it as a two-element Position array.
 */
namespace SyroVel.Core.Algorithms.ConvexHull
{
    public class Vertex : MIConvexHull.IVertex
    {
        private double[] _position;
        public double[] Position { get => _position; set => _position = value; }

        /// <summary>
        /// X and Y read Position on each access, so replacing Position changes them.
        /// </summary>
        public double X => Position[0];

        public double Y => Position[1];

        public Vertex(double x, double y)
        {
            Position = new double[] { x, y };
        }
    }
}
