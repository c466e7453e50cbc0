/*
 * Backs a dialog that, for a chosen point group and alignment, turns each COGO point's marker and
 * label to follow the alignment's direction at that point's station. Execute checks that a point
 * group is selected and opens a transaction from the Civil 3D service. It then projects every
 * point of the group onto the alignment to get station and offset, reads the alignment's direction
 * there, folds that angle into a half-turn and writes it to both rotations. Points the alignment
 * cannot project are logged and skipped, while other errors are logged and end the loop. Settings
 * are then written to a file under the application data folder and the dialog closes with OK.
 */
using System;
using System.IO;

using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.RotatePointsByAlignment;
using SyroVel.PL.Views;

using CommunityToolkit.Mvvm.Input;

using static SyroVel.Common.Const;
using static SyroVel.Utils.AppPath;

namespace SyroVel.PL.ViewModels
{
    public class RotatePointsByAlignmentVM : BaseDialogVM, ICommandInfo
    {
        private const string _c3dMenuName = " - Rotate Points By Alignment";
        private const string _settingsFileName = "RotatePointsByAlignmentSettings.data";

        private const string _pointGroupNotSelectedMessage = "Select Point Group first";

        /// <summary>
        /// Full path of the settings file, fixed in the constructor and used by every write below.
        /// </summary>
        private readonly string _settingsPath;

        ///////////////////////////////////////// MODEL F I E L D S /////////////////////////////////////////////
        private string _title = $"{SD.APP_NAME} - Rotate Points By Alignment";
        private Version _version = new Version(2, 0, 0, 0);

        private double _height = 160.0D;
        private double _width = 360.0D;

        private double _minHeight = 160.0D;
        private double _minWidth = 360.0D;

        private RotatePointsByAlignmentCollectionsM _collections;
        private RotatePointsByAlignmentSettingsM? _settings;
        private bool _isHelpEnabled;


