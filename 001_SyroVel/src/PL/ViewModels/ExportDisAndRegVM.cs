/*
 * Backs a dialog that collects REG, DIS and BOU file paths into Settings and takes its window
 * title, version and sizes from a JSON settings file. The constructor resolves three services,
 * reads the settings and then builds the commands, whose can-execute predicates all return true.
 * ExecuteCmd and CancelCmd both just close the Window passed as their parameter, and no file is
 * read here. WriteSettings saves the window values back to the same path.
 */
using AcSys = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using AcWnd = Autodesk.AutoCAD.Windows;
using AeccDb = Autodesk.Civil.DatabaseServices;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using System;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using SyroVel.Core.Results;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.DisAndRegToDrawing;
using SyroVel.Services;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Controls;
using SyroVel.PL.Models.ExportDisAndReg;

namespace SyroVel.PL.ViewModels
{
    public class ExportDisAndRegVM : BaseVM, ICommandInfo
    {
        #region Fields

        private readonly IC3DDataAccess _c3DSrv;
        private readonly IDialogService _dlgSrv;
        private readonly IDataIOService _ioSrv;
        /// <summary>
        /// JSON settings path, read in the constructor and written by WriteSettings.
        /// </summary>
        private readonly string _cmdSettingFilePath;
        #endregion

        #region Properties

        private string _title;
        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        private Version _version;
        public Version Version
        {
            get => _version;
            set => Set(ref _version, value);
        }

        private double _height;
        public double Height
        {
            get => _height;
            set => Set(ref _height, value);
        }

        private double _width;
        public double Width
        {
            get => _width;
            set => Set(ref _width, value);
        }

        private double _minHeight;
        public double MinHeight
        {
            get => _minHeight;
            set => Set(ref _minHeight, value);
        }

        private double _minWidth;
        public double MinWidth
        {
            get => _minWidth;
            set => Set(ref _minWidth, value);
        }

        // main models
        private ExportDisAndRegCollectionsM _collections;
        public ExportDisAndRegCollectionsM Collections
        {
            get => _collections;
            set => Set(ref _collections, value);
        }

        private ExportDisAndRegSettingsM _settings;
        public ExportDisAndRegSettingsM Settings
        {
            get => _settings;
            set => Set(ref _settings, value);
        }

        #endregion

        #region CTOR

        /// <summary>
        /// The services and the path are set before _uIInitBySettingsFile, because it reads through
        /// _ioSrv at _cmdSettingFilePath; the commands are built afterwards.
        /// </summary>
        public ExportDisAndRegVM()
        {
            _c3DSrv = IoC.Resolve<IC3DDataAccess>();
            _dlgSrv = IoC.Resolve<IDialogService>();
            _ioSrv = IoC.Resolve<IDataIOService>();

            _cmdSettingFilePath = Paths.ExportDisAndRegCmdSettingsFilePath;

            _uIInitBySettingsFile();
            InitCommands();
        }

        public RelayCommand SelectAllSurfacesCmd { get; private set; }

        public RelayCommand UnSelectAllSurfaceCmd { get; private set; }

        public RelayCommand OpenRegFileCmd { get; private set; }

        public RelayCommand OpenDisFileCmd { get; private set; }

        public RelayCommand OpenBouFileCmd { get; private set; }

        public RelayCommand<object> ExecuteCmd { get; set; }

        public RelayCommand<object> CancelCmd { get; set; }

        private void InitCommands()
        {
            SelectAllSurfacesCmd = new RelayCommand(OnSelectAllSurfaces, CanSelectAllSurfaces);
            UnSelectAllSurfaceCmd = new RelayCommand(OnUnSelectAllSurfaces, CanUnSelectAllSurfaces);
            OpenRegFileCmd = new RelayCommand(OnOpenRegFile, CanOpenRegFile);
            OpenDisFileCmd = new RelayCommand(OnOpenDisFile, CanOpenDisFile);
            OpenBouFileCmd = new RelayCommand(OnOpenBouFile, CanOpenBouFile);
            ExecuteCmd = new RelayCommand<object>(OnExecute, CanExecute);
            CancelCmd = new RelayCommand<object>(OnCancel, CanCancel);
        }

