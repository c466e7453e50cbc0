/*
 * Names one point group as a bindable filter item. The constructor that takes a name sets the
 * field directly, without raising a change notification.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.RotatePointsByAlignment;

public class PointGroupM : BaseM, IFilterItem
{
    #region private members
    private string _name;
    #endregion
    #region public members
    public string Name
    {
        get => _name;
        set
        {
            SetProperty(ref _name, value);
            OnPropertyChanged(nameof(Name));
        }
    }
    #endregion
    #region constructors
    public PointGroupM()
    {

    }

    public PointGroupM(string name)
    {
        _name = name;
    }
    #endregion
}