        ///////////////////////////////////////// M O D E L   P R O P E R T I E S /////////////////////////////////////////////
        public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }
        public Version Version { get => _version; set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); } }

        public double Height { get => _height; set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); } }
        public double Width { get => _width; set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); } }
        public double MinHeight { get => _minHeight; set { SetProperty(ref _minHeight, value); OnPropertyChanged(nameof(MinHeight)); } }
        public double MinWidth { get => _minWidth; set { SetProperty(ref _minWidth, value); OnPropertyChanged(nameof(MinWidth)); } }

        public RotatePointsByAlignmentCollectionsM Collections
        {
            get => _collections;
            set { SetProperty(ref _collections, value); OnPropertyChanged(nameof(Collections)); }
        }
        public RotatePointsByAlignmentSettingsM? Settings { get => _settings; set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); } }

        public bool IsHelpEnabled { get => _isHelpEnabled; set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); } }


        ///////////////////////////////////////// CONSTRUCTORS /////////////////////////////////////////////
        public RotatePointsByAlignmentVM()
        {
            CreateCommands();

            _settingsPath = Path.Combine(AppDataC3DILDir, _settingsFileName) ?? "";

            WindowTitle = GetDialogTitle();

            // Loaded before ReadSettings, which builds default settings from Collections.
            _collections = _c3dSrv.GetRotatePointsByAlignmentData();

            ReadSettings();

            IsHelpEnabled = false;
        }

        ///////////////////////////////////////// M E T H O D S /////////////////////////////////////////////
        private void ReadSettings()
        {
            string fullName = _settingsPath;
            FileInfo fi = new FileInfo(fullName);

            if (fi.Exists)
            {
                _settings = _ioSrv.Read<RotatePointsByAlignmentSettingsM>(fullName);
            }

            Settings = RotatePointsByAlignmentSettingsM.GetDefaults(Collections);

            _ioSrv.Write(_settings, fullName);
        }

        ///////////////////////////////////////// RelayCommands /////////////////////////////////////////////
        public RelayCommand<object> ExecuteCmd { get; private set; }
        public RelayCommand<object> CancelCmd { get; private set; }

        public override RelayCommand<object> HelpCmd { set; get; }
        public override RelayCommand<object> UrlOpenCmd { set; get; }

        private void CreateCommands()
        {
            ExecuteCmd = new RelayCommand<object>(ExecuteExecute, ExecuteCanExecute);
            CancelCmd = new RelayCommand<object>(CancelExecute, CancelCanExecute);

            HelpCmd = new RelayCommand<object>(HelpExecute, HelpCanExecute);
        }

        private void ExecuteExecute(object parameter)
        {
            // Only the point group is checked here. Returning before Close keeps the dialog open
            // after the message, so the user can pick one.
            if (Settings.SelectedPointGroup == null)
            {
                _dlgSrv.ShowMsg(Title, _pointGroupNotSelectedMessage);
                return;
            }

            // Declared outside the loop because the alignment calls return their results through
            // ref; each point overwrites all of them.
            double offset = 0.0D;
            double station = 0.0D;
            double easting = 0.0D;
            double northing = 0.0D;
            double rotation = 0.0D;

            try
            {
                // The transaction is committed only when the service sets needsCommit. Any
                // exception that escapes the per-point catch skips that commit.
                using (Transaction tr = _c3dSrv.GetTransaction_v2(out bool needsCommit))
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;

                    ObjectId PointGroupId = ObjectId.Null;
                    // Looks up the group by the selected item's name; the result is compared with
                    // ObjectId.Null before it is used.
                    PointGroupId = civDoc.PointGroups[Settings.SelectedPointGroup.Name];

                    if (PointGroupId != ObjectId.Null)
                    {
                        PointGroup pg = PointGroupId.GetObject(OpenMode.ForRead) as PointGroup;

                        if (pg != null)
                        {
                            // The alignment is opened read-only; only the COGO points are opened
                            // for write, one at a time inside the loop.
                            Alignment al = _c3dSrv.ReadAlignment(Settings.SelectedAlignment.Name, OpenMode.ForRead);

                            if (al != null)
                            {
                                // The group yields point numbers, so each one is turned back into
                                // a COGO point id through the drawing's point collection.
                                uint[] points = pg.GetPointNumbers();
                                if (points.Length > 0)
                                {
                                    for (uint point = 0; point < points.Length; point++)
                                    {
                                        try
                                        {
                                            ObjectId cpId = civDoc.CogoPoints.GetPointByPointNumber(points[point]);
                                            CogoPoint cp = tr.GetObject(cpId, OpenMode.ForWrite) as CogoPoint;

                                            // Projects the point onto the alignment to get its
                                            // station and offset. It then asks for the location at
                                            // that station and offset with a tolerance of 0.01;
                                            // the last ref value returned is the alignment's
                                            // direction there, and it becomes the point's
                                            // rotation.
                                            al.StationOffset(cp.Easting, cp.Northing, ref station, ref offset);
                                            al.PointLocation(station, offset, 0.01, ref easting, ref northing, ref rotation);

                                            // Angle000To360 gives 5π/2 minus the direction, and
                                            // any result in (π/2, 3π/2] is then turned back by π.
                                            // For example, 5π/4 (≈3.927) becomes 2π − 3π/4 = 5π/4,
                                            // which lies in that range, so π/4 (≈0.785) is stored.
                                            rotation = Angle000To360(rotation);
                                            if (rotation > 0.5 * Math.PI && rotation <= 1.5 * Math.PI) rotation = rotation - Math.PI;

                                            // Marker and label always receive the same angle.
                                            cp.MarkerRotation = rotation;
                                            cp.LabelRotation = rotation;

                                        }
                                        catch (PointNotOnEntityException ex)
                                        {
                                            _logSrv.Err($"PointNotOnEntityException {ex.Message}{_methodErr}");
                                        }
                                    }
                                }
                            }

                        }

                    }


                    if (needsCommit) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message + _methodErr);
            }


            // Settings are written and the dialog closes with OK even when the run above ended in
            // a logged error.
            _ioSrv.Write(Settings, _settingsPath);

            DialogResult = DialogResult.OK;

            ((System.Windows.Window)Window).Close();
        }

        /// <summary>
        /// Returns 2π − (angle − π/2), with 2π and π/2 built from Math.Atan(1) = π/4. For example,
        /// an input of π/2 yields 2π.
        /// </summary>
        private double Angle000To360(double angleInRdn)
        {
            return (Math.Atan(1) * 8) - (angleInRdn - Math.Atan(1) * 2);
        }

        private bool ExecuteCanExecute(object parameter)
        {
            return true;
        }

        private void CancelExecute(object parameter)
        {
            // Closes without writing settings or changing any point.
            DialogResult = DialogResult.Cancel;

            ((System.Windows.Window)Window).Close();
        }

        private bool CancelCanExecute(object parameter)
        {
            return true;
        }

        private void HelpExecute(object parameter)
        {
            // A missing help file or a display failure is logged and shown as a warning, instead
            // of escaping the command.
            try
            {
                HelpCmdVM hvm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("Rotate-Points-By-Alignment.rtf"));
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
        public override string GetDialogTitle()
        {
            // For example, "<Title> v.2.0.0.0", matching the window title set in the constructor.
            return $"{Title} v.{Version}";
        }

        public void WriteSettings()
        {
            // Writes the current Settings to the settings file as they are, replacing whatever was
            // stored there.
            _ioSrv.Write(Settings, _settingsPath);
        }

    }
}
