/*
 * Wraps a plain list of PointM values; its setter only assigns the field and raises no change
 * notification.
 */
using SyroVel.Core.MVVM;
using System.Collections.Generic;

namespace SyroVel.PL.Models.RoadElevation;

public class CorridorPointsM:BaseM
{
    #region private members
    private List<PointM> _points;
    #endregion
    #region public members
    public List<PointM> Points
    {
        get => _points;
        set { _points = value; }
    }
    #endregion
}
