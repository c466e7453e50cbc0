namespace SyroVel.Core.Algorithms.ConvexHull
{
    /// <summary>
    /// Default 2D vertex that uses the <see cref="double"/> data type for the X and Y position.
    /// </summary>
    public struct DefaultVertex2D : IVertex2D
    {
        /// <summary>
        /// Creates a new instance of <see cref="DefaultVertex2D"/> with the specified <see cref="double"/> position.
        /// </summary>
        /// <param name="coordinates">The double array position.</param>
		public DefaultVertex2D(double[] coordinates) : this()
        {
            // coordinates needs at least two entries, and only the first two are read, so a 3D
            // array loses its Z. X and Y can be set only from these constructors.
            X = coordinates[0];
            Y = coordinates[1];
        }

        /// <summary>
        /// Creates a new instance of <see cref="DefaultVertex2D"/> with the specified <see cref="double"/> X and Y position.
        /// </summary>
        public DefaultVertex2D(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Gets the x-coordinate.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Gets the y-coordinate.
        /// </summary>
        public double Y { get; private set; }
    }
}
