/*
 * Holds the choice lists for the station control tool: the alignments, each with its own sample
 * line groups, and a map from string keys to string lists.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.AnnotateSurfaceBoundariesPoints;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.StationCtrl
{
    public class StationCtrlCollectionsM : BaseM
    {
        /// <summary>
        /// Starts null until assigned. StationCtrlSettingsM.GetDefaults reads it, so it must be set
        /// before defaults are built.
        /// </summary>
        private ObservableCollection<AlignmentM> alignmentColl;

        public ObservableCollection<AlignmentM> AlignmentColl
        {
            get => alignmentColl;
            set
            {
                SetProperty(ref alignmentColl, value);
                OnPropertyChanged(nameof(AlignmentColl));
            }
        }

        /// <summary>
        /// Unlike AlignmentColl, it starts as an empty dictionary, so entries can be added without
        /// assigning it first.
        /// </summary>
        private Dictionary<string, List<string>> dataColl = new();

        public Dictionary<string, List<string>> DataColl
        {
            get => dataColl;
            set
            {
                SetProperty(ref dataColl, value);
                OnPropertyChanged(nameof(DataColl));
            }
        }
    }
}
