using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.PointsVSSurfaceCompare;

/// <summary>
/// A COGO point with its station and offset on an alignment and the surface elevation under it.
/// </summary>
public class PointsVSSurfaceCompareM : BaseM
{
    public int Number { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double PointElev { get; set; }
    public double Station { get; set; }
    public double Offset { get; set; }
    public double SurfaceElev { get; set; }
}
