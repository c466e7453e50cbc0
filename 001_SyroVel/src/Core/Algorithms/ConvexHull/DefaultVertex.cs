/*
 * Holds a vertex position as a settable coordinate array behind IVertex.
 */
namespace SyroVel.Core.Algorithms.ConvexHull
{
    public class DefaultVertex : IVertex
    {
        private double[] _p;
        public double[] Position { get => _p; set => _p = value; }
    }
}
