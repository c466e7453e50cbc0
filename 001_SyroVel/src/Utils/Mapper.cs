/*
 * Converts a list of WPF points into AutoCAD Point2d values, copying X and Y and keeping the input
 * order.
 */
using Autodesk.AutoCAD.Geometry;

namespace SyroVel.Utils;
public static class Mapper
{
    public static List<Point2d> Map(this List<System.Windows.Point> points) 
    {
        var rts = new List<Point2d>();
        foreach (var point in points)
        {
            rts.Add(point.Map());
        }
        return rts;
    }

    private static Point2d Map(this System.Windows.Point point)
    {
        return new Point2d(point.X, point.Y);
    }
}
