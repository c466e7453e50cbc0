/*
 * Extension methods that convert angles between radians and degrees using the factor 180/π; for
 * example, π/2 radians gives 90 degrees.
 */
using System;

namespace SyroVel.C3DData.Commands {
    public static class ConvertHelper
    {
        public static double ConvertRadiansToDegrees(this double radians)
        {
            return 180.0 / Math.PI * radians;
        }
        public static double ConvertDegreesToRadians(this double degrees)
        {
            double result = degrees * Math.PI / 180.0;
            return result;
        }
    }
}
