/*
 * Holds the current choices for the station control tool: one alignment and one of its sample line
 * groups. GetDefaults builds a starting selection from a StationCtrlCollectionsM.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using System.Linq;

namespace SyroVel.PL.Models.StationCtrl
{
    public class StationCtrlSettingsM : BaseM
    {
        private AlignmentM selectedAlignment;
        public AlignmentM SelectedAlignment
        {
            get => selectedAlignment;
            set
            {
                SetProperty(ref selectedAlignment, value);
                OnPropertyChanged(nameof(SelectedAlignment));
            }
        }

        private StationCtrlSampleLineGroupM selectedSampleLineGroup;
        public StationCtrlSampleLineGroupM SelectedSampleLineGroup
        {
            get => selectedSampleLineGroup;
            set
            {
                SetProperty(ref selectedSampleLineGroup, value);
                OnPropertyChanged(nameof(SelectedSampleLineGroup));
            }
        }
        /// <summary>
        /// Picks the first alignment and that alignment's first sample line group. Example:
        /// alignments A (groups G1, G2) and B give A and G1. With no alignments, both choices stay
        /// null. AlignmentColl must be set, and so must the first alignment's SampleLineGroupColl.
        /// </summary>
        public static StationCtrlSettingsM GetDefaults(StationCtrlCollectionsM StationCtrlColls)
        {
            var stationCtrlSettings = new StationCtrlSettingsM();
            stationCtrlSettings.SelectedAlignment = StationCtrlColls.AlignmentColl.FirstOrDefault();
            // The Count check stops the group lookup from dereferencing the null that
            // FirstOrDefault returns for an empty list.
            if(StationCtrlColls.AlignmentColl.Count > 0)
            {
                stationCtrlSettings.SelectedSampleLineGroup = StationCtrlColls.AlignmentColl.FirstOrDefault().SampleLineGroupColl.FirstOrDefault();
            }
            return stationCtrlSettings;
        }
    }
}
