/*
 * Holds the data shared by the export dialog: the surfaces to choose from and the base name the
 * export files are built on. ExportDisAndRegSettingsM.GetDefaults reads both members to build its
 * defaults. Each setter calls OnPropertyChanged after storing the value.
 */
using SyroVel.Core.MVVM;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.ExportDisAndReg
{
    public class ExportDisAndRegCollectionsM : BaseM
    {
        private ObservableCollection<SurfaceM> _surfaceColl;
        public ObservableCollection<SurfaceM> SurfaceColl
        {
            get => _surfaceColl;
            set
            {
                _surfaceColl = value;
                OnPropertyChanged(nameof(SurfaceColl));
            }
        }

        private string _curExportFullName;
        public string CurExportFullName
        {
            get => _curExportFullName;
            set
            {
                _curExportFullName = value;
                OnPropertyChanged(nameof(CurExportFullName));
            }
        }

        public ExportDisAndRegCollectionsM()
        {

        }
    }
}
