/*
 * Wraps a List of RoadElevation Point entries, each holding a code, an offset and four int values,
 * in a BaseM model.
 */
using SyroVel.Core.MVVM;
using System.Collections.Generic;

namespace SyroVel.PL.Models.RoadElevation
{
    public class CorridorPoints : BaseM
    {
        private List<Point> _points;

        public List<Point> Points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = value;
            }
        }

        public CorridorPoints()
        {
        }
    }
}
