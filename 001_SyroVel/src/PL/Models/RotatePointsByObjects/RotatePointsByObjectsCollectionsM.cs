using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.RotatePointsByObjects
{
    /// <summary>
    /// Point group choices for the rotate points tool. PointGroupColl stays null until it is
    /// assigned.
    /// </summary>
    public class RotatePointsByObjectsCollectionsM : BaseM
    {
        private ObservableCollection<PointGroupM> pointGroupColl;
        public ObservableCollection<PointGroupM> PointGroupColl
        {
            get => pointGroupColl;
            set
            {
                SetProperty(ref pointGroupColl, value);
                OnPropertyChanged(nameof(PointGroupColl));
            }
        }


    }
}
