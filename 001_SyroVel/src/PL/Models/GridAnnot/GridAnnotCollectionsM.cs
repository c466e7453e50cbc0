/*
 * Wraps the list of surfaces offered for grid annotation. Replacing the whole collection calls
 * OnPropertyChanged; adding or removing items is reported by the ObservableCollection itself.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.GridAnnot
{
    public class GridAnnotCollectionsM : BaseM
    {
        private ObservableCollection<GridAnnotSurfaceM> _gridVolumeSurfaceColl;
        public ObservableCollection<GridAnnotSurfaceM> GridVolumeSurfaceColl
        {
            get => _gridVolumeSurfaceColl;
            set
            {
                _gridVolumeSurfaceColl = value;
                OnPropertyChanged(nameof(GridVolumeSurfaceColl));
            }
        }

        public GridAnnotCollectionsM()
        {

        }
    }
}
