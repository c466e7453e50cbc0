/*
 * Holds the layer list and the polyline name list that the axis conversion screen binds to; both
 * stay null until they are assigned.
 */
using SyroVel.Core.MVVM;

using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.ConvertAxis;

public class ConvertToAxisCollectionsM : BaseM {

    #region [Properties]

    /// <summary>
    /// ConvertToAxisSettingsM.GetDefaults reads this collection, so it must be assigned before the
    /// defaults are built.
    /// </summary>
    private ObservableCollection<LayerM> _LayerColl;
    public ObservableCollection<LayerM> LayerColl {
        get { return _LayerColl; }
        set {
            SetProperty(ref _LayerColl, value, nameof(LayerColl));
            OnPropertyChanged(nameof(LayerColl));
        }
    }


    private ObservableCollection<string> _PolylinesColl;
    public ObservableCollection<string> PolylinesColl {
        get { return _PolylinesColl; }
        set {
            SetProperty(ref _PolylinesColl, value, nameof(PolylinesColl));
            OnPropertyChanged(nameof(PolylinesColl));
        }
    }

    #endregion
}
