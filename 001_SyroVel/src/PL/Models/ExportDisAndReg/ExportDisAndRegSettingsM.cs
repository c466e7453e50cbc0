/*
 * Holds which REG, DIS and BOU files to write and where, along with the surfaces they are built
 * from. GetDefaults builds an instance from ExportDisAndRegCollectionsM, sharing its surface
 * collection and deriving each path from the current export name. Setting a file flag to true
 * opens a save dialog for that file only when its path is empty and SetAutomaticOpen has already
 * been called. Call order therefore matters: defaults or loaded settings are filled in first, and
 * SetAutomaticOpen then turns the prompts on.
 */
using SyroVel.Core.MVVM;
using SyroVel.Services;
using System.Collections.ObjectModel;

namespace SyroVel.PL.Models.ExportDisAndReg
{
    public class ExportDisAndRegSettingsM : BaseM
    {

        private ObservableCollection<SurfaceM> _surfaceColl;
        private bool _isRegFile;
        private bool _isDisFile;
        private bool _isBouFile;
        private string _regFilePath;
        private string _disFilePath;
        private string _bouFilePath;
        public ObservableCollection<SurfaceM> SurfaceColl
        {
            get => _surfaceColl;
            set
            {
                _surfaceColl = value;
                OnPropertyChanged(nameof(SurfaceColl));
            }
        }
        public bool IsRegFile
        {
            get => _isRegFile;
            set
            {
                _isRegFile = value;
                OnPropertyChanged(nameof(IsRegFile));

                // Example: after SetAutomaticOpen, with RegFilePath null, setting IsRegFile to
                // true shows a save dialog filtered to *.reg and stores its result as RegFilePath.
                // Setting it to false, or setting it while a path is already present, shows
                // nothing.
                if (value && string.IsNullOrEmpty(RegFilePath) && _isAutomaticOpen)
                    RegFilePath = App.GetService<IDialogService>().SaveFileDialogByPath(new() { "Reg Files(*.reg)|*.reg" }, "");
            }
        }
        public bool IsDisFile
        {
            get => _isDisFile;
            set
            {
                _isDisFile = value;
                OnPropertyChanged(nameof(IsDisFile));

                // Same rule as IsRegFile, but with the *.dis filter and DisFilePath.
                if (value && string.IsNullOrEmpty(DisFilePath) && _isAutomaticOpen)
                    DisFilePath = App.GetService<IDialogService>().SaveFileDialogByPath(new() { "Dis Files(*.dis)|*.dis" }, "");
            }
        }
        public bool IsBouFile
        {
            get => _isBouFile;
            set
            {
                _isBouFile = value;
                OnPropertyChanged(nameof(IsBouFile));

                if (value && string.IsNullOrEmpty(BouFilePath) && _isAutomaticOpen)
                    BouFilePath = App.GetService<IDialogService>().SaveFileDialogByPath(new() { "Bou Files(*.bou)|*.bou" }, "");
            }
        }

        public string RegFilePath
        {
            get => _regFilePath;
            set
            {
                _regFilePath = value;
                OnPropertyChanged(nameof(RegFilePath));
            }
        }

        public string DisFilePath
        {
            get => _disFilePath;
            set
            {
                _disFilePath = value;
                OnPropertyChanged(nameof(DisFilePath));
            }
        }

        public string BouFilePath
        {
            get => _bouFilePath;
            set
            {
                _bouFilePath = value;
                OnPropertyChanged(nameof(BouFilePath));
            }
        }

        public static ExportDisAndRegSettingsM GetDefaults(ExportDisAndRegCollectionsM exportDisAndRegColls)
        {
            // The surface collection is assigned by reference, so both models see the same
            // collection and the same SurfaceM items. The flags are set while _isAutomaticOpen is
            // still false, so no dialog opens. Example: a CurExportFullName of "site" gives
            // "site_REG.dwg", "site_DIS.dwg" and "site_BOU.dwg". A null name gives just
            // "_REG.dwg", and so on.
            return new ExportDisAndRegSettingsM
            {
                SurfaceColl = exportDisAndRegColls.SurfaceColl,

                IsBouFile = true,
                IsDisFile = true,
                IsRegFile = true,
                RegFilePath = exportDisAndRegColls.CurExportFullName + "_REG.dwg",
                DisFilePath = exportDisAndRegColls.CurExportFullName + "_DIS.dwg",
                BouFilePath = exportDisAndRegColls.CurExportFullName + "_BOU.dwg",
            };
        }

        public ExportDisAndRegSettingsM()
        {
        }

        /// <summary>
        /// False until SetAutomaticOpen, so loading or defaulting the settings opens no dialog.
        /// </summary>
        private bool _isAutomaticOpen;

        /// <summary>
        /// From here on, ticking a file that has no path asks for one.
        /// </summary>
        public void SetAutomaticOpen()
        {
            _isAutomaticOpen = true;
        }

        /// <summary>
        /// The first selected surface, or null when none is selected.
        /// </summary>
        public SurfaceM FindeOneSelected()
        {
            // LINQ throws ArgumentNullException if SurfaceColl has not been set. When several
            // surfaces are selected, the one earliest in the collection is returned.
            return SurfaceColl.FirstOrDefault(s => s.IsSelected);
        }
        
    }
}
