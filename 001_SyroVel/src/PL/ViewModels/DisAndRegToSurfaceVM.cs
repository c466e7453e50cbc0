/*
 * Backs a dialog that collects a surface name and up to three input files, keeping every choice in
 * a settings model that is loaded from and saved to a data file in the application data folder.
 * The constructor stores the version, builds the commands, resolves the settings path, sets the
 * window title and then reads the settings, so the path must exist before the read. Each file-pick
 * command writes the picked path into Settings, turns on its flag, and fills the other two paths
 * from same-named files in that folder. Callers use the two public checks to validate input and
 * WriteSettings to persist it.
 */
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Enums;
using SyroVel.PL.Models;
using SyroVel.PL.Models.DisAndRegToSurface;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// View Model for Dis_And_Reg_To_Surface_Window.
    /// </summary>
    public class DisAndRegToSurfaceVM : BaseDialogVM, ICommandInfo
    {
        #region Constants

        private const string SurfaceNameRequiredMsg = "Must write surface name!";
        private const string FileRequiredMsg = "Must select at least one file!";
        private const string DialogTitleSuffix = " - Dis And Reg To Surface";
        private const string SettingsFileName = "DisAndRegToSurfaceSettings.data";

        #endregion
        #region Private Fields

        /// <summary>
        /// Set once in the constructor; ReadSettings and WriteSettings both use it, so they share
        /// one file.
        /// </summary>
        private readonly string _settingsFilePath;

        /// <summary>
        /// ReadSettings replaces this whole object, while the file-pick handlers change its members
        /// in place, so they rely on it being set by the end of construction.
        /// </summary>
        private DisAndRegToSurfaceSettingsM _settings;
        private bool _isHelpEnabled;

        private RelayCommand _openRegFileCmd;
        private RelayCommand _openDisFileCmd;
        private RelayCommand _openBouFileCmd;
        private RelayCommand<object> _executeCmd;
        private RelayCommand<object> _cancelCmd;
        private RelayCommand<object> _helpCmd;
        private RelayCommand<object> _urlOpenCmd;
        /// <summary>
        /// The window title text; GetDialogTitle adds the version to it.
        /// </summary>
        private string _title = $"{SD.APP_NAME} @ {GlobalSettingsM.GetHelpUrlHotsSyroVel()}";
        /// <summary>
        /// Replaced by the constructor argument before the title is built.
        /// </summary>
        private Version _version = new Version(2024, 1, 1);

        /// <summary>
        /// Starting and minimum window sizes, in WPF device-independent units.
        /// </summary>
        private double _height = 460d;
        private double _width = 800d;

        private double _minHeight = 460d;
        private double _minWidth = 600d;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinHeight
        {
            get
            {
                return _minHeight;
            }
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MinWidth
        {
            get
            {
                return _minWidth;
            }
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        #endregion
        #region Properties

        public DisAndRegToSurfaceSettingsM Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        public bool IsHelpEnabled
        {
            get
            {
                return _isHelpEnabled;
            }
            set
            {
                SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }

        #endregion

        /// <summary>
        /// The order matters: the title needs _version, and ReadSettings needs _settingsFilePath.
        /// IsHelpEnabled is set last, after the settings are loaded.
        /// </summary>
        public DisAndRegToSurfaceVM(Version version)
        {
            _version = version;
            InitCommands();
            // Builds the settings file path from the application data folder and a fixed file
            // name.
            _settingsFilePath = Path.Combine(AppPath.AppDataC3DILDir, "DisAndRegToSurfaceSettings.data") ?? "";
            WindowTitle = GetDialogTitle();
            ReadSettings();
            IsHelpEnabled = true;
        }

        #region Commands

        public RelayCommand OpenRegFileCmd
        {
            get
            {
                return _openRegFileCmd;
            }
            private set
            {
                _openRegFileCmd = value;
            }
        }

        public RelayCommand OpenDisFileCmd
        {
            get
            {
                return _openDisFileCmd;
            }
            private set
            {
                _openDisFileCmd = value;
            }
        }

        public RelayCommand OpenBouFileCmd
        {
            get
            {
                return _openBouFileCmd;
            }
            private set
            {
                _openBouFileCmd = value;
            }
        }

        public RelayCommand<object> ExecuteCmd
        {
            get
            {
                return _executeCmd;
            }
            set
            {
                _executeCmd = value;
            }
        }

        public RelayCommand<object> CancelCmd
        {
            get
            {
                return _cancelCmd;
            }
            set
            {
                _cancelCmd = value;
            }
        }

        public override RelayCommand<object> HelpCmd
        {
            get
            {
                return _helpCmd;
            }
            set
            {
                _helpCmd = value;
            }
        }

        public override RelayCommand<object> UrlOpenCmd
        {
            get
            {
                return _urlOpenCmd;
            }
            set
            {
                _urlOpenCmd = value;
            }
        }

        #endregion Commands

        #region Private Methods

        /// <summary>
        /// Creates the three file-pick commands and the help and URL commands. Each file-pick
        /// command's CanExecute always returns true.
        /// </summary>
        private void InitCommands()
        {
            OpenRegFileCmd = new RelayCommand(OnOpenRegFile, CanOpenRegFile);
            OpenDisFileCmd = new RelayCommand(OnOpenDisFile, CanOpenDisFile);
            OpenBouFileCmd = new RelayCommand(OnOpenBouFile, CanOpenBouFile);
            HelpCmd = new RelayCommand<object>(OnHelp, CanHelp);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
        }

        /// <summary>
        /// Opens a file dialog filtered to .dat files, starting from the current RegFilePath. It
        /// works with the other two handlers to fill in sibling files: picking survey.dat also sets
        /// DisFilePath to survey.dis and BouFilePath to survey.bou, but only for those files that
        /// exist in the same folder.
        /// </summary>
        private void OnOpenRegFile()
        {
            var regFilePath = _dlgSrv.OpenFileDialog_1(new List<string> { "ASCII_(*.dat)|*.dat" }, Settings.RegFilePath, Window);
            if (!string.IsNullOrEmpty(regFilePath))
            {
                Settings.RegFilePath = regFilePath;
                // The flag is written only when it is off, so no change notice is raised when it
                // is already on.
                if (!Settings.IsRegFile)
                {
                    Settings.IsRegFile = true;
                }

                if (File.Exists(regFilePath))
                {
                    _ = new FileInfo(regFilePath).Directory.GetFiles().Length;
                    // ChangeExtension keeps the folder and base name, so only a file beside the
                    // picked one with the same name is found.
                    var path = Path.ChangeExtension(regFilePath, ".dis");
                    if (File.Exists(path))
                    {
                        Settings.DisFilePath = path;
                    }

                    var path2 = Path.ChangeExtension(regFilePath, ".bou");
                    if (File.Exists(path2))
                    {
                        Settings.BouFilePath = path2;
                    }
                }
            }
            else if (string.IsNullOrEmpty(Settings.RegFilePath))
            {
                // An empty result, as when the dialog is cancelled, keeps any earlier path. The
                // flag is cleared only if no path had ever been set.
                Settings.IsRegFile = false;
            }
        }

        private bool CanOpenRegFile()
        {
            return true;
        }

        /// <summary>
        /// Same as the reg handler, with a .dis filter. From survey.dis it looks for survey.reg and
        /// survey.bou, and sets each path only if that file exists.
        /// </summary>
        private void OnOpenDisFile()
        {
            string disFilePath = _dlgSrv.OpenFileDialog_1(new List<string> { "ASCII_(*.dis)|*.dis" }, Settings.DisFilePath, Window);
            if (!string.IsNullOrEmpty(disFilePath))
            {
                Settings.DisFilePath = disFilePath;
                if (!Settings.IsDisFile)
                {
                    Settings.IsDisFile = true;
                }

                if (File.Exists(disFilePath))
                {
                    _ = new FileInfo(disFilePath).Directory.GetFiles().Length;
                    var path = Path.ChangeExtension(disFilePath, ".reg");
                    if (File.Exists(path))
                    {
                        Settings.RegFilePath = path;
                    }

                    var path2 = Path.ChangeExtension(disFilePath, ".bou");
                    if (File.Exists(path2))
                    {
                        Settings.BouFilePath = path2;
                    }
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

        /// <summary>
        /// Same pattern for .bou files, looking for .reg and .dis siblings with the same base name.
        /// </summary>
        private void OnOpenBouFile()
        {
            string bouFilePath = _dlgSrv.OpenFileDialog_1(new List<string> { "ASCII_(*.bou)|*.bou" }, Settings.BouFilePath, Window);
            if (!string.IsNullOrEmpty(bouFilePath))
            {
                Settings.BouFilePath = bouFilePath;
                if (!Settings.IsBouFile)
                {
                    Settings.IsBouFile = true;
                }

                if (File.Exists(bouFilePath))
                {
                    _ = new FileInfo(bouFilePath).Directory.GetFiles().Length;
                    var path = Path.ChangeExtension(bouFilePath, ".reg");
                    if (File.Exists(path))
                    {
                        Settings.RegFilePath = path;
                    }

                    var path2 = Path.ChangeExtension(bouFilePath, ".dis");
                    if (File.Exists(path2))
                    {
                        Settings.DisFilePath = path2;
                    }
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

        /// <summary>
        /// Returns true for any non-empty name. A one-character name such as "A" already passes the
        /// first check, so the length test never changes the result from false to true.
        /// </summary>
        public bool IsChooseSurfaceName()
        {
            var result = false;
            if (!string.IsNullOrEmpty(Settings.SurfaceName))
            {
                result = true;
            }

            if (Settings.SurfaceName.Length > 1)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// True only when at least one file type is both turned on and has a path. For example,
        /// IsRegFile on with an empty RegFilePath but IsDisFile on with a path gives true. With all
        /// three flags off it returns false at once.
        /// </summary>
        public bool IsSelectLeastOneFile()
        {
            var result = false;
            if (!Settings.IsRegFile && !Settings.IsDisFile && !Settings.IsBouFile)
            {
                return result;
            }

            // && binds tighter than ||, so each flag is paired only with its own path.
            if (Settings.IsRegFile && !string.IsNullOrEmpty(Settings.RegFilePath) || Settings.IsDisFile && !string.IsNullOrEmpty(Settings.DisFilePath) || (Settings.IsBouFile && !string.IsNullOrEmpty(Settings.BouFilePath)))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sets DialogResult to Cancel before closing the window, so code that opened the dialog
        /// can tell it was dismissed.
        /// </summary>
        private void OnCancel(object a)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }

        private bool CanCancel(object a)
        {
            return true;
        }

        /// <summary>
        /// Loads the dialog's RTF help file and shows it under a "Help - " title. Any exception is
        /// logged and shown to the user as a warning instead of being passed to the command caller.
        /// </summary>
        private void OnHelp(object a)
        {
            try
            {
                var helpVM = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("dis-and-reg-to-surface.rtf"))
                {
                    Title = "Help - " + GetDialogTitle()
                };

                _plSrv.ShowHelpCmd(helpVM);
            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message + "\n" + "Error on HtmlFrag call...");
                _dlgSrv.ShowWrn(GetDialogTitle() + " - Help", ex.Message ?? "");
            }
        }

        private bool CanHelp(object a)
        {
            return true;
        }
        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Joins the title and the version. For example, version 2024.1.1 gives a title ending in "
        /// v_2024.1.1", because Version prints only the parts it was built with.
        /// </summary>
        public override string GetDialogTitle()
        {
            return $"{Title} v_{Version}";
        }

        /// <summary>
        /// On first run no file exists, so the defaults are written out at once and later runs read
        /// them back. SetAutomaticOpen is applied to the model on both paths, whether it was read
        /// or freshly made.
        /// </summary>
        private void ReadSettings()
        {
            string filePath = _settingsFilePath;
            if (new FileInfo(filePath).Exists)
            {
                Settings = _ioSrv.Read<DisAndRegToSurfaceSettingsM>(filePath);
            }
            else
            {
                Settings = DisAndRegToSurfaceSettingsM.GetDefaults();
                _ioSrv.Write(Settings, filePath);
            }

            Settings.SetAutomaticOpen();
        }

        /// <summary>
        /// Overwrites the settings file with the current model. Nothing in this class calls it, so
        /// saving is left to the code that owns the dialog.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, _settingsFilePath);
        }
        #endregion Public Methods
    }
}
