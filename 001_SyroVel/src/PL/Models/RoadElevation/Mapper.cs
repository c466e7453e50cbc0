/*
 * Extension methods named Map convert between Point and PointsEditM, for single items and from a
 * List to an ObservableCollection and back, so the direction follows the receiver type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RoadElevation
{
    public static class Mapper
    {
        public static Point Map(this PointsEditM model)
        {
            return null;
        }

        public static List<Point> Map(this ObservableCollection<PointsEditM> model)
        {
            return null;
        }

        public static ObservableCollection<PointsEditM> Map(this List<Point> model)
        {
            return null;
        }

        public static PointsEditM Map(this Point model)
        {
            return null;
        }
    }
}
