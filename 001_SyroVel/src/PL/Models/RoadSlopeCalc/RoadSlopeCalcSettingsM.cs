/*
 * Wraps the collection of road slope entries used as settings. GetDefaults builds an instance from
 * the loaded collections and preselects the first entry.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyroVel.PL.Models.RoadSlopeCalc;

public class RoadSlopeCalcSettingsM:BaseM
{
    #region private members
    private ObservableCollection<RoadSlopeCalcM> _roadSlopeCalcColl;
    #endregion

    #region public members
    public ObservableCollection<RoadSlopeCalcM> RoadSlopeCalcColl
    {
        get => _roadSlopeCalcColl;
        set
        {
            SetProperty(ref _roadSlopeCalcColl, value);
            OnPropertyChanged(nameof(RoadSlopeCalcColl));
        }
    }
    #endregion
    #region constructors
    public RoadSlopeCalcSettingsM()
    {
        
    }
    public RoadSlopeCalcSettingsM(ObservableCollection <RoadSlopeCalcM> roadSlopeCalcColl)
    {
        _roadSlopeCalcColl= roadSlopeCalcColl;
    }

    #endregion
    /// <summary>
    /// When the input and its list are non-null and the list has items, the same collection
    /// instance is reused rather than copied, and its first entry is marked selected. With three
    /// entries, the first gets IsSelected true and the other two are left as they were. In every
    /// other case the result holds a new empty collection.
    /// </summary>
    public static RoadSlopeCalcSettingsM GetDefaults(RoadSlopeCalcCollectionsM RoadSlopeCalcColls)
    {
        var defaultRange= new ObservableCollection<RoadSlopeCalcM>();
        if(RoadSlopeCalcColls!=null && RoadSlopeCalcColls.RoadSlopeCalcColl!=null && RoadSlopeCalcColls.RoadSlopeCalcColl.Any())
        {
            defaultRange = RoadSlopeCalcColls.RoadSlopeCalcColl;
            defaultRange.First().IsSelected = true;
        }
        // The object initializer sets the private field directly, so no change notification is
        // raised.
        return new RoadSlopeCalcSettingsM { _roadSlopeCalcColl= defaultRange };
    }
}
