/*
 * Supplies the choice lists for surface point annotation: surfaces, alignments and annotation
 * angles. Only the angle list is filled here. The surface and alignment lists stay null until a
 * caller assigns them, and assigning them raises a change notification for binding.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.SurfacePointsAnnotation
{
    public class SurfacePointsAnnotationCollectionsM : BaseM
    {

        private ObservableCollection<SurfacePointsAnnotationM> _SurfaceColl;
        public ObservableCollection<SurfacePointsAnnotationM> SurfaceColl
        {
            get { return _SurfaceColl; }
            set { SetProperty(ref _SurfaceColl, value); OnPropertyChanged(nameof(SurfaceColl)); }
        }

        private ObservableCollection<AlignmentM> _AlignmentColl;
        public ObservableCollection<AlignmentM> AlignmentColl
        {
            get { return _AlignmentColl; }
            set { SetProperty(ref _AlignmentColl, value); OnPropertyChanged(nameof(AlignmentColl)); }
        }

        private ObservableCollection<string> _AnnotationAngleColl;
        public ObservableCollection<string> AnnotationAngleColl
        {
            get { return _AnnotationAngleColl; }
            set { SetProperty(ref _AnnotationAngleColl, value); OnPropertyChanged(nameof(AnnotationAngleColl)); }
        }

        public SurfacePointsAnnotationCollectionsM()
        {
            InitModel();
        }

        private void InitModel()
        {
            // Written to the backing field during construction, so no change is raised. The angles
            // are kept as strings, so consumers must parse them to get numbers.
            this._AnnotationAngleColl = new ObservableCollection<string>()
            {
                "0", "45", "90", "135", "180", "225", "270", "315", "335"
            };
        }

    }
}
