/*
 * Describes one road slope calculation entry as a bindable filter item with a name, a profile
 * name, a selection flag and a delete-previous flag.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.Models.RoadSlopeCalc;

public class RoadSlopeCalcM : BaseM, IFilterItem
{
    #region private members
    private bool _isSelected;
    private string _name;
    private string _profileName;
    private bool _isDeletePrev;
    #endregion

    #region public members
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
            OnPropertyChanged(nameof(IsSelected));
        }
    }
    public string Name
    {
        get => _name;
        set
        {
            SetProperty(ref _name, value);
            OnPropertyChanged(nameof(Name));
        }
    }
    public string ProfileName
    {
        get => _profileName;
        set
        {
            SetProperty(ref _profileName, value);
            OnPropertyChanged(nameof(ProfileName));
        }
    }
    public bool IsDeletePrev
    {
        get => _isDeletePrev;
        set
        {
            SetProperty(ref _isDeletePrev, value);
            OnPropertyChanged(nameof(IsDeletePrev));
        }
    }
    #endregion

    #region constructors
    /// <summary>
    /// Leaves both strings null and both flags false.
    /// </summary>
    public RoadSlopeCalcM()
    {

    }
    /// <summary>
    /// Writes the backing fields directly, so no change notifications are raised while the object
    /// is built. Both flags are optional and default to false, so new RoadSlopeCalcM("A", "P")
    /// creates an entry that is neither selected nor marked for deletion.
    /// </summary>
    public RoadSlopeCalcM(string name, string profileName, bool isSelected = false, bool isDeletePrev = false)
    {
        _name = name;
        _profileName = profileName;
        _isSelected = isSelected;
        _isDeletePrev = isDeletePrev;
    }
    #endregion

}
