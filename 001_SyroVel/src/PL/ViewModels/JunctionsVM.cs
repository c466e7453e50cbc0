/*
 * Drives a dialog that shows junction items as a tree of checkable entries and keeps the user's
 * check marks between sessions. The constructor builds the commands, sets the settings file path,
 * sets the window title and then loads data. Loading takes the junction list from _c3dSrv as the
 * base. Saved check states are applied only when the saved list equals that base list item for
 * item. The select and unselect commands walk the tree recursively through SubItems. WriteSettings
 * maps the current tree back to DTOs and writes them to the same path, which is where the next
 * load reads them.
 */
using SyroVel.BLL.CtxMenus.MultiView;
using static SyroVel.Const;
using SyroVel.PL.Core.Cmd;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.Junctions;
using SyroVel.PL.Views;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyroVel.PL.ViewModels
{
    public class JunctionsVM : BaseDialogVM, ICommandInfo
    {
        #region[ Atributy ]

        /// <summary>
        /// The constructor joins this name with AppPath.AppDataC3DILDir. InitializeData and
        /// WriteSettings both use the resulting path.
        /// </summary>
        private const string JsonName = "JunctionsSettings.data";
        /// <summary>
        /// Appended to SD.APP_NAME to form the default Title; with an app name of "App" the Title
        /// becomes "App - Junctions".
        /// </summary>
        private const string C3dPropControl = " - Junctions";
        JunctionsCollectionsM _junctionsColl;
        private JunctionsSettingsM _settings;
        private bool _isHelpEnabled;
        private readonly string _filePathSettings;


        #endregion

        #region[ Observable properties ]

        private string _title = $"{SD.APP_NAME}{C3dPropControl}";
        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// The constructor overwrites this default by assigning the field directly, so no change
        /// notification is raised for it at construction.
        /// </summary>
        private Version _version = new Version(2024, 1, 1);
        public Version Version
        {
            get { return _version; }
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }



        /// <summary>
        /// The starting size is the same as the MinHeight and MinWidth values below.
        /// </summary>
        private double _height = 460;

        public double Height
        {
            get { return _height; }
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        private double _width = 520;

        public double Width
        {
            get { return _width; }
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        private double _minHeight = 460;

        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        private double _minWidth = 520;

        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public JunctionsCollectionsM Collections
        {
            get { return _junctionsColl; }
            set
            {
                SetProperty(ref _junctionsColl, value);
                OnPropertyChanged(nameof(Collections));
            }
        }

        /// <summary>
        /// Holds the junction tree that the select commands, InitializeData and WriteSettings all
        /// work on. It stays null until InitializeData assigns it.
        /// </summary>
        public JunctionsSettingsM Settings
        {
            get { return _settings; }
            set
            {
                SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        public bool IsHelpEnabled
        {
            get { return _isHelpEnabled; }
            set
            {
                SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }


        #endregion

        #region[ Konstruktory ]
        /// <summary>
        /// The order matters here. The version field must be set before GetDialogTitle runs, and
        /// the path must be set before InitializeData reads it. With version 2024.1.1 and the
        /// default Title, WindowTitle becomes "App - Junctions [2024.1.1]".
        /// </summary>
        public JunctionsVM(Version version) 
        {
            this._version = version;
            InitializeRelayCommands();

            _filePathSettings = System.IO.Path.Combine(AppPath.AppDataC3DILDir, JsonName) ?? "";

            WindowTitle = GetDialogTitle();
            InitializeData();
            IsHelpEnabled = false;
        }


        #endregion

        #region[ Commands ]

        public RelayCommand SelectAllCmd { get; private set; }
        public RelayCommand UnSelectAllCmd { get; private set; }
        public RelayCommand<object> ExecuteCmd { get; set; }
        public RelayCommand<object> CancelCmd { get; set; }
        public override RelayCommand<object> HelpCmd { get; set; }
        public override RelayCommand<object> UrlOpenCmd { get; set; }

        private void InitializeRelayCommands()
        {
            // Every guard shown returns true, so these commands are always enabled.
            SelectAllCmd = new RelayCommand(SelectAll,  CanSelectAll);
            UnSelectAllCmd = new RelayCommand(UnSelectAll, CanUnSelectAll);
            HelpCmd = new RelayCommand<object>(ShowHelp, CanShowHelp);
        }

        #region[ Abstract methods implementations ]

        private void SelectAll()
        {
            // ToList copies only the top level into a new list. The JunctionM objects are shared,
            // so the IsChecked changes land in Settings. A null JunctionsColl makes ToList throw.
            SelectChildren(Settings.JunctionsColl.ToList());
        }

        private bool CanSelectAll()
        {
            return true;
        }
        /// <summary>
        /// Depth-first walk: each item is checked before its SubItems, and a null list or null
        /// SubItems ends that branch. For example, one root with two children and one grandchild
        /// sets four items.
        /// </summary>
        private void SelectChildren(List<JunctionM> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.IsChecked = true;
                    if (item.SubItems != null)
                    {
                        SelectChildren(item.SubItems);
                    }
                }
            }
        }

        private void UnSelectAll()
        {
            UnSelectChildren(Settings.JunctionsColl.ToList());
        }

        private bool CanUnSelectAll()
        {
            return true;
        }

        /// <summary>
        /// Mirror of SelectChildren. It clears IsChecked on every reachable item using the same
        /// depth-first order and the same null handling.
        /// </summary>
        private void UnSelectChildren(List<JunctionM> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.IsChecked = false;
                    if (item.SubItems != null)
                    {
                        UnSelectChildren(item.SubItems);
                    }
                }
            }
        }



        /// <summary>
        /// Looks up the help RTF file by the key below. Any exception is logged with
        /// ErrCodes.ERR_B000 appended and shown as a warning, and it is not rethrown.
        /// </summary>
        private void ShowHelp(object obj)
        {
            try
            {
                // The help title reuses the dialog title, for example "Help - App - Junctions
                // [2024.1.1]".
                HelpCmdVM vm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("CSH_ADSK_CreateJunctions"))
                {
                    Title = "Help - " + GetDialogTitle(),
                    
                };
                _plSrv.ShowHelpCmd(vm);
            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message + ErrCodes.ERR_B000);
                _dlgSrv.ShowWrn(GetDialogTitle() + " Error", ex.Message ?? "");
            }
        }

        private bool CanShowHelp(object? obj)
        {
            return true;
        }

        public override string GetDialogTitle()
        {
            // Version formats through Version.ToString, so new Version(2024, 1, 1) appears as
            // "2024.1.1".
            return $"{Title} [{Version}]";
        }

        #endregion
        #endregion

        #region[ Inicializace dat pro Dialog a prevod do VM ]

        /// <summary>
        /// There are three outcomes. Matching saved data gives fresh data with the saved check
        /// marks. A mismatch or any exception gives plain service data. A missing file also gives
        /// plain service data.
        /// </summary>
        private void InitializeData()
        {
            string path = _filePathSettings;
          
            // Kontrola existence souboru
            if (new FileInfo(path).Exists)
            {
                try
                {
                    // An exception from the read, from the service call or from the mapping falls
                    // to the catch below, which reloads from the service.
                    var userData = _ioSrv.Read<System.Collections.ObjectModel.ObservableCollection<JunctionDto>>(path);
                    var fileData = _c3dSrv.GetJunctionsData().JunctionsColl;
                    var fileDataDto = JunctionMapper.ToDtoCollection(fileData);
                    // porovnej, pokud jsou VŠECHNY položky stejné, pak je načti
                    if (userData != null && AreJunctionDtosEqual(userData.ToList(), fileDataDto.ToList()))
                    {
                        Settings = new JunctionsSettingsM();
                        // Check states are copied from the saved DTOs onto the freshly fetched
                        // JunctionM objects, so the tree structure always comes from the service
                        // and only IsChecked comes from the file.
                        JunctionMapper.UpdateIsCheckedFromDto(fileData, userData);
                        Settings.JunctionsColl = fileData;
                        
                    }
                    else
                    {
                        // Nacitani dat z DLL / hardcoded data
                        Settings = _c3dSrv.GetJunctionsData();
                    }
                }
                catch (Exception)
                {
                    // Nacitani dat z DLL / hardcoded data
                    Settings = _c3dSrv.GetJunctionsData();

                }
            }
            else
            {
                // Nacitani dat z DLL / hardcoded data
                Settings = _c3dSrv.GetJunctionsData();
            }
        }

        /// <summary>
        /// The comparison is order-sensitive and relies on JunctionDto.Equals for each pair. For
        /// example, [A, B] against [B, A] gives false even though the items are the same. The count
        /// check returns early before SequenceEqual runs.
        /// </summary>
        public static bool AreJunctionDtosEqual(
    List<JunctionDto> one,
    List<JunctionDto> two)
        {
            // Симетричне порівняння:
            // - обидва null -> true
            // - один null (інший ні) -> false
            // - різна кількість елементів -> false
            // - інакше порівняй послідовно кожен елемент
            if (one == null && two == null)
                return true;
            if (one == null || two == null)
                return false;
            if (one.Count != two.Count)
                return false;

            // Семантика SequenceEqual: однаковий порядок і рівні елементи (через Equals елементів)
            return one.SequenceEqual(two);
        }
        /// <summary>
        /// Zápis aktuálních dat do souboru
        /// </summary>
        public void WriteSettings()
        {
            // Převod na dto a následný zápis JSON
            var dto = JunctionMapper.ToDtoCollection(Settings.JunctionsColl);
            // The file written here is the one InitializeData later reads as a JunctionDto
            // collection and compares against fresh service data before restoring check marks.
            _ioSrv.Write(dto, _filePathSettings);
        }

        #endregion
    }
}
