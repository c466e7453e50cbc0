/*
 * Drives a dialog that collects a surface selection and Reg, Dis and Bou output paths. It saves
 * these choices to a settings file in the app data folder and hands them to ExportRegDisBouBL for
 * export. The constructor wires the commands, builds the settings file path and loads export data
 * from the C3D service. Only after that does it prepare the settings, because default settings are
 * built from that data. Selecting a surface renames all three output files after it, and the first
 * file picked in any save dialog sets the other two paths to the same folder and base name.
 * Execute validates, saves the settings, exports and closes the dialog with OK.
 */
using SyroVel.C3DData.BL;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.ExportDisAndReg;
using CommunityToolkit.Mvvm.Input;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using static SyroVel.PL.Models.ExportRegDis.ExportRegDisSettingsM;

namespace SyroVel.PL.ViewModels
{
    public class ExportRegDisBouVM : BaseDialogVM, ICommandInfo
    {
        #region PRIVATE_FIELDS

        private const string TitleSuffix = " - Export Reg, Dis, Bou";

        private const string SettingsFileName = "ExportRegDisBouSettings.data";

        private const string NoFileSelectedMessage = "Must select at least one file!";

        #endregion

        #region PRIVATE_PROPS

        /// <summary>
        /// GetDialogTitle appends " - Version" and the Version value to this text.
        /// </summary>
        private string _title = SD.APP_NAME + " Export Reg, Dis, Bou";

        private Version _version;

        private double _height = 600;
        private double _width = 700;
        private double _minHeight = 600;
        private double _minWidth = 700;

        private SurfaceM _selectedSurface;

        private ExportDisAndRegCollectionsM _collections;

        private ExportDisAndRegSettingsM _settings;

        private bool _isHelpEnabled;

        /// <summary>
        /// Built once in the constructor; PrepareData_2 reads or creates this file, and Execute and
        /// WriteSettings overwrite it.
        /// </summary>
        private readonly string _filePath;

        /// <summary>
        /// Starts true and is cleared by the first non-empty pick in any of the three save dialogs;
        /// only that pick derives the other two paths.
        /// </summary>
        private bool _isFirstFileSelection = true;

        #endregion

        #region PUBLIC_PROPS

        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public Version Version
        {
            get => _version;
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinHeight
        {
            get => _minHeight;
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MinWidth
        {
            get => _minWidth;
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }


        public SurfaceM SelectedSurface
        {
            get => _selectedSurface;
            set
            {
                SetProperty(ref _selectedSurface, value);
                // Runs after the field is set, so it compares against the new value; it reads
                // _settings.SurfaceColl, so Settings must already be loaded.
                UpdateSelection();
                OnPropertyChanged(nameof(SelectedSurface));
            }
        }

        /// <summary>
        /// Every surface that Equals the new selection is marked selected and has the paths renamed
        /// after it, and every other surface is cleared.
        /// </summary>
        private void UpdateSelection()
        {
            // Cập nhật trạng thái IsSelected cho từng surface
            foreach (var surface in _settings.SurfaceColl)
            {
                if (surface.Equals(_selectedSurface))
                {
                    surface.IsSelected = true;
                    UpdateFilePaths(surface);
                }
                else
                {
                    surface.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Keeps each path's own directory and replaces only the file name with the surface name
        /// plus extension. Example: a DisFilePath of C:\out\old.dis and a surface named S1 give
        /// C:\out\S1.dis, with S1.reg and S1.bou built the same way in their own folders.
        /// </summary>
        private void UpdateFilePaths(SurfaceM selectedSurface)
        {
            // Cập nhật DisFilePath
            Settings.DisFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Settings.DisFilePath), selectedSurface.Name + ".dis");

            // Cập nhật RegFilePath
            Settings.RegFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Settings.RegFilePath), selectedSurface.Name + ".reg");

            // Cập nhật BouFilePath
            Settings.BouFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Settings.BouFilePath), selectedSurface.Name + ".bou");
        }



