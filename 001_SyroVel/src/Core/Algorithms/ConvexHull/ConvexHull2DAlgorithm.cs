/*
 * Computes the 2D convex hull of a vertex list and returns its points in counterclockwise order.
 * Execute first picks up to eight extreme points (least and greatest X, Y, X+Y and X−Y), drops
 * duplicate and non-convex ones, and treats the rest as a starting polygon. Each other point is
 * put by AddToBin into the bin of the first polygon edge it lies outside of. The bin is kept
 * sorted by the point's position along that edge, found with BinarySearch. The bins are then
 * pruned to convex chains and spliced in after their corner, and GetLineLike covers the case where
 * only two distinct extremes remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Geometry;

namespace SyroVel.Core.Algorithms.ConvexHull
{
    internal static class ConvexHull2DAlgorithm
    {
        // epsilon:
        // For extremely fine topologies, where the points are
        // only separated by an incredibly small distance, arbitrary
        // floating-point inaccuracies can lead to incorrect culling
        // of the vertices.
        //
        // By specifying a threshold, we can affect whether or not
        // to consider points as identical, based on whether or not
        // their distance is within this epsilon.
        internal static List<TVertex>? Execute<TVertex>(IList<TVertex> coords, double epsilon) where TVertex : IVertex2D, new()
        {
            // Exactly two points come back as a new list in input order; zero or one point throws
            // ArgumentException.
            int nPoints;

            if ((nPoints = coords.Count) == 2)
                return coords.ToList();
            else if (nPoints < 2)
                throw new ArgumentException("Hull is composed of 3 or more vertices.");

            // Each index starts at −1 and each value at an infinity, so the first point sets all
            // eight; ties keep the earliest index because the comparisons are strict.
            double maxXVal = double.NegativeInfinity;
            int maxXIndex = -1;

            double maxYVal = double.NegativeInfinity;
            int maxYIndex = -1;

            double maxSumVal = double.NegativeInfinity;
            int maxSumIndex = -1;

            double maxDiffVal = double.NegativeInfinity;
            int maxDiffIndex = -1;

            double minXVal = double.PositiveInfinity;
            int minXIndex = -1;

            double minYVal = double.PositiveInfinity;
            int minYIndex = -1;

            double minSumVal = double.PositiveInfinity;
            int minSumIndex = -1;

            double minDiffVal = double.PositiveInfinity;
            int minDiffIndex = -1;

            for (int i = 0; i < nPoints; i++)
            {
                TVertex point = coords[i];

                double xVal = point.X;
                double yVal = point.Y;
                double sumVal = xVal + yVal;
                double diffVal = xVal - yVal;

                if (xVal < minXVal) { minXIndex = i; minXVal = xVal; }
                if (yVal < minYVal) { minYIndex = i; minYVal = yVal; }
                if (xVal > maxXVal) { maxXIndex = i; maxXVal = xVal; }
                if (yVal > maxYVal) { maxYIndex = i; maxYVal = yVal; }

                if (sumVal < minSumVal) { minSumIndex = i; minSumVal = sumVal; }
                if (diffVal < minDiffVal) { minDiffIndex = i; minDiffVal = diffVal; }
                if (sumVal > maxSumVal) { maxSumIndex = i; maxSumVal = sumVal; }
                if (diffVal > maxDiffVal) { maxDiffIndex = i; maxDiffVal = diffVal; }
            }

            // When every Y is equal, the bottom and top extremes are pointed at the leftmost point
            // so they merge with it in the duplicate pass below; the next test does the same with
            // the bottom point when every X is equal.
            if (minYVal == maxYVal)
                minYIndex = maxYIndex = minXIndex;

            if (minXVal == maxXVal)
                minXIndex = maxXIndex = minYIndex;

            // The eight candidates are listed going counterclockwise: left, lower left, bottom,
            // lower right, right, upper right, top, upper left.
            var polyCorners = new List<int>(new int[] { minXIndex, minSumIndex, minYIndex, maxDiffIndex, maxXIndex, maxSumIndex, maxYIndex, minDiffIndex });
            int cornerCount = 8;

            // Walks backwards so RemoveAt never shifts an entry not yet visited; each corner is
            // compared with the one after it in the ring, and the last with the first. For the
            // unit square (0,0), (1,0), (1,1), (0,1) the list [0,0,0,1,1,2,2,3] shrinks to
            // [0,1,2,3].
            for (int i = cornerCount - 1; i >= 0; i--)
            {
                int curIndex = polyCorners[i];
                int prevIndex = (i == cornerCount - 1) ? polyCorners[0] : polyCorners[i + 1];

                double xDiff = Math.Abs(coords[curIndex].X - coords[prevIndex].X);
                double yDiff = Math.Abs(coords[curIndex].Y - coords[prevIndex].Y);

                // A corner is dropped when it is the same index as its successor or lies within
                // epsilon of it in both X and Y.
                if (curIndex == prevIndex || (xDiff < epsilon && yDiff < epsilon))
                {
                    cornerCount--;

                    polyCorners.RemoveAt(i);
                }
            }

            // Ascending copy of the corner indices, used later to step past corners while coords
            // is scanned in order.
            var sortedCorners = polyCorners.ToArray().OrderBy(x => x).ToArray();

            var polyPoints = new List<TVertex>();

            // Only two distinct extremes means the points lie close to one segment. GetLineLike
            // adds the farthest point on each side; with none, the two ends are the whole hull,
            // otherwise the found points join the corners and cornerCount becomes three or four.
            if (cornerCount == 2)
            {
                polyPoints = GetLineLike(coords, nPoints, sortedCorners[0], sortedCorners[1], out var extraIndices);
                if (!extraIndices.Any())
                    return new List<TVertex>() { coords[sortedCorners[0]], coords[sortedCorners[1]] };

                extraIndices.Add(sortedCorners[0]);
                extraIndices.Add(sortedCorners[1]);

                sortedCorners = extraIndices.ToArray().OrderBy(x => x).ToArray();
                cornerCount = sortedCorners.Length;
            }
            else
            {
                // Keeps a corner only when it turns left by more than epsilon with its ring
                // neighbours, inserting kept points at the front so polyPoints ends in corner
                // order. Removals take effect at once, so the neighbour after a corner is always
                // one that was kept.
                for (int i = cornerCount - 1; i >= 0; i--)
                {
                    TVertex curPoint = coords[polyCorners[i]];
                    TVertex prevPoint = coords[(i == 0) ? polyCorners[cornerCount - 1] : polyCorners[i - 1]];
                    TVertex nextPoint = coords[(i == cornerCount - 1) ? polyCorners[0] : polyCorners[i + 1]];

                    // val is the cross product of (next − cur) and (prev − cur); e.g. prev (0,0),
                    // cur (1,0), next (1,1) gives 0·0 + 1·1 = 1, a convex counterclockwise turn,
                    // while collinear or reflex corners give zero or less.
                    double val = (nextPoint.X - curPoint.X) * (prevPoint.Y - curPoint.Y)
                               + (nextPoint.Y - curPoint.Y) * (curPoint.X - prevPoint.X);

                    if (val > epsilon)
                    {
                        polyPoints.Insert(0, curPoint);
                    }
                    else
                    {
                        cornerCount--;

                        polyCorners.RemoveAt(i);
                    }
                }
            }

            // The corners are unpacked into scalars: init and next are corners 0 and 1, and first
            // to sixth are corners 2 to 7.
            TVertex initPoint = polyPoints[0];

            double initX = initPoint.X;
            double initY = initPoint.Y;

            TVertex initNextPoint = polyPoints[1];

            double nextX = initNextPoint.X;
            double nextY = initNextPoint.Y;

            double firstX = 0;
            double firstY = 0;

            double secondX = 0;
            double secondY = 0;

            double thirdX = 0;
            double thirdY = 0;

            double fourthX = 0;
            double fourthY = 0;

            double fifthX = 0;
            double fifthY = 0;

            double sixthX = 0;
            double sixthY = 0;

            double seventhX = 0;
            double seventhY = 0;

            double eighthX = 0;
            double eighthY = 0;

            // distX/distY is the edge vector from corner 0 to corner 1; each later *Dist pair is
            // the edge from one corner to the following one.
            double distX = nextX - initX;
            double distY = nextY - initY;

            double firstDistX = 0;
            double firstDistY = 0;

            double secondDistX = 0;
            double secondDistY = 0;

            double thirdDistX = 0;
            double thirdDistY = 0;

            double fourthDistX = 0;
            double fourthDistY = 0;

            double fifthDistX = 0;
            double fifthDistY = 0;

            double sixthDistX = 0;
            double sixthDistY = 0;

            double seventhDistX = 0;
            double seventhDistY = 0;

            double eighthDistX = 0;
            double eighthDistY = 0;

            // Whichever corner is last gets an edge back to corner 0 that closes the ring; e.g.
            // with four corners c0..c3, secondDist is c3 − c2 and thirdDist is c0 − c3. Edge slots
            // past the last corner stay zero.
            if (cornerCount > 2)
            {
                TVertex firstVert = polyPoints[2];

                firstX = firstVert.X;
                firstY = firstVert.Y;

                firstDistX = firstX - nextX;
                firstDistY = firstY - nextY;

                if (cornerCount > 3)
                {
                    TVertex secondVert = polyPoints[3];

                    secondX = secondVert.X;
                    secondY = secondVert.Y;

                    secondDistX = secondX - firstX;
                    secondDistY = secondY - firstY;

                    if (cornerCount > 4)
                    {
                        TVertex thirdVert = polyPoints[4];

                        thirdX = thirdVert.X;
                        thirdY = thirdVert.Y;

                        thirdDistX = thirdX - secondX;
                        thirdDistY = thirdY - secondY;

                        if (cornerCount > 5)
                        {
                            TVertex fourthVert = polyPoints[5];

                            fourthX = fourthVert.X;
                            fourthY = fourthVert.Y;

                            fourthDistX = fourthX - thirdX;
                            fourthDistY = fourthY - thirdY;

                            if (cornerCount > 6)
                            {
                                TVertex fifthVert = polyPoints[6];

                                fifthX = fifthVert.X;
                                fifthY = fifthVert.Y;

                                fifthDistX = fifthX - fourthX;
                                fifthDistY = fifthY - fourthY;

                                if (cornerCount > 7)
                                {
                                    TVertex sixthVert = polyPoints[7];

                                    sixthX = sixthVert.X;
                                    sixthY = sixthVert.Y;

                                    sixthDistX = sixthX - fifthX;
                                    sixthDistY = sixthY - fifthY;

                                    seventhDistX = initX - sixthX;
                                    seventhDistY = initY - sixthY;
                                }
                                else
                                {
                                    sixthDistX = initX - fifthX;
                                    sixthDistY = initY - fifthY;
                                }
                            }
                            else
                            {
                                fifthDistX = initX - fourthX;
                                fifthDistY = initY - fourthY;
                            }
                        }
                        else
                        {
                            fourthDistX = initX - thirdX;
                            fourthDistY = initY - thirdY;
                        }
                    }
                    else
                    {
                        thirdDistX = initX - secondX;
                        thirdDistY = initY - secondY;
                    }
                }
                else
                {
                    secondDistX = initX - firstX;
                    secondDistY = initY - firstY;
                }
            }
            else
            {
                // With two corners the closing edge runs back from corner 1 to corner 0.
                firstDistX = initX - nextX;
                firstDistY = initY - nextY;
            }


            // One bin per edge, each with nPoints slots; pointsUsed counts the filled slots of
            // each bin.
            TVertex[][] polyPointsBins = new TVertex[cornerCount][];
            double[][] distanceValsBins = new double[cornerCount][];
            int[] pointsUsed = new int[cornerCount];

            for (int curCorner = 0; curCorner < cornerCount; curCorner++)
            {
                pointsUsed[curCorner] = 0;

                polyPointsBins[curCorner] = new TVertex[nPoints];
                distanceValsBins[curCorner] = new double[nPoints];
            }

            // nextIndex is the next corner index to pass over; the pointer moves forward each time
            // i reaches it while more sorted corners remain.
            int nextCorner = 0;
            int nextIndex = sortedCorners[nextCorner++];

            for (int i = 0; i < nPoints; i++)
            {
                if (nextCorner < sortedCorners.Length && i == nextIndex)
                {
                    // Skip corner points
                    nextIndex = sortedCorners[nextCorner++];

                    continue;
                }

                TVertex curPoint = coords[i];

                double xVal = curPoint.X;
                double yVal = curPoint.Y;

                // A point goes to the first edge it lies strictly outside of: the || chain stops
                // at the first AddToBin that returns true, and the cornerCount != k tests keep it
                // from touching bins past the last edge. Points inside every edge, and points
                // AddToBin rejects, fall through and are left out.
                if (ConvexHull2DAlgorithm.AddToBin(polyPointsBins[0], distanceValsBins[0], ref pointsUsed[0], curPoint, xVal, yVal, initX, initY, distX, distY, epsilon)
                    || ConvexHull2DAlgorithm.AddToBin(polyPointsBins[1], distanceValsBins[1], ref pointsUsed[1], curPoint, xVal, yVal, nextX, nextY, firstDistX, firstDistY, epsilon)
                    || ConvexHull2DAlgorithm.AddToBin(polyPointsBins[2], distanceValsBins[2], ref pointsUsed[2], curPoint, xVal, yVal, firstX, firstY, secondDistX, secondDistY, epsilon)
                    || (cornerCount != 3
                    && (ConvexHull2DAlgorithm.AddToBin(polyPointsBins[3], distanceValsBins[3], ref pointsUsed[3], curPoint, xVal, yVal, secondX, secondY, thirdDistX, thirdDistY, epsilon)
                    || (cornerCount != 4
                    && (ConvexHull2DAlgorithm.AddToBin(polyPointsBins[4], distanceValsBins[4], ref pointsUsed[4], curPoint, xVal, yVal, thirdX, thirdY, fourthDistX, fourthDistY, epsilon)
                    || (cornerCount != 5
                    && (ConvexHull2DAlgorithm.AddToBin(polyPointsBins[5], distanceValsBins[5], ref pointsUsed[5], curPoint, xVal, yVal, fourthX, fourthY, fifthDistX, fifthDistY, epsilon)
                    || (cornerCount != 6
                    && (ConvexHull2DAlgorithm.AddToBin(polyPointsBins[6], distanceValsBins[6], ref pointsUsed[6], curPoint, xVal, yVal, fifthX, fifthY, sixthDistX, sixthDistY, epsilon)
                    || (cornerCount != 7)
                    && ConvexHull2DAlgorithm.AddToBin(polyPointsBins[7], distanceValsBins[7], ref pointsUsed[7], curPoint, xVal, yVal, sixthX, sixthY, seventhDistX, seventhDistY, epsilon))))))))))
                { }
            }

            // Bins are spliced from the last corner down, so inserting after corner k never shifts
            // the positions of the corners before it.
            for (int curCorner = cornerCount - 1; curCorner >= 0; curCorner--)
            {
                int curPointsUsed = pointsUsed[curCorner];

                // A single outside point is simply inserted between its corner and the next.
                if (curPointsUsed == 1)
                {
                    polyPoints.Insert(curCorner + 1, polyPointsBins[curCorner][0]);
                }
                else if (curPointsUsed > 1)
                {
                    // For several points, the chain corner, bin points in projection order, next
                    // corner is built so its interior can be pruned; for the last edge the closing
                    // corner is corner 0.
                    var tempPointList = new List<TVertex>() { polyPoints[curCorner] };

                    for (int i = 0; i < curPointsUsed; i++)
                    {
                        tempPointList.Add(polyPointsBins[curCorner][i]);
                    }

                    if (curCorner == (cornerCount - 1))
                        tempPointList.Add(polyPoints[0]);
                    else
                        tempPointList.Add(polyPoints[curCorner + 1]);

                    int curTemp = curPointsUsed;

                    // Walks the chain backwards, removing any interior point that does not turn
                    // left by more than epsilon or sits within epsilon of the point before it.
                    // After a removal curTemp steps back only if it now points at the closing
                    // corner, so the point that moved into the slot is checked too.
                    while (curTemp > 0)
                    {
                        double distX1 = tempPointList[curTemp].X - tempPointList[curTemp - 1].X;
                        double distY1 = tempPointList[curTemp].Y - tempPointList[curTemp - 1].Y;

                        double distX2 = tempPointList[curTemp + 1].X - tempPointList[curTemp].X;
                        double distY2 = tempPointList[curTemp + 1].Y - tempPointList[curTemp].Y;

                        // The test is the cross product of (cur − prev) and (next − cur); e.g.
                        // corner (0,0), point (0.5, −1), next corner (1,0) gives 0.5·1 − (−1)·0.5
                        // = 1, so the point stays.
                        if ((distX1 * distY2 - distY1 * distX2) < epsilon || (Math.Abs(distX1) < epsilon && Math.Abs(distY1) < epsilon))
                        {
                            tempPointList.RemoveAt(curTemp);

                            if (curTemp == (tempPointList.Count - 1))
                                curTemp--;
                        }
                        else
                        {
                            curTemp--;
                        }
                    }

                    // Only the interior of tempPointList is inserted, from its end backwards at
                    // curCorner + 1, which leaves the points in chain order after the corner.
                    curTemp = tempPointList.Count - 2;

                    for (; curTemp > 0; curTemp--)
                    {
                        polyPoints.Insert(curCorner + 1, tempPointList[curTemp]);
                    }
                }
            }

            return polyPoints;
        }


        /// <summary>
        /// v is the cross product of the segment vector p0→p1 and pt − p0, positive left of the
        /// segment and negative right of it. The most negative and most positive points become
        /// extraIndices, and polyPoints is ordered p0, right point, p1, left point; e.g. p0 (0,0),
        /// p1 (1,0), (0.5, −1), (0.5, 1) runs counterclockwise.
        /// </summary>
        private static List<TVertex> GetLineLike<TVertex>(IList<TVertex> coords, int nPoints, int p0, int p1, out List<int> extraIndices) where TVertex : IVertex2D
        {
            extraIndices = new List<int>();

            double x0 = coords[p0].X;
            double y0 = coords[p0].Y;

            double dx = coords[p1].X - x0;
            double dy = coords[p1].Y - y0;

            // Points whose v lies within ±1e−10 count as on the line, whatever epsilon the caller
            // passed.
            double VxNeg = -0.0000000001;
            double VxPos = 0.0000000001;

            int VxNegIndex = -1;
            int VxPosIndex = -1;

            for (int i = 0; i < nPoints; i++)
            {
                if (i == p0 || i == p1) continue;

                TVertex pt = coords[i];

                double v = dx * (pt.Y - y0) + dy * (x0 - pt.X);

                if (v < VxNeg)
                {
                    VxNegIndex = i;
                    VxNeg = v;
                }

                if (v > VxPos)
                {
                    VxPosIndex = i;
                    VxPos = v;
                }
            }

            var polyPoints = new List<TVertex>() { coords[p0] };

            if (VxNegIndex != -1)
            {
                extraIndices.Add(VxNegIndex);
                polyPoints.Add(coords[VxNegIndex]);
            }

            polyPoints.Add(coords[p1]);

            if (VxPosIndex != -1)
            {
                extraIndices.Add(VxPosIndex);
                polyPoints.Add(coords[VxPosIndex]);
            }



            return polyPoints;
        }

        /// <summary>
        /// Tries to place newPoint in the bin of the edge that starts at (firstX, firstY) with
        /// vector (firstDistX, firstDistY). It returns false when the point is not beyond that edge
        /// or is rejected, so the caller moves on to the next edge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool AddToBin<TVertex>(TVertex[] storage, double[] distances, ref int pointsUsed, TVertex newPoint, double newX, double newY, double firstX, double firstY, double firstDistX, double firstDistY, double epsilon) where TVertex : IVertex2D
        {
            double dx0 = newX - firstX;
            double dy0 = newY - firstY;

            // d0 is the cross product of (p − start) and the edge vector, positive on the outer,
            // right-hand side of a counterclockwise edge; e.g. edge (0,0)→(1,0) and point (0.5,
            // −1) give 0.5·0 − (−1)·1 = 1.
            double d0 = dx0 * firstDistY - dy0 * firstDistX;

            if (d0 <= epsilon)
                return false;

            // d1 is the dot product of (p − start) with the edge, the point's position along it,
            // and serves as the bin's sort key.
            double d1 = firstDistX * dx0 + firstDistY * dy0;

            int insertionIndex = ConvexHull2DAlgorithm.BinarySearch(distances, pointsUsed, d1);

            // A point with the same key as a stored one replaces it only if it lies farther out;
            // either way the call reports the point as placed.
            if (insertionIndex >= 0)
            {
                TVertex foundPoint = storage[insertionIndex];

                double dx1 = foundPoint.X - firstX;
                double dy1 = foundPoint.Y - firstY;
                double d2 = dx1 * firstDistY - dy1 * firstDistX;

                if (d0 > d2)
                {
                    storage[insertionIndex] = newPoint;
                }
            }
            else
            {
                insertionIndex = ~insertionIndex;

                // Insertion at the front shifts the whole bin right by one slot, using the bin's
                // spare capacity.
                if (insertionIndex == 0)
                {
                    for (int i = pointsUsed; i > insertionIndex; i--)
                    {
                        distances[i] = distances[i - 1];
                        storage[i] = storage[i - 1];
                    }

                    distances[insertionIndex] = d1;
                    storage[insertionIndex] = newPoint;

                    pointsUsed++;
                }
                else if (insertionIndex < pointsUsed)
                {
                    // In the middle, the point is kept only if left neighbour, new point and right
                    // neighbour turn left by more than epsilon and it is not within epsilon of the
                    // left neighbour; otherwise the bin is left unchanged.
                    var leftSidePoint = storage[insertionIndex - 1];
                    var rightSidePoint = storage[insertionIndex];

                    double leftSideDistX = newX - leftSidePoint.X;
                    double leftSideDistY = newY - leftSidePoint.Y;

                    double rightSideDistX = rightSidePoint.X - newX;
                    double rightSideDistY = rightSidePoint.Y - newY;

                    if ((leftSideDistX * rightSideDistY - leftSideDistY * rightSideDistX) < epsilon
                        || (Math.Abs(leftSideDistX) < epsilon && Math.Abs(leftSideDistY) < epsilon))
                        return false;

                    for (int i = pointsUsed; i > insertionIndex; i--)
                    {
                        distances[i] = distances[i - 1];
                        storage[i] = storage[i - 1];
                    }

                    distances[insertionIndex] = d1;
                    storage[insertionIndex] = newPoint;

                    pointsUsed++;
                }
                else
                {
                    // A key larger than every stored one is appended at the end.
                    distances[insertionIndex] = d1;
                    storage[insertionIndex] = newPoint;

                    pointsUsed++;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches the first size entries of the ascending distances array. It returns the index
        /// of an exact match or, as Array.BinarySearch does, the bitwise complement of the
        /// insertion point; e.g. [1, 3, 5] with key 4 ends with lb = 2 and returns ~2 = −3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int BinarySearch(double[] distances, int size, double key)
        {
            int lb = 0;
            int ub = size - 1;

            while (lb <= ub)
            {
                int mid = lb + ((ub - lb) >> 1);
                double testKey = distances[mid];

                if (testKey == key)
                    return mid;

                if (testKey < key)
                    lb = mid + 1;
                else
                    ub = mid - 1;
            }

            return ~lb;
        }
    }
}
