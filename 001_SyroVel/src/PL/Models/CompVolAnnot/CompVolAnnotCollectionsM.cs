using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;

using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.CompVolAnnot
{
    /// <summary>
    /// Acts as a persistent data container for the available resources in the environment,
    /// specifically serving as a filtered collection of geometric surfaces that are materialized as TIN.
    /// </summary>
    public class CompVolAnnotCollectionsM : BaseM
    {
        /// <summary>
        /// Starts as null. CompVolAnnotSettingsM.GetDefaults calls FirstOrDefault on it, so it has
        /// to be assigned first, or LINQ throws ArgumentNullException.
        /// </summary>
        ObservableCollection<SurfaceM> _tinVolumeColl;

        /// <summary>
        /// Gets or sets the collection of surfaces that have been identified as TIN volumes.
        /// </summary>
        /// <value>
        /// An <see cref="ObservableCollection{T}"/> of <see cref="SurfaceM"/> objects available for volume analysis.
        /// </value>
        public ObservableCollection<SurfaceM> TINVolumeColl
        {
            get { return _tinVolumeColl; }
            set
            {
                SetProperty(ref _tinVolumeColl, value, nameof(TINVolumeColl));
                OnPropertyChanged(nameof(TINVolumeColl));
            }
        }

        public ObservableCollection<string> SurfaceStaticsticColl
        {
            get => _surfaceStaticsticColl; set
            {
                // Only a new instance raises this notice. Adding or removing items is reported
                // through the collection's own CollectionChanged event.
                if (_surfaceStaticsticColl != value) { _surfaceStaticsticColl = value; Notify(nameof(SurfaceStaticsticColl)); }
            }
        }
        ObservableCollection<string> _surfaceStaticsticColl = new ObservableCollection<string>();
    }
}