        public ExportDisAndRegCollectionsM Collections
        {
            get => _collections;
            set
            {
                SetProperty(ref _collections, value);
                OnPropertyChanged(nameof(Collections));
            }
        }

        public ExportDisAndRegSettingsM Settings
        {
            get => _settings;
            set
            {
                SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Applies UpdateFilePaths to each selected surface in collection order, so with several
        /// selected the paths end up named after the last one.
        /// </summary>
        private void UpdateSelectionSurface()
        {
            foreach (var item in Settings.SurfaceColl)
            {
                if (item.IsSelected)
                    UpdateFilePaths(item);
            }
        }

        public bool IsHelpEnabled
        {
            get => _isHelpEnabled;
            set
            {
                SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }

        #endregion

        #region CONSTRUCTORS

        public ExportRegDisBouVM(Version version)
        {
            _version = version;

            InitCmds();

            // Must be set before PrepareData_2, which reads and writes this file.
            _filePath = Path.Combine(Utils.AppPath.AppDataC3DILDir, SettingsFileName) ?? "";

            WindowTitle = GetDialogTitle();

            // Loaded before PrepareData_2 because the default settings and surface list are built
            // from these collections.
            _collections = _c3dSrv.GetExportRegDisBouData();

            PrepareData_2();

            IsHelpEnabled = false;
        }



        #endregion

        #region COMMANDS

        public RelayCommand SelectAllSurfacesCmd { get; private set; }

        public RelayCommand UnSelectAllSurfaceCmd { get; private set; }

        public RelayCommand OpenRegFileCmd { get; private set; }

        public RelayCommand OpenDisFileCmd { get; private set; }

        public RelayCommand OpenBouFileCmd { get; private set; }

        public RelayCommand<object> ExecuteCmd { get; set; }

        public RelayCommand<object> CancelCmd { get; set; }

        public override RelayCommand<object> HelpCmd { get; set; }

        public override RelayCommand<object> UrlOpenCmd { get; set; }

        /// <summary>
        /// Runs first in the constructor; the Can handlers defined in this class all return true,
        /// so these commands never disable themselves.
        /// </summary>
        private void InitCmds()
        {
            SelectAllSurfacesCmd = new RelayCommand(SelectAllSurface, CanSelectAllSurface);

            UnSelectAllSurfaceCmd = new RelayCommand(UnSelectAllSurface, CanUnSelectAllSurface);

            OpenRegFileCmd = new RelayCommand(OpenRegFile, CanOpenRegFile);

            OpenDisFileCmd = new RelayCommand(OpenDisFile, CanOpenDisFile);

            OpenBouFileCmd = new RelayCommand(OpenBouFile, CanOpenBouFile);

            ExecuteCmd = new RelayCommand<object>(Execute, CanExecute);

            CancelCmd = new RelayCommand<object>(Cancel, CanCancel);

            HelpCmd = new RelayCommand<object>(Help, CanHelp);

            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
        }

        private void SelectAllSurface()
        {
            //Select All
            foreach (var item in _settings.SurfaceColl)
            {
                item.IsSelected = true;                
            }

        }
        private bool CanSelectAllSurface()
        {
            return true;
        }

        private void UnSelectAllSurface()
        {

            //UnSelect All
            foreach (var item in _settings.SurfaceColl)
            {
                item.IsSelected = false;                
            }
        }

        private bool CanUnSelectAllSurface()
        {
            return true;
        }

        private void OpenRegFile()
        {
            // The current RegFilePath and Window are passed to the dialog, and an empty result is
            // treated as no choice.
            string filePath = _dlgSrv.SaveFileDialogByPath_1(new List<string> { "Reg Files(*.reg)|*.reg" }, Settings.RegFilePath, Window);

            //Handle empty case
            if (!string.IsNullOrEmpty(filePath))
            {
                Settings.RegFilePath = filePath;

                // Picking a file switches the Reg output on, so IsValid and the export take this
                // path into account.
                if (!Settings.IsRegFile)
                {
                    Settings.IsRegFile = true;
                }

                // Only the first pick across the three dialogs fills in sibling paths. Example:
                // choosing C:\out\site.reg first sets C:\out\site.dis and C:\out\site.bou; later
                // picks in any dialog change only their own path.
                if (_isFirstFileSelection)
                {
                    string directory = Path.GetDirectoryName(Settings.RegFilePath);
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(Settings.RegFilePath);

                    Settings.DisFilePath = Path.Combine(directory, fileNameWithoutExtension + ".dis"); 
                    Settings.BouFilePath = Path.Combine(directory, fileNameWithoutExtension + ".bou"); 

                    _isFirstFileSelection = false;
                }
            }

            else if (string.IsNullOrEmpty(Settings.RegFilePath))
            {
                Settings.IsRegFile = false;
            }           
        }

        private bool CanOpenRegFile()
        {
            return true;
        }

        private void OpenDisFile()
        {
            // Same flow as OpenRegFile, with the Dis path as the chosen file and the Reg and Bou
            // paths derived on a first pick.
            string filePath = _dlgSrv.SaveFileDialogByPath_1(new List<string> { "Dis Files(*.dis)|*.dis" }, Settings.DisFilePath, Window);

            //Handle empty case
            if (!string.IsNullOrEmpty(filePath))
            {
                Settings.DisFilePath = filePath;

                if (!Settings.IsDisFile)
                {
                    Settings.IsDisFile = true;
                }

                if (_isFirstFileSelection)
                {
                    string directory = Path.GetDirectoryName(Settings.DisFilePath);
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(Settings.DisFilePath);

                    Settings.RegFilePath = Path.Combine(directory, fileNameWithoutExtension + ".reg"); 
                    Settings.BouFilePath = Path.Combine(directory, fileNameWithoutExtension + ".bou"); 

                    _isFirstFileSelection = false;
                }

            } 
            else if (string.IsNullOrEmpty(Settings.DisFilePath))
            {
                Settings.IsDisFile = false; 
            }            
        }

        private bool CanOpenDisFile()
        {
            return true;
        }

        private void OpenBouFile()
        {
            // Same flow as OpenRegFile, with the Bou path as the chosen file and the Reg and Dis
            // paths derived on a first pick.
            string filePath = _dlgSrv.SaveFileDialogByPath_1(new List<string> { "Bou Files(*.bou)|*.bou" }, Settings.BouFilePath, Window);

            //Handle empty case
            if (!string.IsNullOrEmpty(filePath))
            {
                Settings.BouFilePath = filePath;

                if (!Settings.IsBouFile)
                {
                    Settings.IsBouFile = true;
                }

                if (_isFirstFileSelection)
                {
                    string directory = Path.GetDirectoryName(Settings.BouFilePath);
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(Settings.BouFilePath);

                    Settings.RegFilePath = Path.Combine(directory, fileNameWithoutExtension + ".reg"); 
                    Settings.DisFilePath = Path.Combine(directory, fileNameWithoutExtension + ".dis"); 

                    _isFirstFileSelection = false;
                }

            }
            else if (string.IsNullOrEmpty(Settings.BouFilePath))
            {
                Settings.IsBouFile = false;
            }            
        }



        private bool CanOpenBouFile()
        {
            return true;
        }

        private void Execute(object parameter)
        {
            // On failure the dialog stays open, and nothing is saved or exported.
            if (!IsValid())
            {
                _dlgSrv.ShowMsg(this.Title ?? "", "Must select at least one file!");
                return;
            }

            // Saved before the export runs; PrepareData_2 reads this file on the next
            // construction, though it replaces the surface list and the three paths with fresh
            // defaults.
            _ioSrv.Write(Settings, _filePath);

            ExportRegDisBouBL exportRegDisBou = new ExportRegDisBouBL();

            exportRegDisBou.SetExportDisRegBouData(Settings);

            //Success
            DialogResult = DialogResult.OK;

            // DialogResult is set before closing so the caller can tell a completed export from
            // Cancel.
            Window.Close();
        }

        /// <summary>
        /// Returns false when all three outputs are off; otherwise it returns true if at least one
        /// enabled output has a non-empty path. Example: Reg on with an empty path and Dis on with
        /// C:\out\a.dis is valid, but Reg on alone with an empty path is not.
        /// </summary>
        private bool IsValid()
        {
            bool valid = false;

            if (!Settings.IsRegFile && !Settings.IsDisFile && !Settings.IsBouFile)
            {
                return valid;
            }

            if (Settings.IsRegFile && !string.IsNullOrEmpty(Settings.RegFilePath) ||
                Settings.IsDisFile && !string.IsNullOrEmpty(Settings.DisFilePath) ||
                Settings.IsBouFile && !string.IsNullOrEmpty(Settings.BouFilePath))
            {
                valid = true;
            }

            return valid;
        }

        private bool CanExecute(object parameter)
        {
            return true;
        }

        private void Cancel(object parameter)
        {
            DialogResult = DialogResult.Cancel;
            Window.Close();
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        private void Help(object parameter)
        {
            try
            {
                HelpCmdVM hlpVM = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("doc/ExportRegDisBou.rtf"));
                hlpVM.Title = "Help - " + GetDialogTitle();
                _plSrv.ShowHelpCmd(hlpVM);
            }
            catch (Exception ex)
            {
                // A failure to load or show the help file is logged with the declaring type name
                // and shown as a warning rather than propagating out of the command.
                _logSrv.Err(ex.Message + $" [{MethodBase.GetCurrentMethod().DeclaringType}]");
                _dlgSrv.ShowWrn(GetDialogTitle() + " - Help error!", ex.Message ?? "");
            }
        }

        private bool CanHelp(object parameter)
        {
            return true;
        }

        #endregion

        #region PUBLIC_METHODS

        public override string GetDialogTitle()
        {
            return $"{Title} - Version {Version}";
        }

        /// <summary>
        /// If the settings file exists, the saved options are read, but the surface list and the
        /// three paths are replaced with defaults built from the current collections. The paths are
        /// then renamed after any surface marked selected. Otherwise defaults are built and written
        /// so the file exists next time, and SetAutomaticOpen runs in both cases.
        /// </summary>
        private void PrepareData_2()
        {
            string filePath = _filePath;
            FileInfo fileInfo = new FileInfo(filePath);

            if (fileInfo.Exists)
            {
                Settings = _ioSrv.Read<ExportDisAndRegSettingsM>(filePath);

                ExportDisAndRegSettingsM cachedSettings = ExportDisAndRegSettingsM.GetDefaults(_collections); 
                
                //Update settings collection
                Settings.SurfaceColl = cachedSettings.SurfaceColl;

                Settings.RegFilePath = cachedSettings.RegFilePath;
                Settings.BouFilePath = cachedSettings.BouFilePath;
                Settings.DisFilePath = cachedSettings.DisFilePath;

                //Update file paths of the selected surfaces
                UpdateSelectionSurface();
            }
            else //Don't have file settings
            {
                Settings = ExportDisAndRegSettingsM.GetDefaults(_collections);

                _ioSrv.Write(Settings, filePath);
            }    
            
            Settings.SetAutomaticOpen();
        }

        /// <summary>
        /// Saves the current settings to the same file Execute writes, without validating or
        /// exporting.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(_settings, _filePath);
        }

        /// <summary>
        /// Returns false if either list is empty; otherwise it returns true when every item of li1
        /// has an Equals match in li2. Extra items in li2 are ignored, so li1 {A} against li2 {A,
        /// B} is true while the reverse is false.
        /// </summary>
        private bool CheckCollectionEquals(ObservableCollection<SurfaceM> li1, ObservableCollection<SurfaceM> li2)
        {
            if (li1.Count == 0 || li2.Count == 0) return false;

            foreach (var itm1 in li1)
            {
                bool isEquals = false;
                foreach (var itm2 in li2)
                {
                    if (itm2.Equals(itm1)) isEquals = true;
                }

                if (!isEquals) return false;
            }

            return true;
        }

        #endregion
    }
}
