/*
 * Supplies geometry helpers for AutoCAD points and a small value-type point used to densify paths.
 * InterpolateSetOfPoints walks consecutive pairs of mPoint3D, keeps each original point and
 * inserts the points that GetInterpolationByXY returns between them, so the output keeps the input
 * order. The angle and distance helpers work on Point3d or on raw coordinate arrays, and they
 * measure angles in radians.
 */
using Autodesk.AutoCAD.Geometry;

namespace SyroVel.Utils;

public static class MathUtils
{
    public static double DistanceBetweenTwoPoints()
    {
        return 0;
    }

    public static List<mPoint3D> InterpolateSetOfPoints(List<mPoint3D> points, double distance)
    {
        var result = new List<mPoint3D>();
        // Each input point is added exactly once, either as the start of a pair or in the else
        // branch as the last point, and an empty list gives an empty result.
        for (int i = 0; i < points.Count(); i++)
        {
            if (i + 1 < points.Count())
            {
                var fPoint = points.ElementAt(i);
                var sPoint = points.ElementAt(i + 1);
                var interpPoints = fPoint.GetInterpolationByXY(sPoint, distance);
                result.Add(fPoint);
                interpPoints.ForEach(x => result.Add(x));
            }
            else
            {
                var lastPoint = points.ElementAt(i);
                result.Add(lastPoint);
            }
        }
        return result;
    }

    public static double AngleFromXAxis(double[] dpo1, double[] dpo2) //Угол между линией и осью
    {
        var dy = dpo2[0] - dpo1[0];
        // Index 0 holds X and index 1 holds Y, and Atan2 returns a value in (-π, π].
        var alpha = Math.Atan2(dpo2[1] - dpo1[1], dy);
        // Atan(1)*8 equals 2π, so a negative angle moves into [0, 2π); for example, -π/2 becomes
        // 3π/2.
        if (alpha < 0.0) alpha += Math.Atan(1.0) * 8.0;
        return alpha;
    }

    public static double AngleFromXaxis(Point3d pt1, Point3d pt2)
    {
        Point3d Origin = new Point3d(0, 0, 0);
        Vector3d Zaxis = new Vector3d(0, 0, 1);
        Plane plane = new Plane(Origin, Zaxis);

        // Measuring on the XY plane with a +Z normal ignores the Z difference and gives the angle
        // from the X axis.
        var angle = (pt2 - pt1).AngleOnPlane(plane);
        return angle;
    }

    public static double Dst3D(Point3d p1, Point3d p2)
    {
        var a = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.Z - p2.Z, 2));
        return a;
    }

    public static double Dst2D(Point3d p1, Point3d p2)
    {
        // Z is ignored, so two points with the same X and Y but different heights give 0.
        return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
    }

    public static Point3d PolarPoint(Point3d basepoint, double angle, double distance)
    {
        // The angle is in radians from the X axis, and Z is copied unchanged from the base point.
        Point3d pResult = new Point3d(basepoint.X + distance * Math.Cos(angle),
                                      basepoint.Y + distance * Math.Sin(angle),
                                      basepoint.Z);
        return pResult;
    }

}

public struct mPoint3D // точка для использования в статичном массиве
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public static mPoint3D GetOrigin() // Получить начальную точку 
    {
        return new mPoint3D { X = 0, Y = 0, Z = 0 };
    }

    public double GetDistanceXYZ(mPoint3D other)
    {
        var xd = X - other.X;
        var yd = Y - other.Y;
        var zd = Z - other.Z;

        return Math.Sqrt(xd * xd + yd * yd + zd * zd);
    }

    public double GetDistanceXY(mPoint3D other) // Получить дистанции между точками
    {
        var xd = X - other.X;
        var yd = Y - other.Y;

        return Math.Sqrt(xd * xd + yd * yd);
    }

    /// <summary>
    /// Gaps shorter than maxLength get no points. For a gap of 10 and maxLength 3,
    /// interpolationLength is 3, i runs 1..2, and two points land at fractions
    /// 1/3 and 2/3.
    /// </summary>
    public List<mPoint3D> GetInterpolationByXY(mPoint3D other, double maxLength) // добавить точки между пронумерованными
    {
        var result = new List<mPoint3D>();

        var distance = GetDistanceXY(other);

        if (distance < maxLength)
            return result;

        // The cast truncates, so a segment can be longer than maxLength; for example, a gap of 7
        // with maxLength 3 gives 2 segments and one point at the midpoint, 3.5 from each end.
        int interpolationLength = (int)(distance / maxLength); // получить кол-во отрезком для интерполяции

        for (int i = 1; i <= interpolationLength; i++)
        {
            // Starting at i=1 and skipping the last i leaves both endpoints out, since the caller
            // adds them itself.
            if (i == interpolationLength)
                continue;

            var u = (double)i / interpolationLength;

            var xPos = X + u * (other.X - X);
            var yPos = Y + u * (other.Y - Y);
            var zPos = Z + u * (other.Z - Z);

            // Coordinates are rounded to two decimals with midpoints away from zero, so an
            // inserted point can sit slightly off the straight line.
            var mPoint = new mPoint3D { X = Round(xPos, 2), Y = Round(yPos, 2), Z = Round(zPos, 2) };

            result.Add(mPoint);
        }
        return result;
    }

    public static double Round(double num, int digits)
    {
        return Math.Round(num, digits, MidpointRounding.AwayFromZero);
    }
}
