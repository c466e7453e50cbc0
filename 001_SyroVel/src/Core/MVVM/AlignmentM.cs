/*
 * Model of one alignment for filterable lists: it carries the drawing object id, a name and the
 * sample line groups, with one of them selected. Each setter stores through SetProperty and then
 * raises the change again through the OnPropertyChanged declared in BaseM, so listeners of either
 * event hear it.
 */
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.DatabaseServices;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.RoadElevation;

namespace SyroVel.Core.MVVM
{
    public class AlignmentM : BaseM, IFilterItem
    {
        private ObjectId _autocadId;

        public ObjectId AutocadId {
            get => _autocadId;
            set {
                SetProperty(ref _autocadId, value);
                OnPropertyChanged(nameof(AutocadId));
            }
        }


        private string? _name;

        public string? Name {
            get => _name;
            set {
                SetProperty(ref _name, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        private SampleLineGroupM? _selectedSampleLineGroupModel;

        public SampleLineGroupM? SelectedSampleLineGroupModel {
            get {
                // With nothing chosen, the first group is picked lazily and kept; for example,
                // three groups give the first one, and an empty or null collection returns null.
                // The field is written directly, so no change notice fires.
                if (_selectedSampleLineGroupModel == null && SampleLineGroupColl != null && SampleLineGroupColl.Count > 0) {
                    _selectedSampleLineGroupModel = SampleLineGroupColl[0];
                }

                return _selectedSampleLineGroupModel;
            }
            set {
                SetProperty(ref _selectedSampleLineGroupModel, value);
                OnPropertyChanged(nameof(SelectedSampleLineGroupModel));
            }
        }


        private ObservableCollection<SampleLineGroupM> _sampleLineGroupColl = [];

        public ObservableCollection<SampleLineGroupM>? SampleLineGroupColl {
            get => _sampleLineGroupColl;
            set {
                SetProperty(ref _sampleLineGroupColl, value);
                OnPropertyChanged(nameof(SampleLineGroupColl));
            }
        }

        public AlignmentM() { }

        public AlignmentM(string? alignmentName): this() {
            Name = alignmentName;
        }
    }
}
