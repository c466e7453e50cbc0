/*
 * Holds shared numeric tolerances and defaults, plus an extension that treats a double as zero
 * when its magnitude is within a tolerance.
 */
using System;
namespace SyroVel.Core.Algorithms.ConvexHull;

internal static class Constants {
    internal const double DefaultTolerance = 1e-10;
    internal const double OneHalf = 0.5;
    internal const int DefaultSeed = 2017;
    internal const double EqualityTolerance = 1e-15;
    internal const double FineTolerance = 1e-12;

    internal static bool IsNegligible(this double value, double tolerance = EqualityTolerance) {
        return Math.Abs(value) <= tolerance;
    }
}
