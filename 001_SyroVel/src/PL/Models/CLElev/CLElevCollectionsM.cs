/*
 * Holds the list of alignment and profile rows that the centre line elevations dialog binds to;
 * replacing the whole collection raises a property change.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.CLElev
{
    /// <summary>The drawing's alignments with their profiles, one row per profile.</summary>
    public class CLElevCollectionsM : BaseM
    {
        private ObservableCollection<CLElevProfileM> _axisAndProfileColl = [];
        public ObservableCollection<CLElevProfileM> AxisAndProfileColl
        {
            get => _axisAndProfileColl;
            set { SetProperty(ref _axisAndProfileColl, value); OnPropertyChanged(nameof(AxisAndProfileColl)); }
        }
    }
}
