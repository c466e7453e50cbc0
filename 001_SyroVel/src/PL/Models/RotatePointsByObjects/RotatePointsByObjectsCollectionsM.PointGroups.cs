/*
 * Adds a bindable point group collection to the partial RotatePointsByObjectsCollectionsM class.
 * It starts empty, so name lookups and FirstOrDefault over it work before any groups are loaded.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.RotatePointsByAlignment;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RotatePointsByObjects;

public partial class RotatePointsByObjectsCollectionsM : BaseM
{
    #region private members

    private ObservableCollection<PointGroupM> _pointGroupColl = new();
    #endregion
    #region public members

    public ObservableCollection<PointGroupM> PointGroupColl
    {
        get => _pointGroupColl;
        set
        {
            SetProperty(ref _pointGroupColl, value);
            OnPropertyChanged(nameof(PointGroupColl));
        }
    }
    #endregion
}
