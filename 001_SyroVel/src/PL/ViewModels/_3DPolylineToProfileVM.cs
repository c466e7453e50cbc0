/*
 * Backs the 3D polyline to profile dialog, holding its title, assembly version, size values, and
 * the collections and settings models. The constructor creates its own drawing, dialog and file
 * services, reads the settings file path, sets defaults, and only then wires the commands, so the
 * command properties stay null until InitCommands runs. Select opens a child selection dialog that
 * is given this view model, while Execute and Cancel pass the current drawing to the base class.
 * Settings are read and written at a single path through UIInitBySettingsFile and WriteSettings.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.CUI.DF_3DPolylineToProfile;
using SyroVel.Enums.COEnums;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models._3DPolylineToProfile;
using SyroVel.Services;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;

namespace SyroVel.PL.ViewModels
{
    public partial class _3DPolylineToProfileVM : BaseVM , ICommandInfo
    {
        readonly IC3DDataAccess _c3DSrv;
        readonly IDialogService _dlgSrv;
        readonly IDataIOService _ioSrv;
        /// <summary>
        /// This path comes from PathUtil and is used for both reading and writing the settings, so
        /// both always address the same file.
        /// </summary>
        readonly string _cmdSettingFilePath;
        private string _title;
        private Version _version;
        private double _height;
        private double _width;
        private double _minHeight;
        private double _minWidth;

        private _3DPolylineToProfileCollectionsM _collections;
        private _3DPolylineToProfileSettingsM _settings;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public Version Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinHeight
        {
            get => _minHeight;
            set
            {
                _minHeight = value;
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MinWidth
        {
            get => _minWidth;
            set
            {
                _minWidth = value;
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public _3DPolylineToProfileCollectionsM Collections
        {
            get => _collections;
            set
            {
                _collections = value;
                OnPropertyChanged(nameof(Collections));
            }
        }

        public _3DPolylineToProfileSettingsM Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        public _3DPolylineToProfileVM()
        {
            _c3DSrv = new C3DDataAccess();
            _dlgSrv = new DialogService();
            _ioSrv = new DataIOService();
            _cmdSettingFilePath = PathUtil.Get3DPolylineToProfileSettingFullPath();

            _title = "DF - 3D Polyline To Profile";
            // If the assembly reports no version, _version stays null and Version returns null.
            var curVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (curVersion != null)
                _version = curVersion;

            _height = 300;
            _width = 540;
            _minHeight = 350;
            _minWidth = 540;
            _collections = new _3DPolylineToProfileCollectionsM();
            _settings = new _3DPolylineToProfileSettingsM();

            // Runs last, after the services exist, because the command handlers use _c3DSrv and
            // _dlgSrv.
            InitCommands();
        }

        #region Commands

        public RelayCommand<object>? Select3DPolylinesCmd { get; private set; }
        public RelayCommand<object>? ExecuteCmd { get; set; }
        public RelayCommand<object>? CancelCmd { get; set; }

        private void InitCommands()
        {
            // Every command's CanExecute returns true, so controls bound to these commands are
            // never disabled by this view model.
            ExecuteCmd = new RelayCommand<object>(OnExecute, CanExecute);
            Select3DPolylinesCmd = new RelayCommand<object>(OnSelect3DPolylines, CanSelect3DPolylines);
            CancelCmd = new RelayCommand<object>(OnCancel, CanCancel);

        }

        private void OnSelect3DPolylines(object arg)
        {
            // A new selection view model is created on each call and receives this instance.
            _3DPolylineToProfileVSVM vm = new _3DPolylineToProfileVSVM(this);
            _dlgSrv.ShowDialog3DPolylineToProfileSelectView(vm);
        }

        private bool CanSelect3DPolylines(object arg) => true;

        private void OnExecute(object arg)
        {
            // The result is typed as nullable and is passed to the base class without a check
            // here.
            Document? curDoc = _c3DSrv.AC3DApp.GetCurDWG();
            base.ExecuteCommand(this, curDoc);
        }

        private bool CanExecute(object arg) => true;

        private void OnCancel(object arg)
        {
            Document? curDoc = _c3DSrv.AC3DApp.GetCurDWG();
            base.CancelCommand(this, curDoc);
        }
        private bool CanCancel(object arg) => true;
        #endregion Commands

        #region Functions
        /// <summary>
        /// Drops the first five characters, so "DF - 3D Polyline To Profile" becomes "3D Polyline
        /// To Profile". A Title shorter than five characters would make Substring throw.
        /// </summary>
        public string GetDialogTitle() => Title.Substring(5);
        private void UIInitBySettingsFile()
        {
            Object settingsObj;
            // On NoError, the loaded object replaces Settings and must be a
            // _3DPolylineToProfileSettingsM, or the cast throws. On a missing file or a failed
            // deserialize, Settings keeps the constructor defaults and an alert says so. Any other
            // result does nothing.
            switch (_ioSrv.ReadFromCmdSettingFile(_cmdSettingFilePath, out settingsObj))
            {
                case HReadFromCmdSettingFileResult.NoError:
                    Settings = (_3DPolylineToProfileSettingsM)settingsObj;
                    break;
                case HReadFromCmdSettingFileResult.ErrorFileNotFound:
                    _dlgSrv.ShowAlertDialog("Default setting");
                    break;
                case HReadFromCmdSettingFileResult.ErrorDeserialize:
                    _dlgSrv.ShowAlertDialog("Error reading settings" + Environment.NewLine + "Use default setting");
                    break;
            }
        }

        public void WriteSettings()
        {
            // Saves whatever Settings holds at the moment, including an instance that was loaded
            // from the file.
            _ioSrv.WriteToCmdSettingFile(_cmdSettingFilePath, Settings);
        }

        #endregion Functions
    }
}
