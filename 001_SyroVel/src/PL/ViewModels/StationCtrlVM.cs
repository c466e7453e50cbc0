/*
 * A WPF dialog view model that edits station control settings, picking an alignment and one of its
 * sample line groups. The constructor loads the available alignments and groups from `_c3dSrv`
 * first, then loads settings from a data file in the app data folder. If that file is missing, it
 * builds default settings from those collections and saves them. Execute passes the settings and
 * this view model to `_c3dSrv`, saves the settings again and closes the window with OK. Cancel
 * closes without saving. UpdateProgressBar drives a progress bar that the window must contain.
 */
using SyroVel.BL.Core;
using System;
using PL = SyroVel.PL;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models;
using System.IO;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using SyroVel.PL.Models.StationCtrl;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Application = System.Windows.Forms.Application;
namespace SyroVel.PL.ViewModels {
    public class StationCtrlVM : BaseDialogVM, ICommandInfo {
        private const string TITLE_SUFFIX = " - Station Control";
        private const string VERSION_PREFIX = "v.";
        private const string TITLE_HYPHEN = " - ";
        private const string SETTING_FILE_NAME = "StationCtrlSettings.data";
        private readonly string _settingPath;
        private string _title = SD.APP_NAME + ' ' + VERSION_PREFIX + " 0.0.0.0" + TITLE_SUFFIX;
        private Version _version = new(2, 0, 0, 0);
        private StationCtrlCollectionsM _collections;
        private StationCtrlSettingsM _settings;
        /// <summary>
        /// The starting size equals the minimum size set below, so the window opens at its smallest
        /// allowed size. Height and Width are also what ICommandInfo exposes.
        /// </summary>
        private double _height = 150;
        private double _width = 400;
        private double _minHeight = 150;
        private double _minWidth = 400;
        private bool _isHelpEnabled;
        public string Title {
            get => _title;
            set {
                _ = SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        public Version Version {
            get => _version;
            set {
                _ = SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }
        public double Height {
            get => _height;
            set {
                _ = SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }
        public double Width {
            get => _width;
            set {
                _ = SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }
        public double MinHeight {
            get => _minHeight;
            set {
                _ = SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        public double MinWidth {
            get => _minWidth;
            set {
                _ = SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        public StationCtrlCollectionsM Collections {
            get => _collections;
            set {
                _ = SetProperty(ref _collections, value);
                OnPropertyChanged(nameof(Collections));
            }
        }
        public StationCtrlSettingsM Settings {
            get => _settings;
            set {
                _ = SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }
        public bool IsHelpEnabled {
            get => _isHelpEnabled;
            set {
                _ = SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }
        /// <summary>
        /// The steps run in a fixed order. Commands exist before any binding can use them. The
        /// settings path is set before ReadSettings needs it. Collections are loaded before
        /// ReadSettings, because the default settings are built from them.
        /// </summary>
        public StationCtrlVM() {
            InitializeCommands();
            _settingPath = Path.Combine(AppPath.AppDataC3DILDir, SETTING_FILE_NAME) ?? "";
            // WindowTitle is computed once here from the initial Title and Version. Nothing in
            // this class sets it again, so changing either property later leaves it as it is.
            WindowTitle = GetDialogTitle();
            _collections = _c3dSrv.GetStationCtrlData();
            ReadSettings();
            IsHelpEnabled = false;
        }
        /// <summary>
        /// An existing file is read back as the saved settings. On a first run, the defaults are
        /// written out right away, so every later run takes the read branch.
        /// </summary>
        private void ReadSettings() {
            var fileInfo = new FileInfo(_settingPath);
            if (fileInfo.Exists) {
                _settings = _ioSrv.Read<StationCtrlSettingsM>(_settingPath);
            }
            else {
                _settings = StationCtrlSettingsM.GetDefaults(_collections);
                _ioSrv.Write(_settings, _settingPath);
            }
        }
        public RelayCommand AlignmentChangedCmd { get; private set; }
        public RelayCommand<object> ExecuteCmd { get; private set; }
        public RelayCommand<object> CancelCmd { get; private set; }
        public override RelayCommand<object> HelpCmd { get; set; }
        public override RelayCommand<object> UrlOpenCmd { get; set; }
        private void InitializeCommands() {
            AlignmentChangedCmd = new RelayCommand(AlignmentChanged, AlignmentChangedRelease);
            ExecuteCmd = new RelayCommand<object>(Execute, CanExecute);
            CancelCmd = new RelayCommand<object>(Cancel, CanCancel);
            HelpCmd = new RelayCommand<object>(HelpCmdExecute, CanHelpCmdExecute);
        }
        /// <summary>
        /// Rebuilds the sample line group list for the selected alignment and selects its first
        /// entry. If no collection data exists at all, it returns and leaves the current list and
        /// selection unchanged.
        /// </summary>
        private void AlignmentChanged() {
            if (Collections.DataColl.Count == 0) {
                return;
            }
            // Alignments are matched to their groups by name. The looked-up value is a list of
            // group names, and each name becomes one StationCtrlSampleLineGroupM.
            if (Collections.DataColl.TryGetValue(Settings.SelectedAlignment.Name, out List<string> data)) {
                List<StationCtrlSampleLineGroupM> sampleLines = new();
                foreach (string item in data) {
                    sampleLines.Add(new StationCtrlSampleLineGroupM(item));
                }
                Settings.SelectedAlignment.SampleLineGroupColl = new ObservableCollection<StationCtrlSampleLineGroupM>(sampleLines);
                // FirstOrDefault gives null when the alignment has no groups, which clears the
                // selection.
                Settings.SelectedSampleLineGroup = Settings.SelectedAlignment.SampleLineGroupColl.FirstOrDefault();
            }
            else {
                // When the name is not found, the groups of the first entry that DataColl
                // enumerates are used instead, so the list is not left empty while any data
                // exists.
                Settings.SelectedAlignment.SampleLineGroupColl = new ObservableCollection<StationCtrlSampleLineGroupM>();
                if (Collections.DataColl != null && Collections.DataColl.Count > 0) {
                    foreach (string item in Collections.DataColl.First().Value) {
                        Settings.SelectedAlignment.SampleLineGroupColl.Add(new StationCtrlSampleLineGroupM(item));
                    }
                }
                Settings.SelectedSampleLineGroup = Settings.SelectedAlignment.SampleLineGroupColl.FirstOrDefault();
            }
        }
        private bool AlignmentChangedRelease() {
            return true;
        }
        /// <summary>
        /// The settings are applied to the drawing before they are saved. Only after both steps do
        /// the OK result and Close run, so a throw in either call leaves the dialog open.
        /// </summary>
        private void Execute(object obj) {
            _c3dSrv.SetStationCtrlData(Settings, this);
            _ioSrv.Write(_settings, _settingPath);
            DialogResult = DialogResult.OK;
            Window.Close();
        }
        private bool CanExecute(object obj) {
            return true;
        }
        /// <summary>
        /// Cancel writes nothing, so changes made in the dialog are not saved to the settings file.
        /// </summary>
        private void Cancel(object obj) {
            DialogResult = DialogResult.Cancel;
            Window.Close();
        }
        private bool CanCancel(object obj) {
            return true;
        }
        /// <summary>
        /// Loads the help text from the station control help path and shows it in a help window.
        /// Its title is the help prefix plus this dialog's title.
        /// </summary>
        private void HelpCmdExecute(object obj) {
            try {
                HelpCmdVM vm = new(_ioSrv.GetHelpCmdRtfFile(SD.SUB_PATH_STATION_CTRL));
                vm.Title = SD.PRFX_HELP_CMD + GetDialogTitle();
                _ = _plSrv.ShowHelpCmd(vm);
            }
            catch (Exception ex) {
                _logSrv.Err(ex.Message + SD.ERR_SHOW_HELP);
                _dlgSrv.ShowWrn(GetDialogTitle() + SD.DLG_HELP_NOT_AVAIL_TITLE, ex.Message ?? "");
            }
        }
        private bool CanHelpCmdExecute(object obj) {
            return true;
        }
        /// <summary>
        /// Saves the current settings to the same file the constructor reads, so they can be saved
        /// without running Execute.
        /// </summary>
        public void WriteSettings() {
            _ioSrv.Write(Settings, _settingPath);
        }
        public override string GetDialogTitle() {
            return $"{Title}{TITLE_HYPHEN}{Version}";
        }
        /// <summary>
        /// Looks up the progress bar by name on each call, so the window must contain an element
        /// named "pbStatus". DoEvents pumps messages so the bar repaints while the caller keeps the UI
        /// thread busy. Value is set before Maximum, so a value above the previous maximum can be
        /// clamped by the control.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("tcad_upb")]
        public void UpdateProgressBar(double _ProgressMaximum, double _ProgressValue, bool _IsIndeterminate) {
            var progressBar = (System.Windows.Controls.ProgressBar)Window.FindName("pbStatus");
            progressBar.Visibility = System.Windows.Visibility.Visible;
            progressBar.Value = _ProgressValue;
            progressBar.Maximum = _ProgressMaximum;
            // While IsIndeterminate is true, WPF shows a running animation and does not display
            // Value.
            progressBar.IsIndeterminate = _IsIndeterminate;
            progressBar.UpdateLayout();
            Application.DoEvents();
        }
    }
}
