/*
 * Holds the choices of the grid volume report dialog. These are the grid volume surfaces and
 * statistics lines it lists, the layer the annotation goes to, whether earlier annotation is
 * erased, and which of the design, existing and difference values get brackets.
 */
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.Common;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.GridAnnot
{
    /// <summary>
    /// Settings of the grid volume report: the grid volume surfaces found, the statistics of the
    /// selected one, the annotation layer, erasing of earlier annotation and the brackets around the
    /// design, existing and difference values.
    /// </summary>
    public class GridAnnotSettingsM : BaseM
    {
        /// <summary>
        /// Both lists start empty.
        /// </summary>
        private ObservableCollection<SurfaceM> _gridVolumeSurfaceColl = [];
        public ObservableCollection<SurfaceM> GridVolumeSurfaceColl { get => _gridVolumeSurfaceColl; set { SetProperty(ref _gridVolumeSurfaceColl, value); OnPropertyChanged(nameof(GridVolumeSurfaceColl)); } }

        private ObservableCollection<string> _gridStaticsticColl = [];
        public ObservableCollection<string> GridStaticsticColl { get => _gridStaticsticColl; set { SetProperty(ref _gridStaticsticColl, value); OnPropertyChanged(nameof(GridStaticsticColl)); } }

        private string _gridAnnotationLayer = "";
        public string GridAnnotationLayer { get => _gridAnnotationLayer; set { SetProperty(ref _gridAnnotationLayer, value); OnPropertyChanged(nameof(GridAnnotationLayer)); } }

        private bool _isErasePreviousAnnotation;
        public bool IsErasePreviousAnnotation { get => _isErasePreviousAnnotation; set { SetProperty(ref _isErasePreviousAnnotation, value); OnPropertyChanged(nameof(IsErasePreviousAnnotation)); } }

        private bool _isBracketsDesign;
        public bool IsBracketsDesign { get => _isBracketsDesign; set { SetProperty(ref _isBracketsDesign, value); OnPropertyChanged(nameof(IsBracketsDesign)); } }

        private bool _isBracketsDifference;
        public bool IsBracketsDifference { get => _isBracketsDifference; set { SetProperty(ref _isBracketsDifference, value); OnPropertyChanged(nameof(IsBracketsDifference)); } }

        private bool _isBracketsExisting;
        public bool IsBracketsExisting { get => _isBracketsExisting; set { SetProperty(ref _isBracketsExisting, value); OnPropertyChanged(nameof(IsBracketsExisting)); } }

        /// <summary>
        /// Defaults put annotation on CIV-SETT-HR-TEXT, erase earlier annotation and bracket only
        /// the difference values. Design and existing values stay without brackets, and both lists
        /// stay empty.
        /// </summary>
        public static GridAnnotSettingsM GetDefaults()
        {
            return new GridAnnotSettingsM
            {
                GridAnnotationLayer = "CIV-SETT-HR-TEXT",
                IsErasePreviousAnnotation = true,
                IsBracketsDifference = true
            };
        }
    }
}
