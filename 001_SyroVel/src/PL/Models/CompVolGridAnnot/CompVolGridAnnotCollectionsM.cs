/*
 * Holds the two bindable collections for the volume grid annotation screen: a list of surface
 * models and a list of statistic strings.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.CompVolGridAnnot;

public class CompVolGridAnnotCollectionsM : BaseM {

    #region [Properties]

    #region [Collection]

    private ObservableCollection<SurfaceM> _TINVolumeColl;
    public ObservableCollection<SurfaceM> TINVolumeColl {
        get { return _TINVolumeColl; }
        set {
            SetProperty(ref _TINVolumeColl, value, nameof(TINVolumeColl));
            OnPropertyChanged(nameof(TINVolumeColl));
        }
    }


    /// <summary>
    /// Starts as an empty collection, while TINVolumeColl stays null until it is assigned.
    /// </summary>
    private ObservableCollection<string> _SurfaceStaticsticColl = new ObservableCollection<string>();
    public ObservableCollection<string> SurfaceStaticsticColl {
        get { return _SurfaceStaticsticColl; }
        set {
            // This is a reference comparison, so Notify runs only when a different collection
            // instance is assigned, not when items are added or removed.
            if(_SurfaceStaticsticColl != value) {
                _SurfaceStaticsticColl = value;
                Notify(nameof(SurfaceStaticsticColl));
            }
        }
    }
    #endregion

    #endregion

}
