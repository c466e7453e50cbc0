/*
 * View model for a dialog that imports a DIS file, a REG file or both into the drawing. The
 * constructor builds the commands, finds the settings file path, fetches collection data from
 * _c3dSrv, and then loads the saved settings, falling back to defaults built from that data. The
 * two open-file commands pick one file and also fill in its sibling when a file with the same name
 * and the other extension exists. ExecuteCmd validates the selection, saves the settings, runs
 * ImportDisRegBL with this view model, sets DialogResult and closes the window. CancelCmd and
 * HelpCmd either close the dialog or open a HelpCmdVM for it.
 */
using Autodesk.AutoCAD.Windows;
using CommunityToolkit.Mvvm.Input;
using SyroVel.Ext;
using SyroVel.C3DData.BL;
using SyroVel.PL.BaseModels;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Core.Interfaces.Win;
using SyroVel.PL.Models.DisAndRegToDrawing;
using SyroVel.PL.Views;
using SyroVel.Utils;
using SyroVel.Utils.CADInterop;
using SyroVel.Utils.MyWinForms;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SyroVel.PL.ViewModels
{
    public class ImportDisRegVM : BaseDialogVM, ICommandInfo
    {
        private const string _titleDialog = " - Import Dis + Reg Files";
        private const string _fileName = "ImportDisRegSettings.data";

        #region const messages

        private const string msgNoFileSelected = "You have to select at least one file!";
        private const string msgSameFilesSelected = "The same files are selected for dis and reg!";
        /// <summary>
        /// The {0} placeholder in each of these templates is filled with the offending path by
        /// CheckFilePaths.
        /// </summary>
        private const string msgDisFileNotExist = "DIS file in settings: {0} does not exist. Using default settings";
        private const string msgDisFileNotExist_dlg = "DIS file in setting does not exit";
        private const string msgRegFileNotExist = "REG file in settings: {0} does not exist. Using default settings";
        private const string msgRegFileNotExist_dlg = "REG file in setting does not exit";
        private const string msgErrInitUI = "Failed initializing UI: {0}";
        /// <summary>
        /// The exception message is appended directly after the trailing ": ".
        /// </summary>
        private const string msgErrImport = "Failed operate import dis reg: ";



        #endregion


        #region private

        private DisAndRegToDrawingCollectionsM _collections;
        private DisAndRegToDrawingSettingsM _settings;
        private double _progressBarValue = 0;
        private bool _progressBarIsIndeterminate = false;
        private bool _isHelpEnabled = false;
        /// <summary>
        /// Set once in the constructor, before InitializeSettings reads from it.
        /// </summary>
        private readonly string FILESettings;

        #endregion


        #region properties

        private string _title = $"{SD.APP_NAME}" + _titleDialog;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); OnPropertyChanged(); }
        }

        /// <summary>
        /// This default is replaced by the version passed to the constructor.
        /// </summary>
        private Version _version = new Version(2025, 06, 29);
        public Version Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); OnPropertyChanged(); }
        }

        /// <summary>
        /// Each size starts equal to its minimum, so the dialog opens at its smallest allowed size.
        /// </summary>
        private double _height = 580;
        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); OnPropertyChanged(); }
        }

        private double _width = 500;
        public double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); OnPropertyChanged(); }
        }

        private double _minHeight = 580;
        public double MinHeight
        {
            get { return _minHeight; }
            set { SetProperty(ref _minHeight, value); OnPropertyChanged(); }
        }

        private double _minWidth = 500;
        public double MinWidth
        {
            get { return _minWidth; }
            set { SetProperty(ref _minWidth, value); OnPropertyChanged(); }
        }

        /// <summary>
        /// Filled from _c3dSrv in the constructor; it is the source for the default settings.
        /// </summary>
        public DisAndRegToDrawingCollectionsM Collections
        {
            get { return _collections; }
            set { SetProperty(ref _collections, value); OnPropertyChanged(); }
        }

        public DisAndRegToDrawingSettingsM Settings
        {
            get { return _settings; }
            set { SetProperty(ref _settings, value); OnPropertyChanged(); }
        }

        public double ProgressBarValue
        {
            get { return _progressBarValue; }
            set { SetProperty(ref _progressBarValue, value); OnPropertyChanged(); }
        }

        private string _progressBarText = string.Empty;
        public string ProgressBarText
        {
            get { return _progressBarText; }
            set { SetProperty(ref _progressBarText, value); OnPropertyChanged(); }
        }

        /// <summary>
        /// Set to true when the import starts. It is not reset here, because the window closes once
        /// the import ends.
        /// </summary>
        public bool ProgressBarIsIndeterminate
        {
            get { return _progressBarIsIndeterminate; }
            set { SetProperty(ref _progressBarIsIndeterminate, value); OnPropertyChanged(); }
        }

        /// <summary>
        /// Set to false in the constructor; HelpCmd's can-execute does not read it.
        /// </summary>
        public bool IsHelpEnabled
        {
            get { return _isHelpEnabled; }
            set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(); }
        }

        #endregion


        #region ctors

        /// <summary>
        /// The order matters. Commands are created first, and FILESettings and _collections must
        /// both be assigned before InitializeSettings, which reads the file and builds defaults
        /// from the collections.
        /// </summary>
        public ImportDisRegVM(Version version)
        {
            _version = version;
            InitializeUI();

            FILESettings = Path.Combine(AppPath.AppDataC3DILDir, _fileName) ?? "";

            // Uses Title together with the version that was just assigned from the argument.
            WindowTitle = GetDialogTitle();

            _collections = _c3dSrv.GetImportDisRegData();

            InitializeSettings();
            IsHelpEnabled = false;
        }

        #endregion


        #region commands

        private RelayCommand openRegFileCmd;
        public RelayCommand OpenRegFileCmd
        {
            get { return openRegFileCmd; }
            private set { openRegFileCmd = value; }
        }

        private RelayCommand openDisFileCmd;
        public RelayCommand OpenDisFileCmd
        {
            get { return openDisFileCmd; }
            private set { openDisFileCmd = value; }
        }

        private RelayCommand<object> executeCmd;
        public RelayCommand<object> ExecuteCmd
        {
            get { return executeCmd; }
            set { executeCmd = value; }
        }

        private RelayCommand<object> cancelCmd;
        public RelayCommand<object> CancelCmd
        {
            get { return cancelCmd; }
            set { cancelCmd = value; }
        }

        private RelayCommand<object> helpCmd;

        public override RelayCommand<object> HelpCmd
        {
            get { return helpCmd; }
            set { helpCmd = value; }
        }

        private RelayCommand<object> urlOpenCmd;

        public override RelayCommand<object> UrlOpenCmd
        {
            get { return urlOpenCmd; }
            set { urlOpenCmd = value; }
        }

        #endregion


        #region methods

        private void InitializeUI()
        {
            OpenRegFileCmd = new RelayCommand(() => { OpenRegFileAction(); }, () => { return true; });
            OpenDisFileCmd = new RelayCommand(() => { OpenDisFileAction(); }, () => { return true; });

            // The lambda starts ExecuteActionAsync without awaiting it. The method catches its own
            // exceptions and closes the window itself.
            ExecuteCmd = new RelayCommand<object>((a) => { ExecuteActionAsync(a as object); }, (a) => { return true; });
            CancelCmd = new RelayCommand<object>((a) => { CancelAction(a); }, (a) => { return true; });
            HelpCmd = new RelayCommand<object>((a) => { HelpAction(a); }, (a) => { return true; });
        }

        /// <summary>
        /// Opens a dialog filtered to "reg", starting at the current REG path. An empty or null
        /// result keeps the previous path, but unchecks IsRegFile if no path was set. A chosen file
        /// is stored and checked, and its sibling is looked up: picking C:\data\site.reg sets
        /// DisFilePath to C:\data\site.dis when that file exists, replacing any earlier DIS choice.
        /// </summary>
        private void OpenRegFileAction()
        {
            string dlgPath = _dlgSrv.OpenFileDialog_1(new List<string>() { "reg" }, Settings.RegFilePath, Window);
            if (string.IsNullOrEmpty(dlgPath))
            {
                if (string.IsNullOrEmpty(Settings.RegFilePath))
                    Settings.IsRegFile = false;
                return;
            }

            Settings.RegFilePath = dlgPath;
            Settings.IsRegFile = true;

            string expectedDisPath = Path.ChangeExtension(dlgPath, ".dis");
            if (File.Exists(expectedDisPath))
            {
                Settings.DisFilePath = expectedDisPath;
                Settings.IsDisFile = true;
            }
        }

        private bool CanRegFileAction()
        {
            return true;
        }

        /// <summary>
        /// Mirror of OpenRegFileAction with the roles swapped: picking site.dis also selects
        /// site.reg when it exists beside it, and cancelling only unchecks IsDisFile if no DIS path
        /// was set.
        /// </summary>
        private void OpenDisFileAction()
        {
            string dlgPath = _dlgSrv.OpenFileDialog_1(new List<string>() { "dis" }, Settings.DisFilePath, Window);
            if (string.IsNullOrEmpty(dlgPath))
            {
                if (string.IsNullOrEmpty(Settings.DisFilePath))
                    Settings.IsDisFile = false;
                return;
            }

            Settings.DisFilePath = dlgPath;
            Settings.IsDisFile = true;

            string expectedRegPath = Path.ChangeExtension(dlgPath, ".reg");
            if (File.Exists(expectedRegPath))
            {
                Settings.RegFilePath = expectedRegPath;
                Settings.IsRegFile = true;
            }
        }

        private bool CanDisFileAction()
        {
            return true;
        }

        /// <summary>
        /// Validation failures show a message and return early, so the window stays open and the
        /// user can fix the selection. Settings are saved before the import starts, so the chosen
        /// paths persist even if the import throws. Any exception sets DialogResult to Abort and is
        /// logged, and the window is closed in both the success and the failure case.
        /// </summary>
        private async void ExecuteActionAsync(object a)
        {
            try
            {

                if (!IsAnyFileSelected())
                {
                    _dlgSrv.ShowMsg(Title ?? "", msgNoFileSelected);
                    return;
                }

                if (IsRegAndDisFileTheSame())
                {
                    _dlgSrv.ShowMsg(Title ?? "", msgSameFilesSelected);
                    return;
                }

                // save settings
                _ioSrv.Write(Settings, FILESettings);

                // do operation
                ProgressBarIsIndeterminate = true;

                // Import Dis and Reg
                int ieResult = await new ImportDisRegBL(this).SetImportDisRegData();

                // OK is set whenever the awaited import finishes without throwing; the returned
                // integer plays no part in this choice.
                DialogResult = DialogResult.OK;

            }
            catch (Exception e)
            {
                DialogResult = DialogResult.Abort;
                _logSrv.Err($"{msgErrImport}{e.Message}");
            }

            ((System.Windows.Window)Window).Close();
        }

        private bool CanExecuteAction(object a)
        {
            return true;
        }

        /// <summary>
        /// Marks the dialog as cancelled before closing, so the caller can tell this case apart
        /// from OK or Abort.
        /// </summary>
        private void CancelAction(object a)
        {
            DialogResult = DialogResult.Cancel;
            ((System.Windows.Window)Window).Close();
        }

        private bool CanCancelAction(object a)
        {
            return true;
        }

        /// <summary>
        /// Resolves ImportDisReg.rtf through _ioSrv and shows it in a HelpCmdVM. Any failure is
        /// logged and shown as a warning, and this dialog stays open.
        /// </summary>
        private void HelpAction(object a)
        {
            try
            {
                HelpCmdVM helpVM = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("ImportDisReg.rtf"));
                // Overrides the help view model's default title. Its own GetDialogTitle then
                // appends its own version, giving for example "Command: {APP_NAME} - Import Dis +
                // Reg Files 2025.6.29 2024.1.1".
                helpVM.Title = "Command: " + GetDialogTitle();
                _plSrv.ShowHelpCmd(helpVM);

            }
            catch (Exception e)
            {
                _logSrv.Err(e.Message + "\n");
                _dlgSrv.ShowWrn(GetDialogTitle() + " - Help", e.Message ?? "");
            }
        }

        private bool CanHelpAction(object a)
        {
            return true;
        }

        /// <summary>
        /// On first run the defaults are written to disk and then read back, so Settings always
        /// comes from the file. On an exception the error is logged and shown. _settings then falls
        /// back to the defaults derived from _collections.
        /// </summary>
        private void InitializeSettings()
        {
            try
            {

                // The existence check decides between reading the saved file directly and writing
                // template defaults first.
                if (new FileInfo(FILESettings).Exists == true)
                    _settings = _ioSrv.Read<DisAndRegToDrawingSettingsM>(FILESettings);
                else
                {
                    _settings = TemplateSettings();
                    _settings = _ioSrv.Read<DisAndRegToDrawingSettingsM>(FILESettings);
                }
                // Runs after both read paths, but not on the catch fallback below.
                _settings.SetAutomaticOpen();

            }
            catch (Exception e)
            {
                _logSrv.Err(string.Format(msgErrInitUI, e.Message));
                _dlgSrv.ShowErr(Title ?? "", string.Format(msgErrInitUI, e.Message));
                _settings = DisAndRegToDrawingSettingsM.GetDefaults(_collections);
            }
        }

        /// <summary>
        /// Builds the defaults from _collections and writes them to FILESettings before returning
        /// them, so the following Read finds a file.
        /// </summary>
        private DisAndRegToDrawingSettingsM TemplateSettings()
        {
            DisAndRegToDrawingSettingsM importDisRegSettingsM = DisAndRegToDrawingSettingsM.GetDefaults(_collections);
            WriteSettings(importDisRegSettingsM);
            return importDisRegSettingsM;
        }

        /// <summary>
        /// Checks only the entries whose flag is set. DIS is checked first, and the method returns
        /// false at the first missing file after logging a warning and showing it, so a missing REG
        /// file is not reported while the DIS file is also missing.
        /// </summary>
        private bool CheckFilePaths(DisAndRegToDrawingSettingsM settings)
        {
            if (settings.IsDisFile && !PathUtils.IsFileExist(settings.DisFilePath))
            {
                _logSrv.Wrn(string.Format(msgDisFileNotExist, settings.DisFilePath) + "\n");
                _dlgSrv.ShowWrn(msgDisFileNotExist_dlg, string.Format(msgDisFileNotExist, settings.DisFilePath));
                return false;
            }

            if (settings.IsRegFile && !PathUtils.IsFileExist(settings.RegFilePath))
            {
                _logSrv.Wrn(string.Format(msgRegFileNotExist, settings.RegFilePath) + "\n");
                _dlgSrv.ShowWrn(msgRegFileNotExist_dlg, string.Format(msgRegFileNotExist, settings.RegFilePath));
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns true when at least one enabled entry has a non-empty path. For example,
        /// IsRegFile true with an empty RegFilePath and IsDisFile false gives false.
        /// </summary>
        private bool IsAnyFileSelected()
        {
            bool result = false;

            if (Settings.IsRegFile == false && Settings.IsDisFile == false)
                return result;

            if ((Settings.IsRegFile == true && !string.IsNullOrEmpty(Settings.RegFilePath)) ||
               (Settings.IsDisFile == true && !string.IsNullOrEmpty(Settings.DisFilePath)))
                result = true;

            return result;
        }

        /// <summary>
        /// True only when both entries are enabled and their path strings are exactly equal; two
        /// disabled or half-enabled entries never count as the same.
        /// </summary>
        private bool IsRegAndDisFileTheSame()
        {
            bool result = false;

            if (Settings.IsRegFile == true &&
               Settings.IsDisFile == true &&
               Settings.RegFilePath == Settings.DisFilePath)
                result = true;

            return result;
        }

        /// <summary>
        /// When either flag is set, the REG import option, cast to int, must lie between 0 and 3
        /// inclusive and RegLayer must not be null. With neither flag set the result is true.
        /// </summary>
        private bool IsOptionAndLayerValid()
        {
            bool result = true;

            if (Settings.IsRegFile)
            {
                if ((int)Settings.ImportREGFileOption < 0 ||
                    (int)Settings.ImportREGFileOption > 3 ||
                    Settings.RegLayer == null)
                {
                    result = false;
                }
            }
            else if (Settings.IsDisFile)
            {
                if ((int)Settings.ImportREGFileOption < 0 ||
                    (int)Settings.ImportREGFileOption > 3 ||
                    Settings.RegLayer == null)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Joins Title and Version. With Version(2025, 06, 29) the version prints as "2025.6.29",
        /// because Version drops leading zeros.
        /// </summary>
        public override string GetDialogTitle()
        {
            return $"{Title} {Version}";
        }

        /// <summary>
        /// Writes the given object rather than Settings, which lets TemplateSettings save defaults
        /// before _settings is assigned.
        /// </summary>
        public void WriteSettings(DisAndRegToDrawingSettingsM importDisRegSettingsM)
        {
            _ioSrv.Write(importDisRegSettingsM, FILESettings);
        }

        /// <summary>
        /// Saves the current Settings to the same file that InitializeSettings reads on the next
        /// start.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, FILESettings);
        }
        #endregion
    }
}
