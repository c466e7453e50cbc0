/*
 * Bindable model of one alignment, identified by name, that carries the sample line groups listed
 * under it. Both properties raise change notifications through the base model when assigned.
 * StationCtrlSettingsM reads the first entry of SampleLineGroupColl when it builds its default
 * choice.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.StationCtrl
{
    public class AlignmentM : BaseM, IFilterItem
    {
        private string name;
        public string Name
        {
            get => name;
            set
            {
                SetProperty(ref name, value);
                OnPropertyChanged(nameof(Name));
            }
        }
        private ObservableCollection<StationCtrlSampleLineGroupM> sampleLineGroupColl;
        public ObservableCollection<StationCtrlSampleLineGroupM> SampleLineGroupColl
        {
            get => sampleLineGroupColl;
            set
            {
                SetProperty(ref sampleLineGroupColl, value);
                OnPropertyChanged(nameof(SampleLineGroupColl));
            }
        }
        public AlignmentM() { }
        /// <summary>
        /// Keeps the passed collection reference and writes the fields directly, so construction
        /// raises no notifications. The parameterless form leaves both the name and the group list
        /// null.
        /// </summary>
        public AlignmentM(string name, ObservableCollection<StationCtrlSampleLineGroupM> sampleLineGroupColl)
        {
            this.name = name;
            this.sampleLineGroupColl = sampleLineGroupColl;
        }
    }
}
