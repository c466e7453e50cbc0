/*
 * Holds the names the compare dialog offers and the rows of the last comparison.
 * PointsVSSurfaceCompareSettingsM takes its defaults from the first name of each list and matches
 * saved names against them.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.PointsVSSurfaceCompare
{
    /// <summary>The drawing's point groups, alignments and surfaces by name, and the compared points.</summary>
    public class PointsVSSurfaceCompareCollectionsM : BaseM
    {
        public ObservableCollection<string> PointGroupColl { get; set; } = [];
        public ObservableCollection<string> AlignmentColl { get; set; } = [];
        public ObservableCollection<string> SurfaceColl { get; set; } = [];

        /// <summary>
        /// Only this list raises a change notice when replaced; the three name lists are plain
        /// auto-properties.
        /// </summary>
        private ObservableCollection<PointsVSSurfaceCompareM> _pointsVSSurfaceCompareColl = [];
        public ObservableCollection<PointsVSSurfaceCompareM> PointsVSSurfaceCompareColl
        {
            get => _pointsVSSurfaceCompareColl;
            set { SetProperty(ref _pointsVSSurfaceCompareColl, value); OnPropertyChanged(nameof(PointsVSSurfaceCompareColl)); }
        }
    }
}
