/*
 * Holds a single plain scale value for cross-section labels, with no change notification.
 */
using SyroVel.Core.MVVM;

namespace SyroVel.PL.Models.CrossSectionLabels;

public class CrossSectionLabelsM : BaseM {

    #region [Properties]

    private double _Scale;
    public double Scale {
        get { return _Scale; }
        set { _Scale = value; }
    }

    #endregion
}
