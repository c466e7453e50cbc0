/*
 * Holds the observable list of SurfFromDisRegM items that SurfFromDisRegSettingsM.GetDefaults
 * reads; the list stays null after construction because the empty constructor never assigns it.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace SyroVel.PL.Models.SurfFromDisReg
{
    public class SurfFromDisRegCollectionsM : BaseM
    {

        private ObservableCollection<SurfFromDisRegM> _SurfFromDisRegColl;
        public ObservableCollection<SurfFromDisRegM> SurfFromDisRegColl
        {
            get { return _SurfFromDisRegColl; }
            set { SetProperty(ref _SurfFromDisRegColl, value); OnPropertyChanged(nameof(SurfFromDisRegColl)); }
        }

        public SurfFromDisRegCollectionsM()
        {
        }

    }
}
