/*
 * Backs a dialog that lists road slope calculation entries, taken from the drawing through the
 * Civil 3D service, so the user can set IsSelected and IsDeletePrev on each. The constructor loads
 * the drawing entries first and then merges them with choices stored in a settings file under the
 * application data folder, matching entries by name and profile name. Select-all and unselect-all
 * set IsSelected across the shown list. Execute merges the current choices back into the file and
 * closes with OK, while Cancel closes without saving. The help command opens an RTF page and
 * reports any failure as a warning.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using System.Windows.Forms;

using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.RoadSlopeCalc;
using SyroVel.PL.Views;

using CommunityToolkit.Mvvm.Input;

using static SyroVel.Common.Const;
using static SyroVel.Utils.AppPath;

namespace SyroVel.PL.ViewModels
{
    public class RoadSlopeCalcVM : BaseDialogVM, ICommandInfo
    {
        private const string _c3dMenuName = " - Road Slope Calc";
        private const string _settingsFileName = "RoadSlopeCalcSettings.data";

        /// <summary>
        /// Full path of the settings file, fixed in the constructor and used by every read and
        /// write below.
        /// </summary>
        private readonly string _settingsPath;

        ///////////////////////////////////////// MODEL F I E L D S /////////////////////////////////////////////
        private string _title = $"{SD.APP_NAME} - Road Slope Calc";
        private Version _version = new Version(2, 0, 0, 0);

        private double _height = 500.0D;
        private double _width = 500.0D;

        private double _minHeight = 500.0D;
        private double _minWidth = 500.0D;

        private RoadSlopeCalcCollectionsM _collections;
        /// <summary>
        /// Null until ReadSettings runs in the constructor; after that it holds either the stored
        /// choices or defaults built from the drawing entries.
        /// </summary>
        private RoadSlopeCalcSettingsM? _settings;
        private bool _isHelpEnabled;


        ///////////////////////////////////////// M O D E L   P R O P E R T I E S /////////////////////////////////////////////
        public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }
        public Version Version { get => _version; set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); } }

        public double Height { get => _height; set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); } }
        public double Width { get => _width; set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); } }
        public double MinHeight { get => _minHeight; set { SetProperty(ref _minHeight, value); OnPropertyChanged(nameof(MinHeight)); } }
        public double MinWidth { get => _minWidth; set { SetProperty(ref _minWidth, value); OnPropertyChanged(nameof(MinWidth)); } }

        public RoadSlopeCalcCollectionsM Collections
        {
            get => _collections;
            set { SetProperty(ref _collections, value); OnPropertyChanged(nameof(Collections)); }
        }
        public RoadSlopeCalcSettingsM? Settings { get => _settings; set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); } }

        public bool IsHelpEnabled { get => _isHelpEnabled; set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); } }


        ///////////////////////////////////////// CONSTRUCTORS /////////////////////////////////////////////
        public RoadSlopeCalcVM()
        {
            CreateCommands();

            _settingsPath = Path.Combine(AppDataC3DILDir, _settingsFileName) ?? "";

            // Title and Version still hold their field initializers here, so the title ends in "
            // v.2.0.0.0".
            WindowTitle = GetDialogTitle();

            // The drawing entries must be loaded before ReadSettings, because both the defaults
            // and ValidateSettings are built from Collections.
            _collections = _c3dSrv.GetRoadSlopeCalcData();

            ReadSettings();

            IsHelpEnabled = false;
        }

        ///////////////////////////////////////// M E T H O D S /////////////////////////////////////////////
        private void ReadSettings()
        {
            string fullName = _settingsPath;
            FileInfo fi = new FileInfo(fullName);

            // A missing file means no stored choices yet. Defaults are built from the drawing
            // entries and written at once, so SaveSettings can later read the file back.
            if (fi.Exists)
            {
                _settings = _ioSrv.Read<RoadSlopeCalcSettingsM>(fullName);

                // Stored entries are not shown as they are; they are reconciled with what the
                // drawing holds now.
                ValidateSettings();
            }
            else
            {
                _settings = RoadSlopeCalcSettingsM.GetDefaults(_collections);

                _ioSrv.Write(_settings, fullName);
            }
        }

        private void ValidateSettings()
        {
            // The stored list is kept aside before it is replaced, so old choices can still be
            // looked up in it.
            ObservableCollection<RoadSlopeCalcM> settingsColl = Settings.RoadSlopeCalcColl;

            // From here Settings and Collections share one collection instance. The list shown
            // therefore matches the drawing's current entries, and stored entries for items the
            // drawing no longer has drop out of the view; they stay in the file, because
            // SaveSettings merges rather than replaces.
            Settings.RoadSlopeCalcColl = Collections.RoadSlopeCalcColl;

            foreach (RoadSlopeCalcM col in Settings.RoadSlopeCalcColl)
            {
                // An entry matches only when both Name and ProfileName are equal, compared
                // ordinally and case-sensitive. For example, a stored selected ("A","P1") marks
                // drawing entry ("A","P1") selected but leaves ("A","P2") as the drawing data gave
                // it. When several stored entries match, the first one wins.
                var settingsKf = settingsColl.ToList().Where(x => string.Equals(x.Name, col.Name) && string.Equals(x.ProfileName, col.ProfileName));

                if (settingsKf.Count() > 0)
                {
                    col.IsSelected = settingsKf.First().IsSelected;
                    col.IsDeletePrev = settingsKf.First().IsDeletePrev;
                }
            }
        }

        ///////////////////////////////////////// RelayCommands /////////////////////////////////////////////
        public RelayCommand SelectAllRoadSlopeCalcCmd { get; private set; }
        public RelayCommand UnSelectAllRoadSlopeCalcCmd { get; private set; }

        public RelayCommand<object> ExecuteCmd { get; private set; }
        public RelayCommand<object> CancelCmd { get; private set; }

        public override RelayCommand<object> HelpCmd { set; get; }
        public override RelayCommand<object> UrlOpenCmd { set; get; }

        private void CreateCommands()
        {
            SelectAllRoadSlopeCalcCmd = new RelayCommand(SelectAllRoadSlopeCalcExecute, SelectAllRoadSlopeCalcCanExecute);
            UnSelectAllRoadSlopeCalcCmd = new RelayCommand(UnSelectAllRoadSlopeCalcExecute, UnSelectAllRoadSlopeCalcCanExecute);

            ExecuteCmd = new RelayCommand<object>(ExecuteExecute, ExecuteCanExecute);
            CancelCmd = new RelayCommand<object>(CancelExecute, CancelCanExecute);

            HelpCmd = new RelayCommand<object>(HelpExecute, HelpCanExecute);
        }

        /// <summary>
        /// Acts on Settings.RoadSlopeCalcColl. Once ValidateSettings has run, this is the same
        /// instance as Collections.RoadSlopeCalcColl, so both see the change.
        /// </summary>
        private void SelectAllRoadSlopeCalcExecute()
        {
            foreach (RoadSlopeCalcM tb in Settings.RoadSlopeCalcColl)
            {
                tb.IsSelected = true;
            }
        }

        private bool SelectAllRoadSlopeCalcCanExecute()
        {
            return true;
        }

        private void UnSelectAllRoadSlopeCalcExecute()
        {
            foreach (RoadSlopeCalcM tb in Settings.RoadSlopeCalcColl)
            {
                tb.IsSelected = false;
            }
        }

        private bool UnSelectAllRoadSlopeCalcCanExecute()
        {
            return true;
        }


        private void ExecuteExecute(object parameter)
        {
            // Choices are written only on this path; CancelExecute closes without touching the
            // file.
            SaveSettings();

            DialogResult = DialogResult.OK;

            ((System.Windows.Window)Window).Close();
        }

        private bool ExecuteCanExecute(object parameter)
        {
            return true;
        }

        private void CancelExecute(object parameter)
        {
            DialogResult = DialogResult.Cancel;

            ((System.Windows.Window)Window).Close();
        }

        private bool CancelCanExecute(object parameter)
        {
            return true;
        }

        private void HelpExecute(object parameter)
        {
            try
            {
                // Any failure while loading or showing the help file is logged and shown as a
                // warning, instead of escaping the command.
                HelpCmdVM hvm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("Road-Slope-Calc.rtf"));
                hvm.Title = $"{_appName} - " + GetDialogTitle();

                _plSrv.ShowHelpCmd(hvm);
            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message + _methodErr);

                _dlgSrv.ShowWrn(GetDialogTitle() + _apiNotInit, ex.Message ?? "");
            }
        }

        private bool HelpCanExecute(object parameter)
        {
            return true;
        }

        ///////////////////////////////////////// METHODS /////////////////////////////////////////////
        private void SaveSettings()
        {
            // The file is read again rather than Settings being written directly, so stored
            // entries for items absent from this drawing are kept. The file exists by now, since
            // ReadSettings writes it when it is missing.
            ObservableCollection<RoadSlopeCalcM> settingsNews = (_ioSrv.Read<RoadSlopeCalcSettingsM>(_settingsPath)).RoadSlopeCalcColl;

            foreach (RoadSlopeCalcM col in Settings.RoadSlopeCalcColl)
            {
                // Uses the same Name and ProfileName match as ValidateSettings. Matched stored
                // entries take the current flags and unmatched current entries are appended; this
                // method never removes an entry, so the file only grows.
                var settingsKf = settingsNews.ToList().Where(x => string.Equals(x.Name, col.Name) && string.Equals(x.ProfileName, col.ProfileName));

                if (settingsKf.Count() == 0)
                {
                    settingsNews.Add(col);
                }
                else
                {
                    settingsKf.First().IsSelected = col.IsSelected;
                    settingsKf.First().IsDeletePrev = col.IsDeletePrev;
                }
            }

            RoadSlopeCalcSettingsM settingsNewsM = new RoadSlopeCalcSettingsM(settingsNews);

            _ioSrv.Write(settingsNewsM, _settingsPath);
        }

        public void WriteSettings()
        {
            // Unlike SaveSettings, this writes the current Settings as a whole, so stored entries
            // that are not in the current list are not kept.
            _ioSrv.Write(Settings, _settingsPath);
        }

        public override string GetDialogTitle()
        {
            // For example, "<Title> v.2.0.0.0".
            return $"{Title} v.{Version}";
        }
    }
}
