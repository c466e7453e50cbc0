/*
 * Holds the list of road slope calculation entries that RoadSlopeCalcSettingsM.GetDefaults reads.
 * The collection stays null until it is assigned.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RoadSlopeCalc;

public class RoadSlopeCalcCollectionsM:BaseM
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
}
