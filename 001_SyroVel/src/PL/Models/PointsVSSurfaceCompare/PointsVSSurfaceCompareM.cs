using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.PointsVSSurfaceCompare
{
    /// <summary>One point of the group against the surface: station and offset stay empty when the
    /// point is off the alignment, surface elevation and difference when it is off the surface.</summary>
    public class PointsVSSurfaceCompareM : BaseM
    {
        public int Number { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double? Station { get; set; }
        public double? Offset { get; set; }
        public double PointElev { get; set; }
        public double? SurfaceElev { get; set; }
        public double? Difference { get; set; }
    }
}
