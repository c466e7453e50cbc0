/*
 * Names one alignment as a bindable filter item for point rotation. The constructor that takes a
 * name assigns the field directly, without raising a change notification.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.RotatePointsByAlignment;

public class RotateAlignment : BaseM, IFilterItem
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

    public RotateAlignment()
    {

    }

    public RotateAlignment(string name)
    {
        _name = name;
    }
    #endregion
}
