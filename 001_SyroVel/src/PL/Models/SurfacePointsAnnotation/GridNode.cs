namespace SyroVel.PL.Models.SurfacePointsAnnotation
{
    /// <summary>A design surface vertex with the design (top) and existing (bottom) elevations and
    /// their difference.</summary>
    public struct GridNode
    {
        public double dx;
        public double dy;
        public double dTopz;
        public double dBotZ;
        public double dDiff;
    }
}