        /// <summary>
        /// Shows an alert when IsSelectLeastOneFile returns false, meaning
        /// Collections.CompleteCount is zero; otherwise it returns without further work.
        /// </summary>
        private void OnSelectAllSurfaces()
        {
            // check if *.dis file is selected
            if (IsSelectLeastOneFile() != true)
            {
                _dlgSrv.ShowAlertDialog("Fehler", "Es wurde noch keine DIS-Datei ausgewählt.");
                return;
            }
        }

        private bool CanSelectAllSurfaces() => true;

        private void OnUnSelectAllSurfaces()
        {
        }

        private bool CanUnSelectAllSurfaces() => true;

        /// <summary>
        /// A null result from the dialog leaves the REG path unchanged; any other string is stored
        /// without checking that the file exists.
        /// </summary>
        private void OnOpenRegFile()
        {
            string regFilePath = _dlgSrv.OpenFileDialog("", "REG-Dateiauswahl", "Alle Dateien (*.*)|*.*");
            if (regFilePath != null)
            {
                Settings.RegFilePath = regFilePath;
            }
        }

        private bool CanOpenRegFile() => true;

        private void OnOpenDisFile()
        {
            string disFilePath = _dlgSrv.OpenFileDialog("", "DIS-Dateiauswahl", "Alle Dateien (*.*)|*.*");
            if (disFilePath != null)
            {
                Settings.DisFilePath = disFilePath;
            }
        }

        private bool CanOpenDisFile() => true;

        /// <summary>
        /// Stores the BOU path the same way the REG and DIS commands store theirs.
        /// </summary>
        private void OnOpenBouFile()
        {
            string bouFilePath = _dlgSrv.OpenFileDialog("", "BOU-Dateiauswahl", "Alle Dateien (*.*)|*.*");
            if (bouFilePath != null)
            {
                Settings.BouFilePath = bouFilePath;
            }
        }

        private bool CanOpenBouFile() => true;

        /// <summary>
        /// Closes the dialog Window passed as the parameter; nothing is computed, so Execute and
        /// Cancel have the same effect here.
        /// </summary>
        private void OnExecute(object arg)
        {
            Window wnd = (Window)arg;

            wnd.Close();
        }

        /// <summary>
        /// Returns false only when Collections.CompleteCount is zero; Collections must not be null.
        /// </summary>
        private bool IsSelectLeastOneFile()
        {
            if (Collections.CompleteCount == 0)
            {
                return false;
            }
            return true;
        }

        private bool CanExecute(object arg) => true;

        private void OnCancel(object arg)
        {
            Window wnd = (Window)arg;

            wnd.Close();
        }

        private bool CanCancel(object arg) => true;

        /// <summary>
        /// Gets the Dialog Window Title from Settings.json file.
        /// </summary>
        /// <returns></returns>
        public string GetDialogTitle()
        {
            return Title;
        }

        private void _uIInitBySettingsFile()
        {
            string filePath = _cmdSettingFilePath;
            // check if config file exists
            AppSettings settings = _ioSrv.ReadSettingsFile($@"{filePath}");
            if (settings != null)
            {
                Title = settings.Title;
                Version = settings.Version;
                Height = settings.Height;
                MinHeight = settings.MinHeight;
                Width = settings.Width;
                MinWidth = settings.MinWidth;
            }
            else
            {
                Title = "Fehler: ";
                Version = new Version("0.0.0.0");
                Height = 100;
                MinHeight = 100;
                Width = 100;
                MinWidth = 100;
            }
        }

        /// <summary>
        /// Writes window title, version, window height, window width and 
        /// tooltips to json file.
        /// </summary>
        /// <returns></returns>
        public void WriteSettings()
        {
            // Writes the current title, version and sizes, with no tooltips, as JSON to the
            // startup path so the next dialog opens with them.
            Settings updateWndProps = new(
                 title: Title,
                 version: Version,
                 windowHeight: Height,
                 windowWidth: Width,
                 toolTips: null,
                 minHeight: MinHeight,
                 minWidth: MinWidth);
            _ioSrv.ExportJson(updateWndProps, $@"{_cmdSettingFilePath}");
        }
        #endregion
    }
}
