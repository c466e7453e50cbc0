/*
 * Drives a WPF dialog that lays a rotated rectangular grid over a Civil 3D TIN volume surface and
 * writes the results into the drawing and into report files. The point and angle commands close
 * the window so the user can pick in the drawing, store the picks in Settings, and reopen the same
 * view model through _plSrv; Settings is loaded from a file under the application data folder and
 * saved back when Execute runs. On Execute, all layers are unlocked, earlier report objects for
 * the same surface are optionally erased by their XData, and AddExtraPoint does the main work.
 * AddExtraPoint measures cut and fill for every grid cell, labels nodes and cells with attributed
 * blocks, draws the grid lines, adds up to two tables and writes CSV or Excel files next to the
 * drawing; the layer locks are then restored. Every created entity carries XData naming the
 * selected surface, which is what the erase step searches for on the next run.
 */
#region Using

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using WinForms = System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

#endregion

namespace SyroVel.PL.ViewModels
{
    using Autodesk.AECC.Interop.Land;
    using SyroVel.PL.Core;
    using SyroVel.PL.Core.Interfaces;
    using SyroVel.PL.Models.CompVolGridAnnot;
    using CommunityToolkit.Mvvm.Input;
    using OfficeOpenXml;

    /// <summary>
    /// Dialog view model for the grid volume command. Settings is the store that the bound
    /// properties, the point and angle picks and the Execute pipeline all read and write. Most of
    /// the Func region is reached from ExecuteExec through AddExtraPoint.
    /// </summary>
    public class CompVolGridAnnotVM : BaseDialogVM, ICommandInfo
    {
        /// <summary>
        /// Key passed to _ioSrv.GetHelpCmdRtfFile to locate the help document for this dialog.
        /// </summary>
        private const string CommandName = "CivilGridVolSurf";
        /// <summary>
        /// Appended to SD.APP_NAME to build the initial Title.
        /// </summary>
        private const string CaptionAppendix = " - Grid volume report (by TIN volume surface)";
        /// <summary>
        /// File name only; the constructor combines it with AppPath.AppDataC3DILDir to form
        /// _settingsFile.
        /// </summary>
        private const string SettingsFileName = "CompVolGridAnnotSettings.data";

        /// <summary>
        /// Backing field written by the IsBasePointSelected setter; the getter does not read it and
        /// computes its answer from Settings instead.
        /// </summary>
        private bool _isGridBasePointSelected;
        /// <summary>
        /// Backing field for IsNecessarilySelect; the getter returns
        /// Settings.IsNecessarilySelectAngle, so the setter copies the value there as well.
        /// </summary>
        private bool _isNecessarilySelect;
        /// <summary>
        /// Lists shown by the dialog, filled from _c3dSrv.GetCompVolGridAnnotData in the
        /// constructor; SurfaceStaticsticColl inside it is rebuilt by GetStatisticOfTINVolume
        /// whenever the surface changes.
        /// </summary>
        private CompVolGridAnnotCollectionsM _collections;
        /// <summary>
        /// Default collection view over Collections.TINVolumeColl, given a sort by Name in the
        /// constructor.
        /// </summary>
        private ICollectionView? _tinVolumeCollSorted;
        /// <summary>
        /// Persisted options: picked points, grid base point, angle in radians, step sizes, layer
        /// name and the output switches read by AddExtraPoint.
        /// </summary>
        private CompVolGridAnnotSettingsM _settings;
        /// <summary>
        /// Name of the chosen TIN volume surface; its setter mirrors it into
        /// Settings.SelectedTINVolume, which is the value Execute works from.
        /// </summary>
        private string? _selectedTINVolumeName;
        /// <summary>
        /// Selected line of the statistics list; its setter mirrors it into
        /// Settings.SurfaceStaticsticSelected.
        /// </summary>
        private string _surfaceStaticsticSelected;
        private bool _isHelpEnabled;
        /// <summary>
        /// Database of the document that was active when the dialog was built; used for the drawing
        /// extents and the current table style.
        /// </summary>
        private readonly Database _db;
        /// <summary>
        /// Full path of the settings file, read in ReadSettings and written by ExecuteExec and
        /// WriteSettings.
        /// </summary>
        private readonly string _settingsFile;
        /// <summary>
        /// Civil 3D drawing scale read once in the constructor. Every block reference is scaled by
        /// it, and table text, row heights, column widths and label offsets are multiplied by it;
        /// at scale 500 the crosshair block's 10-unit line becomes 5000 drawing units long.
        /// </summary>
        private double _drawingScale;

        /// <summary>
        /// Command backing fields; each is assigned once in InitializeRelayCommands, which the
        /// constructor calls first.
        /// </summary>
        private RelayCommand<object>? _lowerLeftPointCmd;
        private RelayCommand<object>? _upperRightPointCmd;
        private RelayCommand<object>? _additionalPointCmd;
        private RelayCommand<object>? _angleCmd;
        private RelayCommand<object>? _gridBasePointCoordCmd;
        private RelayCommand<object>? _executeCmd;
        private RelayCommand<object>? _cancelCmd;
        private RelayCommand<object>? _helpCmd;
        private RelayCommand<object>? _urlOpenCmd;

        /// <summary>
        /// Placeholder until the constructor assigns its Version argument.
        /// </summary>
        private Version version = new Version(2024, 1, 1);
        private string _title = $"{SD.APP_NAME}{CaptionAppendix}";
        /// <summary>
        /// Initial window size; the minimum sizes below start with the same values.
        /// </summary>
        private double _height = 760d;
        private double _width = 840d;
        private double _minHeight = 760d;
        private double _minWidth = 840d;

        /// <summary>
        /// One grid cell: whether the volume query found any cut or fill in it, its indices in the
        /// Grid array (rebased to the first data row and column after the scan), the cut and fill
        /// reported by GetBoundedVolumes, its centre in world coordinates and a row letter from
        /// NumToAlpha.
        /// </summary>
        private struct TVolumeCell
        {
            /// <summary>
            /// World position of the cell centre, the midpoint of the diagonal from its first to
            /// its third corner; the volume block is inserted here.
            /// </summary>
            public Point3d BasialPointRaschet;
            public bool IsCellData;
            /// <summary>
            /// X index of the cell in Grid; after the scan it becomes the offset from the first
            /// column with data and is shown as the cell number.
            /// </summary>
            public int CellRowK;
            /// <summary>
            /// Y index of the cell; after the scan it becomes the offset from the first row with
            /// data and feeds NumToAlpha for CellNameXK.
            /// </summary>
            public int CellColumnK;
            /// <summary>
            /// Cut volume of the cell, summed into the running totals of the volume table and the
            /// volume report.
            /// </summary>
            public double V1;
            /// <summary>
            /// Fill volume of the cell, summed the same way as V1.
            /// </summary>
            public double V2;
            public string CellNameXK;
        }

        /// <summary>
        /// One grid node, a corner shared by up to four cells. IsPointData is set when any cell
        /// touching the node had volume, and only such nodes get an elevation block, a table row
        /// and a report row. The three values are elevations sampled at the node and stay at -999
        /// when a sample could not be taken.
        /// </summary>
        private struct TGridNode
        {
            public bool IsPointData;
            /// <summary>
            /// X index of the node, later rebased to the first data column and shown as the node
            /// number.
            /// </summary>
            public int RowK;
            public string CellNameXK;
            /// <summary>
            /// Y index of the node, later rebased to the first data row and turned into the letter
            /// stored in CellNameXK.
            /// </summary>
            public int ColumnK;
            /// <summary>
            /// World position of the node, written by the scan for every corner of every visited
            /// cell.
            /// </summary>
            public Point3d BasialPointRaschet;
            /// <summary>
            /// Elevation of the TIN volume surface itself at the node.
            /// </summary>
            public double PointValue;
            /// <summary>
            /// Elevation of the comparison surface at the node.
            /// </summary>
            public double PointValue1;
            /// <summary>
            /// Elevation of the base surface at the node.
            /// </summary>
            public double PointValue2;
        }

        /// <summary>
        /// Set by the constructor from its argument.
        /// </summary>
        public Version Version
        { get => version; set { SetProperty(ref version, value); OnPropertyChanged(nameof(Version)); } }

        public string Title
        { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }

        public double Height
        { get => _height; set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); } }

        public double Width
        { get => _width; set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); } }

        public double MinHeight
        { get => _minHeight; set { SetProperty(ref _minHeight, value); OnPropertyChanged(nameof(MinHeight)); } }

        public double MinWidth
        { get => _minWidth; set { SetProperty(ref _minWidth, value); OnPropertyChanged(nameof(MinWidth)); } }

        /// <summary>
        /// True only when Settings requires a base point for the angle and the stored base point is
        /// still exactly (0, 0); in every other case false.
        /// </summary>
        public bool IsBasePointSelected
        {
            get
            {
                if (Settings.IsNecessarilySelectAngle)
                {
                    if (Settings.Grid_Base_Point_X == 0 && Settings.Grid_Base_Point_Y == 0)
                    {
                        return true;
                    }
                    return false;
                }

                return Settings.IsNecessarilySelectAngle ? true : false;
            }
            // The value passed in only reaches the backing field; the change notification raised
            // here is what makes bound controls read the computed getter again.
            set { SetProperty(ref _isGridBasePointSelected, value); OnPropertyChanged(nameof(IsBasePointSelected)); }
        }

        /// <summary>
        /// Bound flag stored in Settings.IsNecessarilySelectAngle; setting it refreshes
        /// IsBasePointSelected because that getter depends on the same flag.
        /// </summary>
        public bool IsNecessarilySelect
        {
            get => Settings.IsNecessarilySelectAngle;
            set
            {
                SetProperty(ref _isNecessarilySelect, value);
                Settings.IsNecessarilySelectAngle = value;
                SetIsGridBasePointSelected();
                OnPropertyChanged(nameof(IsNecessarilySelect));
            }
        }

        /// <summary>
        /// Pushes a change notification for IsBasePointSelected after IsNecessarilySelect changes.
        /// Each assignment goes through the setter, whose value the getter does not use, so what
        /// takes effect is the notification rather than the value assigned.
        /// </summary>
        private void SetIsGridBasePointSelected()
        {
            if (Settings.IsNecessarilySelectAngle)
            {
                if (Settings.Grid_Base_Point_X == 0 && Settings.Grid_Base_Point_Y == 0)
                {
                    IsBasePointSelected = true;
                }
                IsBasePointSelected = false;
            }
            else if (Settings.IsNecessarilySelectAngle == false)
            {
                IsBasePointSelected = false;
            }
            IsBasePointSelected = false;
        }

        public CompVolGridAnnotCollectionsM Collections
        { get => _collections; set { SetProperty(ref _collections, value); OnPropertyChanged(nameof(Collections)); } }

        public ICollectionView TINVolumeCollSorted { get => _tinVolumeCollSorted; private set => _tinVolumeCollSorted = value; }

        public CompVolGridAnnotSettingsM Settings
        { get => _settings; set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); } }

        /// <summary>
        /// Changing the surface reloads its statistics before the name is stored in Settings, so
        /// the statistics list matches the surface just chosen.
        /// </summary>
        public string SelectedTINVolumeName
        {
            get => _selectedTINVolumeName;
            set
            {
                SetProperty(ref _selectedTINVolumeName, value);
                OnPropertyChanged(nameof(SelectedTINVolumeName));
                // Refills Collections.SurfaceStaticsticColl and Settings.Base and
                // Settings.Compariso for the new surface; a name that does not open as a TIN
                // volume surface leaves them unchanged.
                GetStatisticOfTINVolume(value);
                Settings.SelectedTINVolume = value;
            }
        }

        public string SurfaceStaticsticSelected
        {
            get => _surfaceStaticsticSelected;
            set
            {
                SetProperty(ref _surfaceStaticsticSelected, value);
                Settings.SurfaceStaticsticSelected = value;
                OnPropertyChanged(nameof(SurfaceStaticsticSelected));
            }
        }

        public bool IsHelpEnabled
        { get => _isHelpEnabled; set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); } }

        /// <summary>
        /// Order matters here: commands exist before any binding, Settings is loaded before the
        /// selection logic below reads it, and SelectedTINVolumeName is set before
        /// SurfaceStaticsticSelected because setting the surface rebuilds the statistics list that
        /// the second selection chooses from.
        /// </summary>
        public CompVolGridAnnotVM(Version version)
        {
            InitializeRelayCommands();

            // Full settings path under the application data folder.
            _settingsFile = System.IO.Path.Combine(AppPath.AppDataC3DILDir, SettingsFileName) ?? "";
            // _db is tied to the document active at this moment; the Execute pipeline reads
            // MdiActiveDocument again where it needs the database.
            _db = Application.DocumentManager.MdiActiveDocument.Database;

            Version = version;
            WindowTitle = Title + " " + version.ToString();
            WindowTitle = GetDialogTitle();
            // Loads the saved Settings, or creates defaults and writes them when the file does not
            // exist yet; GetDefaults is called before Collections is assigned below.
            ReadSettings();

            // A null result from the service is replaced by an empty container, so the code below
            // can dereference Collections.
            Collections = _c3dSrv.GetCompVolGridAnnotData();
            if (Collections == null)
            {
                Collections = new CompVolGridAnnotCollectionsM();
            }

            // Sorts the surfaces by name for display only; the underlying collection keeps its
            // order, and the fallbacks below take its first item, not the first sorted one.
            TINVolumeCollSorted = CollectionViewSource.GetDefaultView(Collections.TINVolumeColl);
            TINVolumeCollSorted.SortDescriptions.Add(
                new SortDescription("Name", ListSortDirection.Ascending));
            // The scale comes from the Civil 3D document's drawing settings rather than from the
            // AutoCAD database.
            _drawingScale = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;

            // Restores the saved surface when it is still in the list, otherwise falls back to the
            // first surface: a saved 'Vol2' missing from a list holding 'Vol1' and 'Vol3' selects
            // 'Vol1'. Each assignment runs the setter and so reloads the statistics.
            if (Collections.TINVolumeColl != null && Collections.TINVolumeColl.Count > 0)
            {
                if (!string.IsNullOrEmpty(Settings.SelectedTINVolume))
                {
                    var surfM = Collections.TINVolumeColl.Where(item => item.Name == Settings.SelectedTINVolume);
                    if (surfM != null && surfM.Count() > 0)
                    {
                        SelectedTINVolumeName = surfM.First().Name;
                    }
                    else
                    {
                        SelectedTINVolumeName = Collections.TINVolumeColl.First().Name;
                    }
                }
                else
                {
                    SelectedTINVolumeName = Collections.TINVolumeColl.First().Name;
                }
            }
            // Same restore-or-first rule for the statistics line. The list was just rebuilt for
            // the selected surface, so a saved line matches only if its whole text, including the
            // volume figure, is identical.
            if (Collections.SurfaceStaticsticColl != null && Collections.SurfaceStaticsticColl.Count > 0)
            {
                if (!string.IsNullOrEmpty(Settings.SurfaceStaticsticSelected))
                {
                    var surfM = Collections.SurfaceStaticsticColl.Where(item => item == Settings.SurfaceStaticsticSelected);
                    if (surfM != null && surfM.Count() > 0)
                    {
                        SurfaceStaticsticSelected = surfM.First();
                    }
                    else
                    {
                        SurfaceStaticsticSelected = Collections.SurfaceStaticsticColl.First();
                    }
                }
                else
                {
                    SurfaceStaticsticSelected = Collections.SurfaceStaticsticColl.First();
                }
            }
            // Writes back the resolved choices; with no surfaces in the drawing
            // SelectedTINVolumeName stays null, and ExecuteExec then shows its message and stops.
            Settings.SelectedTINVolume = SelectedTINVolumeName;
            Settings.SurfaceStaticsticSelected = SurfaceStaticsticSelected;
            IsHelpEnabled = false;
        }

        /// <summary>
        /// Binds each command to its execute and can-execute pair; the can-execute methods declared
        /// in this class all return true.
        /// </summary>
        private void InitializeRelayCommands()
        {
            LowerLeftPointCmd = new RelayCommand<object>(LowerLeftPointExec, LowerLeftPointCanExec);
            UpperRightPointCmd = new RelayCommand<object>(UpperRightPointExec, UpperRightPointCanExec);
            AdditionalPointCmd = new RelayCommand<object>(AdditionalPointExec, AdditionalPointCanExec);
            AngleCmd = new RelayCommand<object>(AngleExec, AngleCanExec);
            GridBasePointCoordCmd = new RelayCommand<object>(GridBasePointCoordExec, GridBasePointCoordCanExec);
            ExecuteCmd = new RelayCommand<object>(ExecuteExec, ExecuteCanExec);
            CancelCmd = new RelayCommand<object>(CancelExec, CancelCanExec);
            HelpCmd = new RelayCommand<object>(HelpExec, HelpCanExec);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
        }

        #region UI

        public RelayCommand<object>? LowerLeftPointCmd
        { get => _lowerLeftPointCmd; private set => _lowerLeftPointCmd = value; }

        public RelayCommand<object>? UpperRightPointCmd
        { get => _upperRightPointCmd; private set => _upperRightPointCmd = value; }

        public RelayCommand<object>? AdditionalPointCmd
        { get => _additionalPointCmd; private set => _additionalPointCmd = value; }

        public RelayCommand<object>? GridBasePointCoordCmd
        { get => _gridBasePointCoordCmd; private set => _gridBasePointCoordCmd = value; }

        public RelayCommand<object>? AngleCmd
        { get => _angleCmd; private set => _angleCmd = value; }

        public RelayCommand<object>? ExecuteCmd
        { get => _executeCmd; set => _executeCmd = value; }

        public RelayCommand<object>? CancelCmd
        { get => _cancelCmd; set => _cancelCmd = value; }

        public override RelayCommand<object>? HelpCmd
        { get => _helpCmd; set => _helpCmd = value; }

        public override RelayCommand<object>? UrlOpenCmd
        { get => _urlOpenCmd; set => _urlOpenCmd = value; }

        #region Func_UI

        /// <summary>
        /// Pick-and-return pattern shared by the point commands: the dialog is closed so the user
        /// can click in the drawing, the picked coordinates replace the stored ones, and
        /// _plSrv.ShowCompVolGridAnnot reopens the dialog with this same view model so every other
        /// setting survives.
        /// </summary>
        private void LowerLeftPointExec(object obj)
        {
            Window.Close();
            // These initial values are overwritten through the out parameters; whatever
            // SelectGridBasePoint returns is what gets stored.
            double X = Settings.LowerLeftPointX;
            double Y = Settings.LowerLeftPointY;
            _c3dSrv.SelectGridBasePoint(out X, out Y);
            Settings.LowerLeftPointX = X;
            Settings.LowerLeftPointY = Y;
            _plSrv.ShowCompVolGridAnnot(this);
        }

        private bool LowerLeftPointCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Same flow as LowerLeftPointExec, storing the upper right corner.
        /// </summary>
        private void UpperRightPointExec(object obj)
        {
            Window.Close();
            double X = Settings.UpperRightPointX;
            double Y = Settings.UpperRightPointY;
            _c3dSrv.SelectGridBasePoint(out X, out Y);
            Settings.UpperRightPointX = X;
            Settings.UpperRightPointY = Y;
            _plSrv.ShowCompVolGridAnnot(this);
        }

        private bool UpperRightPointCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Same flow as LowerLeftPointExec, storing the additional point.
        /// </summary>
        private void AdditionalPointExec(object obj)
        {
            Window.Close();
            double X = Settings.AdditionalPointX;
            double Y = Settings.AdditionalPointY;
            _c3dSrv.SelectGridBasePoint(out X, out Y);
            Settings.AdditionalPointX = X;
            Settings.AdditionalPointY = Y;
            _plSrv.ShowCompVolGridAnnot(this);
        }

        private bool AdditionalPointCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Picks the grid rotation around the stored base point. SelectGridBaseAngle yields degrees
        /// and Settings.Angle holds radians, so a pick of 30 degrees stores 30 × π / 180 ≈ 0.5236.
        /// </summary>
        private void AngleExec(object obj)
        {
            // When the option requires a base point and it is still at (0, 0), the user is told
            // and the dialog stays open; (0, 0) is the value this check treats as not yet picked.
            if (Settings.IsNecessarilySelectAngle && Settings.Grid_Base_Point_X == 0 && Settings.Grid_Base_Point_Y == 0)
            {
                System.Windows.MessageBox.Show("Координаты начала отсчёта не указаны",
                    "Нет координат начала отсчёта",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Window?.Close();
            double angleDeg = 0;
            _c3dSrv.SelectGridBaseAngle(Settings.Grid_Base_Point_X, Settings.Grid_Base_Point_Y, out angleDeg);
            Settings.Angle = angleDeg * Math.PI / 180;
            _plSrv.ShowCompVolGridAnnot(this);
        }

        private bool AngleCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Base point command: repeats the pick until the point lies near the drawing, then
        /// immediately asks for the angle around it and converts degrees to radians as AngleExec
        /// does.
        /// </summary>
        private void GridBasePointCoordExec(object obj)
        {
            Window.Close();
            double X = 0;
            double Y = 0;
            // A point outside the enlarged extents just prompts again; the message explaining why
            // is written by IsGridBasePointInsize.
            do
            {
                _c3dSrv.SelectGridBasePoint(out X, out Y);
            } while (IsGridBasePointInsize(X, Y) == false);
            Settings.Grid_Base_Point_X = X;
            Settings.Grid_Base_Point_Y = Y;
            double angleDeg = 0;
            _c3dSrv.SelectGridBaseAngle(Settings.Grid_Base_Point_X, Settings.Grid_Base_Point_Y, out angleDeg);
            Settings.Angle = angleDeg * Math.PI / 180;
            _plSrv.ShowCompVolGridAnnot(this);
        }

        /// <summary>
        /// Accepts a point that lies within the drawing extents enlarged by a quarter of their
        /// width and height on every side. Example: extents (0,0)-(100,40) accept X from -25 to 125
        /// and Y from -10 to 50. If reading the extents throws, the error is logged and false is
        /// returned, so the caller's loop asks again.
        /// </summary>
        private bool IsGridBasePointInsize(double X, double Y)
        {
            bool isInSide = false;
            using (var tr = _c3dSrv.StartTransaction(out bool isStart))
            {
                try
                {
                    // Extmin and Extmax are the database's stored extents, read through _db
                    // captured at construction.
                    Extents3d ExtOD = new Extents3d(_db.Extmin, _db.Extmax);
                    Point2d MaxPoint = new Point2d(ExtOD.MaxPoint.X, ExtOD.MaxPoint.Y);
                    Point2d MinPoint = new Point2d(ExtOD.MinPoint.X, ExtOD.MinPoint.Y);
                    // MinPoint2d is the upper left corner and MaxPoint2d the lower right; their
                    // distances from MinPoint give the height and the width of the extents.
                    Point2d MinPoint2d = new Point2d(ExtOD.MinPoint.X, ExtOD.MaxPoint.Y);
                    Point2d MaxPoint2d = new Point2d(ExtOD.MaxPoint.X, ExtOD.MinPoint.Y);
                    double deltaХ = 0, deltaУ = 0;
                    deltaХ = MinPoint.GetDistanceTo(MaxPoint2d) * 0.25;
                    deltaУ = MinPoint.GetDistanceTo(MinPoint2d) * 0.25;
                    MaxPoint = new Point2d(MaxPoint.X + deltaХ, MaxPoint.Y + deltaУ);
                    MinPoint = new Point2d(MinPoint.X - deltaХ, MinPoint.Y - deltaУ);
                    Point2d gridBasePoint2d = new Point2d(X, Y);
                    if (IsPointInside(MinPoint, MaxPoint, gridBasePoint2d))
                    {
                        isInSide = true;
                    }
                    else
                    {
                        Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        "\n\rToчка базовой оси за пределами чертежа! Укажите другую точку.");
                        isInSide = false;
                    }
                }
                catch (Exception e)
                {
                    _logSrv.Err("Func_RunCommand два критических экземпляра: " + e.Message);
                }
                finally
                {
                    // The transaction is committed only when this method started it; one opened by
                    // a caller is left to that caller.
                    if (isStart)
                    {
                        tr.Commit();
                    }
                }
            }
            return isInSide;
        }

        /// <summary>
        /// Inclusive axis-aligned test; p1 must be the lower left and p2 the upper right corner,
        /// otherwise no point passes.
        /// </summary>
        private bool IsPointInside(Point2d p1, Point2d p2, Point2d p)
        {
            return p.X >= p1.X && p.X <= p2.X && p.Y >= p1.Y && p.Y <= p2.Y;
        }

        private bool GridBasePointCoordCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Runs the report: validate, unlock every layer, optionally erase objects from an earlier
        /// run on the same surface, build everything in AddExtraPoint, save Settings, restore the
        /// layer locks and close with OK. A failure while unlocking or restoring logs, returns
        /// early and leaves the dialog open.
        /// </summary>
        private void ExecuteExec(object obj)
        {
            if (string.IsNullOrEmpty(Settings.SelectedTINVolume))
            {
                _dlgSrv.ShowMsg(
                    "Не выбран объём поверхности в сарвочнике! Создайте и выберите в отчёте новый объём поверхности",
                    "Ошибка! Поверхность не выбрана");
                return;
            }
            // A negative angle stops the run here without any message.
            if (Settings.Angle < 0) { return; }

            Point3d lowerLeftPointPrt = new Point3d(Settings.LowerLeftPointX, Settings.LowerLeftPointY, 0);
            // Layer for all generated entities: the user's name or a fixed default, optionally
            // prefixed by the surface name so reports of different surfaces land on separate
            // layers; surface 'Vol1' with prefixing on gives 'Vol1_' followed by the layer name.
            string layerName = !string.IsNullOrEmpty(Settings.AnnotationGrid)
                ? Settings.AnnotationGrid : "Акр_Сетка координат";
            if (Settings.IsUseTINVolumeNameAsLayersPrefix)
            {
                layerName = Settings.SelectedTINVolume + "_" + layerName;
            }

            // IDs of the layers this run unlocked, needed later to put their locks back.
            List<ObjectId> unlockedLayers;
            using (var tr = _c3dSrv.StartTransaction(out bool isStart))
            {
                try
                {
                    Database? acCurDatabase = Application.DocumentManager.MdiActiveDocument.Database;
                    // Objects on locked layers cannot be erased or modified, so every layer is
                    // unlocked first and the changed ones are remembered.
                    unlockedLayers = _c3dSrv.UnlockAllLayers(acCurDatabase, tr);
                }
                catch (System.Exception e)
                {
                    _logSrv.Err("Ошибка соединения с AutoCAD: " + e.Message);
                    return;
                }
                finally
                {
                    if (isStart)
                    {
                        tr.Commit();
                    }
                }
            }

            // Earlier report objects are found by XData: the xline application name and the
            // AC_VOLREPORT application name, each paired with the surface name that SetXData
            // writes.
            if (Settings.IsErasePreviousReportObjects)
            {
                _c3dSrv.DeleteByXData("AC_XLINE", Settings.SelectedTINVolume);
                _c3dSrv.DeleteByXData("AC_VOLREPORT", Settings.SelectedTINVolume);
            }

            // All geometry, tables and report files are produced here.
            AddExtraPoint(layerName);

            // Settings are saved before the layers are relocked, so the picks and options persist
            // even if the restore step fails.
            _ioSrv.Write(Settings, _settingsFile);

            using (var tr = _c3dSrv.StartTransaction(out bool isStart))
            {
                try
                {
                    Database acCurDatabase = Application.DocumentManager.MdiActiveDocument.Database;
                    _c3dSrv.RestoreLayerLockState(unlockedLayers, tr);
                }
                catch (System.Exception e)
                {
                    _logSrv.Err("Ошибка соединения с AutoCAD: " + e.Message);
                    return;
                }
                finally
                {
                    if (isStart)
                    {
                        tr.Commit();
                    }
                }
            }

            // DialogResult OK is set before closing so the code that showed the dialog can tell a
            // completed run from Cancel.
            DialogResult = WinForms.DialogResult.OK;
            Window.Close();
        }

        private bool ExecuteCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Closes with Cancel; this path does not write the settings file.
        /// </summary>
        private void CancelExec(object obj)
        {
            DialogResult = WinForms.DialogResult.Cancel;
            Window.Close();
        }

        private bool CancelCanExec(object? obj)
        {
            return true;
        }

        /// <summary>
        /// Looks up the help document for CommandName and shows it in a separate help window; a
        /// missing file is logged and reported as a warning instead of being thrown.
        /// </summary>
        private void HelpExec(object obj)
        {
            try
            {
                string helpFile = _ioSrv.GetHelpCmdRtfFile(CommandName);
                var vm = new HelpCmdVM(helpFile);
                vm.Title = "Справка " + GetDialogTitle();
                _plSrv.ShowHelpCmd(vm);
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message + "\n");
                _dlgSrv.ShowWrn(GetDialogTitle() + ": Отсутствует файл справки.", e.Message ?? "");
            }
        }

        private bool HelpCanExec(object? obj)
        {
            return true;
        }

        #endregion

        #endregion

        #region Func

        /// <summary>
        /// Loads Settings from _settingsFile; when the file is absent, defaults are built and
        /// written straight away.
        /// </summary>
        private void ReadSettings()
        {
            string settingsFileFullName = _settingsFile;
            var fileInfo = new FileInfo(settingsFileFullName);
            if (fileInfo.Exists)
            {
                Settings = this._ioSrv.Read<CompVolGridAnnotSettingsM>(settingsFileFullName);
            }
            else
            {
                Settings = CompVolGridAnnotSettingsM.GetDefaults(_collections);
                _ioSrv.Write(Settings, settingsFileFullName);
            }
        }

        /// <summary>
        /// Saves the current Settings to the same file ReadSettings loads.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, _settingsFile);
        }

        /// <summary>
        /// Обновление статистики выбранной TIN-поверхности
        /// </summary>
        private void GetStatisticOfTINVolume(string surfName)
        {
            try
            {
                // Opens the named volume surface for reading; any other kind of object, or none,
                // ends the refresh without touching the statistics.
                if (!(_c3dSrv.OpenTinVolumeSurface(surfName, OpenMode.ForRead) is TinVolumeSurface tinVolumeSurf))
                {
                    return;
                }
                // The volume properties refer to the base and comparison surfaces by ObjectId;
                // both are opened in this transaction only to read their names.
                using (var tr = _c3dSrv.StartTransaction(out bool isStart))
                {
                    var properties = tinVolumeSurf.GetVolumeProperties();
                    var tinProperties = tinVolumeSurf.GetTinProperties();
                    var baseSurface = tr.GetObject(properties.BaseSurface,
                        OpenMode.ForRead) as Surface;
                    var compSurf = tr.GetObject(properties.ComparisonSurface,
                        OpenMode.ForRead) as Surface;

                    Settings.Base = baseSurface.Name;
                    Settings.Compariso = compSurf.Name;
                    if (Collections.SurfaceStaticsticColl == null)
                    {
                        Collections.SurfaceStaticsticColl = new ObservableCollection<string>();
                    }
                    // The list is cleared and refilled, so it holds exactly four lines for the
                    // current surface: cut, fill and net volume from the unadjusted figures, then
                    // the triangle count.
                    Collections.SurfaceStaticsticColl.Clear();
                    Collections.SurfaceStaticsticColl.Add("Объём выемки (кв.м): " + properties.UnadjustedCutVolume.ToString("N2"));
                    Collections.SurfaceStaticsticColl.Add("Объём насыпи (кв.м): " + properties.UnadjustedFillVolume.ToString("N2"));
                    Collections.SurfaceStaticsticColl.Add("Разность объёмов (кв.м): " + properties.UnadjustedNetVolume.ToString("N2"));
                    Collections.SurfaceStaticsticColl.Add("Количество треугольников: " + tinProperties.NumberOfTriangles.ToString("N2"));
                    // AnnotationGrid is reset to the default layer name on every surface change,
                    // replacing any name entered before the surface was chosen.
                    Settings.AnnotationGrid = "Акр_Сетка координат";
                    // Nothing is modified here, so a transaction started by this method is aborted
                    // rather than committed.
                    if (isStart) { tr.Abort(); }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message + "\n");
                _dlgSrv.ShowWrn(GetDialogTitle() + ": Отсутствует файл справки.", e.Message ?? "");
            }
        }

        /// <summary>
        /// Builds the XData buffer attached to the report entities: the AC_VOLREPORT application
        /// name followed by the surface name. ExecuteExec's erase step matches on this same pair,
        /// so changing either part means reports made before the change are no longer found by that
        /// step.
        /// </summary>
        private ResultBuffer SetXData()
        {
            ResultBuffer xDataSaveRez = new ResultBuffer();
            xDataSaveRez.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "AC_VOLREPORT"));
            xDataSaveRez.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, Settings.SelectedTINVolume));
            return xDataSaveRez;
        }

        /// <summary>
        /// Core of the report. The surface's XY extents are rotated into the grid's own frame,
        /// snapped outward to whole steps and walked cell by cell; each cell's corners are mapped
        /// back to world coordinates and passed to GetBoundedVolumes. Cells with any cut or fill
        /// are kept, their corner nodes are flagged, and indices are rebased to the first row and
        /// column with data. Flagged nodes then get elevations, marker blocks and grid lines, kept
        /// cells get volume blocks, and the tables and report files follow.
        /// </summary>
        private void AddExtraPoint(string layerName)
        {
            // An empty name falls back to the default layer; SetNameBlock later creates whichever
            // layer is used.
            if (layerName == "") layerName = "Акр_Сетка координат";

            // An application name must be registered in the drawing before XData naming it can be
            // attached, so this runs before any entity is created.
            SaveRegappTable("AC_VOLREPORT");
            ResultBuffer xDataSave = SetXData();
            // The three block definitions are created if absent, each in its own committed
            // transaction before the main transaction opens, so their IDs are usable when
            // references are inserted below.
            ObjectId xStrelBlkID = GetBlkStrelButton();
            ObjectId blkID1 = GetBlkAtriButton();
            ObjectId blkID = GetBlkAtributDef();

            // One transaction holds all entities created below; since the inner catch blocks only
            // log, whatever was appended before a failure is still committed at the end.
            using (Transaction tr = _c3dSrv.StartTransaction(out bool isStart))
            {
                BlockTable bt = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                {
                    try
                    {
                        // Opened for write; a result that is not a TinVolumeSurface makes the next
                        // call throw, which the outer catch logs, ending the run before anything
                        // is drawn.
                        TinVolumeSurface tinVolumeSurf = _c3dSrv.OpenSurface(
                            Settings.SelectedTINVolume,
                            OpenMode.ForWrite) as TinVolumeSurface;
                        var properties = tinVolumeSurf.GetVolumeProperties();
                        var tinProperties = tinVolumeSurf.GetTinProperties();
                        var baseSurface = tr.GetObject(properties.BaseSurface, OpenMode.ForRead) as Surface;
                        var compSurf = tr.GetObject(properties.ComparisonSurface, OpenMode.ForRead) as Surface;

                        Extents3d Vext = tinVolumeSurf.GeometricExtents;
                        AeccTinVolumeSurface TINSurface = tinVolumeSurf.AcadObject as AeccTinVolumeSurface;
                        // The surface's XY extents come from the COM object's statistics; only
                        // these four values define the area to grid.
                        double Xmin = TINSurface.Statistics.MinX;
                        double Ymin = TINSurface.Statistics.MinY;
                        double Xmax = TINSurface.Statistics.MaxX;
                        double Ymax = TINSurface.Statistics.MaxY;

                        Point3d p1 = new Point3d(Xmin, Ymin, 0);
                        Point3d p2 = new Point3d(Xmax, Ymin, 0);
                        Point3d p3 = new Point3d(Xmax, Ymax, 0);
                        Point3d p4 = new Point3d(Xmin, Ymax, 0);

                        Matrix3d mat = new Matrix3d();
                        // Maps the grid frame (origin at the base point, axes rotated by
                        // Settings.Angle) onto the world frame at the origin, so TransformBy(mat)
                        // gives a point's coordinates along the grid axes and mat.Inverse() turns
                        // grid coordinates back into world points. With base point (1000, 2000)
                        // and angle 0, world (1030, 2015) becomes (30, 15).
                        mat = Matrix3d.AlignCoordinateSystem(
                        new Point3d(Settings.Grid_Base_Point_X, Settings.Grid_Base_Point_Y, 0),
        Autodesk.AutoCAD.Geometry.Vector3d.XAxis.RotateBy(Settings.Angle,
        Autodesk.AutoCAD.Geometry.Vector3d.ZAxis),
        Autodesk.AutoCAD.Geometry.Vector3d.YAxis.RotateBy(Settings.Angle,
        Autodesk.AutoCAD.Geometry.Vector3d.ZAxis),
        Autodesk.AutoCAD.Geometry.Vector3d.ZAxis,
        new Point3d(0, 0, 0), Autodesk.AutoCAD.Geometry.Vector3d.XAxis,
        Autodesk.AutoCAD.Geometry.Vector3d.YAxis,
        Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);

                        // The extent rectangle is rotated into grid coordinates; after rotation it
                        // is no longer aligned with the grid axes, so its bounding box is taken
                        // from the four corners' minimum and maximum.
                        Point3d pt1 = p1.TransformBy(mat);
                        Point3d pt2 = p2.TransformBy(mat);
                        Point3d pt3 = p3.TransformBy(mat);
                        Point3d pt4 = p4.TransformBy(mat);

                        IList<double> xValues = new List<double>();
                        IList<double> yValues = new List<double>();

                        xValues.Add(pt1.X);
                        xValues.Add(pt2.X);
                        xValues.Add(pt3.X);
                        xValues.Add(pt4.X);

                        yValues.Add(pt1.Y);
                        yValues.Add(pt2.Y);
                        yValues.Add(pt3.Y);
                        yValues.Add(pt4.Y);

                        // p1 to p4 are replaced by that bounding box; the snapping below uses the
                        // minimum and maximum directly.
                        p1 = new Point3d(xValues.Min(), yValues.Min(), 0);
                        p2 = new Point3d(xValues.Max(), yValues.Min(), 0);
                        p3 = new Point3d(xValues.Max(), yValues.Max(), 0);
                        p4 = new Point3d(xValues.Min(), yValues.Max(), 0);

                        // Snaps the box to whole steps. Int truncates toward zero, so for negative
                        // values the result can lie above the minimum and is pulled down one step.
                        // With StepX 10: minimum -23 gives -20, then -30; maximum 47 gives 40,
                        // which stays, and the last cell starts at 40, so it still covers 47.
                        double iXnew = Int(xValues.Min() / Settings.StepX) * Settings.StepX;
                        double imaXnew = Int(xValues.Max() / Settings.StepX) * Settings.StepX;
                        double iYnew = Int(yValues.Min() / Settings.StepY) * Settings.StepY;
                        double imaYnew = Int(yValues.Max() / Settings.StepY) * Settings.StepY;

                        if (iXnew > (xValues.Min())) iXnew = iXnew - Settings.StepX;
                        if (iYnew > (yValues.Min())) iYnew = iYnew - Settings.StepY;
                        if (imaXnew > (xValues.Max())) imaXnew = imaXnew - Settings.StepX;
                        if (imaYnew > (yValues.Max())) imaYnew = imaYnew - Settings.StepY;

                        // Number of steps between the snapped limits: (40 - (-30)) / 10 = 7, while
                        // the scan below visits 8 cells, from -30 to 40.
                        int xNum = Convert.ToInt32((imaXnew - iXnew) / Settings.StepX);
                        int yNum = Convert.ToInt32((imaYnew - iYnew) / Settings.StepY);
                        TVolumeCell[,] Grid = new TVolumeCell[2, 2];
                        TGridNode[,] GridNode = new TGridNode[2, 2];

                        // Arrays get xNum + 3 by yNum + 3 entries, room for the xNum + 1 cells and
                        // xNum + 2 nodes per axis that the scan writes plus one spare. With xNum 7
                        // there are 10 entries: cells use 0 to 7, nodes 0 to 8.
                        Grid = new TVolumeCell[xNum + 2 + 1, yNum + 2 + 1];
                        GridNode = new TGridNode[xNum + 2 + 1, yNum + 2 + 1];

                        // Resets every entry so that untouched cells and nodes read as having no
                        // data and carry their own indices.
                        for (int i = 0; i <= xNum + 2; i++)
                        {
                            for (int j = 0; j <= yNum + 2; j++)
                            {
                                Grid[i, j].IsCellData = false;
                                Grid[i, j].CellRowK = i;
                                Grid[i, j].CellColumnK = j;
                                Grid[i, j].V1 = 0;
                                Grid[i, j].V2 = 0;
                            }
                        }
                        for (int i = 0; i <= xNum + 2; i++)
                        {
                            for (int j = 0; j <= yNum + 2; j++)
                            {
                                GridNode[i, j].IsPointData = false;
                                GridNode[i, j].RowK = i;
                                GridNode[i, j].ColumnK = j;
                            }
                        }

                        // iRowMax and iColMax start at the array limits and shrink to the lowest
                        // row and column index that had volume, while iRowMin and iColMin start at
                        // 0 and grow to the highest.
                        int iRowMax = yNum + 2;
                        int iRowMin = 0;
                        int iColMax = xNum + 2;
                        int iColMin = 0;
                        // Row and cell counters start at -1 and are incremented before use, so the
                        // first row and the first cell get index 0.
                        int iHasDataRowCount = -1;
                        int iHasDataCellCount = -1;
                        double V1_all = 0, V2_all = 0;
                        Point3dCollection basialPointC = new Point3dCollection();

                        // Rows step along the grid's Y axis and cells along its X axis, both in
                        // grid coordinates; the limits are inclusive, so the snapped maximum row
                        // and column are visited.
                        for (double j = iYnew; j <= imaYnew; j += Settings.StepY)
                        {
                            iHasDataCellCount = -1;
                            iHasDataRowCount++;

                            for (double i = iXnew; i <= imaXnew; i += Settings.StepX)
                            {
                                iHasDataCellCount++;
                                // Corners in order lower left, lower right, upper right, upper
                                // left, converted from grid to world coordinates.
                                Point3d iStepYPoint1 = new Point3d(i, j, 0).TransformBy(mat.Inverse());
                                Point3d iStepYPoint2 = new Point3d(i + Settings.StepX, j, 0).TransformBy(mat.Inverse());
                                Point3d iStepYPoint3 = new Point3d(i + Settings.StepX, j + Settings.StepY, 0).TransformBy(mat.Inverse());
                                Point3d iStepYPoint4 = new Point3d(i, j + Settings.StepY, 0).TransformBy(mat.Inverse());

                                // Node positions are written for every visited cell, data or not;
                                // neighbouring cells write the same shared node with the same
                                // point.
                                GridNode[iHasDataCellCount, iHasDataRowCount].BasialPointRaschet = iStepYPoint1;
                                GridNode[iHasDataCellCount + 1, iHasDataRowCount].BasialPointRaschet = iStepYPoint2;
                                GridNode[iHasDataCellCount + 1, iHasDataRowCount + 1].BasialPointRaschet = iStepYPoint3;
                                GridNode[iHasDataCellCount, iHasDataRowCount + 1].BasialPointRaschet = iStepYPoint4;

                                // The boundary repeats the first corner to close the square.
                                basialPointC = new Point3dCollection();
                                basialPointC.Add(iStepYPoint1);
                                basialPointC.Add(iStepYPoint2);
                                basialPointC.Add(iStepYPoint3);
                                basialPointC.Add(iStepYPoint4);
                                basialPointC.Add(iStepYPoint1);

                                try
                                {
                                    // Volumes are measured only inside this one cell; a query that
                                    // throws is logged and the cell stays without data.
                                    SurfaceVolumeInfo dVInfoM = tinVolumeSurf.GetBoundedVolumes(basialPointC);
                                    // A cell counts as data only if it has some cut or fill; a
                                    // cell with zero of both is left out of the labels, tables and
                                    // reports.
                                    if (Math.Abs(dVInfoM.Cut) + Math.Abs(dVInfoM.Fill) != 0)
                                    {
                                        Grid[iHasDataCellCount, iHasDataRowCount].IsCellData = true;
                                        Grid[iHasDataCellCount, iHasDataRowCount].V1 = dVInfoM.Cut;
                                        Grid[iHasDataCellCount, iHasDataRowCount].V2 = dVInfoM.Fill;
                                        Grid[iHasDataCellCount, iHasDataRowCount].CellRowK = iHasDataCellCount;
                                        Grid[iHasDataCellCount, iHasDataRowCount].CellColumnK = iHasDataRowCount;
                                        // Cell centre: first corner plus half the vector to the
                                        // opposite corner, so corners (0,0) and (10,10) give
                                        // (5,5).
                                        Grid[iHasDataCellCount, iHasDataRowCount].BasialPointRaschet = iStepYPoint1 + iStepYPoint1.GetVectorTo(iStepYPoint3) * 0.5;

                                        // All four corners of a data cell become data nodes, so a
                                        // node is labelled whenever any of its neighbouring cells
                                        // has volume.
                                        GridNode[iHasDataCellCount, iHasDataRowCount].IsPointData = true;
                                        GridNode[iHasDataCellCount, iHasDataRowCount + 1].IsPointData = true;
                                        GridNode[iHasDataCellCount + 1, iHasDataRowCount + 1].IsPointData = true;
                                        GridNode[iHasDataCellCount + 1, iHasDataRowCount].IsPointData = true;

                                        if (iRowMax > iHasDataRowCount)
                                            iRowMax = iHasDataRowCount;
                                        if (iColMax > iHasDataCellCount)
                                            iColMax = iHasDataCellCount;
                                        if (iRowMin < iHasDataRowCount)
                                            iRowMin = iHasDataRowCount;
                                        if (iColMin < iHasDataCellCount)
                                            iColMin = iHasDataCellCount;

                                        V1_all = V1_all + dVInfoM.Cut;
                                        V2_all = V2_all + dVInfoM.Fill;
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    _logSrv.Err(e.Message);
                                }
                            }
                        }
                        // xNum and yNum now hold the arrays' upper bounds (the earlier xNum + 2),
                        // which sets the loop limits below: nodes up to xNum - 1, cells up to xNum
                        // - 2.
                        xNum = GridNode.GetUpperBound(0);
                        yNum = GridNode.GetUpperBound(1);
                        basialPointC = new Point3dCollection();

                        // The target layer must exist before any entity is assigned to it; this
                        // creates it with colour 7 if missing, inside the active transaction.
                        SetNameBlock(layerName, 7, false);

                        for (int i = 0; i <= xNum - 1; i++)
                        {
                            for (int j = 0; j <= yNum - 1; j++)
                            {
                                // Rebases node indices on the first column and row with data. With
                                // iColMax 3 and iRowMax 2, node [5, 4] gets number 2 and letter
                                // 'C'.
                                GridNode[i, j].RowK = i - iColMax;
                                GridNode[i, j].ColumnK = j - iRowMax;
                                GridNode[i, j].CellNameXK = NumToAlpha(GridNode[i, j].ColumnK);
                            }
                        }
                        for (int i = 0; i <= xNum - 2; i++)
                        {
                            for (int j = 0; j <= yNum - 2; j++)
                            {
                                // Cells use the same origin, so a cell and its lower left node
                                // share the same letter and number.
                                Grid[i, j].CellRowK = i - iColMax;
                                Grid[i, j].CellColumnK = j - iRowMax;
                                Grid[i, j].CellNameXK = NumToAlpha(Grid[i, j].CellColumnK);
                            }
                        }
                        //Грид координат
                        if ((xNum + yNum) > 0)
                        {
                            // First pass: sample the three surfaces at each data node. The calls
                            // run in order, so a throw on the base surface leaves all three values
                            // at -999, while a throw on the volume surface keeps the first two.
                            for (int j = 0; j <= yNum - 1; j++)
                            {
                                for (int i = 0; i <= xNum - 1; i++)
                                {
                                    if (GridNode[i, j].IsPointData)
                                    {
                                        Point3d iBLDRPoint = GridNode[i, j].BasialPointRaschet;

                                        double BsLdV = -999;
                                        double BVhodV = -999;
                                        double BsRzV = -999;
                                        try
                                        {
                                            BsLdV = baseSurface.FindElevationAtXY(iBLDRPoint.X, iBLDRPoint.Y);
                                            BVhodV = compSurf.FindElevationAtXY(iBLDRPoint.X, iBLDRPoint.Y);
                                            BsRzV = tinVolumeSurf.FindElevationAtXY(iBLDRPoint.X, iBLDRPoint.Y);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            _logSrv.Err(ex.Message ?? "");
                                        }
                                        GridNode[i, j].PointValue = BsRzV;
                                        GridNode[i, j].PointValue1 = BVhodV;
                                        GridNode[i, j].PointValue2 = BsLdV;
                                    }
                                }
                            }
                            // Second pass, row by row along the grid X axis: each data node gets
                            // its marker block and joins the current run, and a node without data
                            // closes the run, which is drawn as a polyline with a row-letter block
                            // at each end. A row can therefore produce several separate segments.
                            for (int j = 0; j <= yNum - 1; j++)
                            {
                                for (int i = 0; i <= xNum - 1; i++)
                                {
                                    if (GridNode[i, j].IsPointData)
                                    {
                                        basialPointC.Add(GridNode[i, j].BasialPointRaschet);
                                        SetBlkButtonCoor(tr, btr, GridNode[i, j], blkID1, Settings.Angle, layerName, xDataSave);
                                    }
                                    else
                                    {
                                        if (basialPointC.Count > 0)
                                        {
                                            DrowingDwgArea(tr, btr, basialPointC, layerName, xDataSave);
                                            rotbutview(tr, btr, basialPointC, xStrelBlkID, Settings.Angle, NumToAlpha(j - iRowMax), layerName, xDataSave);
                                            basialPointC = new Point3dCollection();
                                        }
                                    }
                                }
                                // A run that reaches the end of the row is closed here.
                                if (basialPointC.Count > 0)
                                {
                                    DrowingDwgArea(tr, btr, basialPointC, layerName, xDataSave);
                                    rotbutview(tr, btr, basialPointC, xStrelBlkID, Settings.Angle, NumToAlpha(j - iRowMax), layerName, xDataSave);
                                    basialPointC = new Point3dCollection();
                                }
                            }
                            // Third pass, column by column along the grid Y axis: the same run
                            // logic draws the column lines, labelled with the column number.
                            // Marker blocks are placed in the second pass only, so each node gets
                            // one.
                            basialPointC = new Point3dCollection();
                            for (int i = 0; i <= xNum - 1; i++)
                            {
                                for (int j = 0; j <= yNum - 1; j++)
                                {
                                    if (GridNode[i, j].IsPointData)
                                    {
                                        basialPointC.Add(GridNode[i, j].BasialPointRaschet);
                                    }
                                    else
                                    {
                                        if (basialPointC.Count > 0)
                                        {
                                            DrowingDwgArea(tr, btr, basialPointC, layerName, xDataSave);
                                            rotbutviewW(tr, btr, basialPointC, xStrelBlkID, Settings.Angle, i - iColMax, layerName, xDataSave);
                                            basialPointC = new Point3dCollection();
                                        }
                                    }
                                }
                                if (basialPointC.Count > 0)
                                {
                                    DrowingDwgArea(tr, btr, basialPointC, layerName, xDataSave);
                                    rotbutviewW(tr, btr, basialPointC, xStrelBlkID, Settings.Angle, i - iColMax, layerName, xDataSave);
                                    basialPointC = new Point3dCollection();
                                }
                            }
                        }
                        //Грид объёмов
                        for (int i = 0; i <= Grid.GetUpperBound(0) - 1; i++)
                        {
                            for (int j = 0; j <= Grid.GetUpperBound(1) - 1; j++)
                            {
                                try
                                {
                                    // Each data cell gets a volume block at its centre; a failure
                                    // on one cell is logged and the remaining cells continue.
                                    if (Grid[i, j].IsCellData)
                                    {
                                        BlkAddAtributsRashet(tr, btr, Grid[i, j], blkID, Settings.Angle,
                                                             layerName, xDataSave);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    _logSrv.Err(e.Message ?? "");
                                }
                            }
                        }
                        // Tables start to the right of the surface, 50 scaled units past its
                        // maximum X and level with its maximum Y; with scale 1 and Xmax 500 that
                        // is X 550.
                        Point3d PrextMaxN = new Point3d(Xmax + 50 * _drawingScale, Ymax, 0);
                        if (Settings.IsDrowPointsTable)
                        {
                            // The node table returns its width, and the volume table is placed 1.1
                            // times that width further right, leaving a gap of a tenth of the
                            // width; a width of 140 moves the next table 154 units along X.
                            double TableWidth = DHTable(tinVolumeSurf.Name, GridNode, PrextMaxN, _drawingScale, xDataSave);
                            PrextMaxN = Offset(PrextMaxN, 0, TableWidth * 1.1);
                        }
                        if (Settings.IsDrowGridTable)
                        {
                            DVtable(tinVolumeSurf.Name, Grid, PrextMaxN, _drawingScale, xDataSave);
                        }

                        //Ведомости в Excel или CSV
                        List<List<string>> reporter = new List<List<string>>();
                        try
                        {
                            string xlsFilename = Path() + @"\Volume_report\" + tinVolumeSurf.Name + ".xls";
                            // Report sheet one: a header row with 10-character fields, then one
                            // row per data node in row order along the grid X axis, with columns
                            // in the same order as the node table.
                            reporter.Add(GridRowValues(10, "0", "R", "C", "X", "Y", "H", "H ИСХ", "ПРИР"));
                            for (int j = 0; j <= yNum - 1; j++)
                            {
                                for (int k = 0; k <= xNum - 1; k++)
                                {
                                    List<string> itemRow = new List<string>();

                                    if (GridNode[k, j].IsPointData)
                                    {
                                        itemRow.AddRange(GridRowValues(10, "0",
                                        GridNode[k, j].CellNameXK,
                                        GridNode[k, j].RowK));
                                        itemRow.AddRange(GridRowValues(10, "N2",
                                        GridNode[k, j].BasialPointRaschet.X,
                                        GridNode[k, j].BasialPointRaschet.Y));

                                        // Elevations still at the -999 default are written as '-'.
                                        if (GridNode[k, j].PointValue2 > -999)
                                        {
                                            itemRow.AddRange(GridRowValues(10, "N2",
                                            GridNode[k, j].PointValue2));
                                        }
                                        else
                                        {
                                            itemRow.Add("-");
                                        }
                                        if (GridNode[k, j].PointValue1 > -999)
                                        {
                                            itemRow.AddRange(GridRowValues(10, "N2",
                                            GridNode[k, j].PointValue1));
                                        }
                                        else
                                        {
                                            itemRow.Add("-");
                                        }
                                        if (GridNode[k, j].PointValue > -999)
                                        {
                                            itemRow.AddRange(GridRowValues(10, "N2",
                                            GridNode[k, j].PointValue));
                                        }
                                        else
                                        {
                                            itemRow.Add("-");
                                        }

                                        reporter.Add(itemRow);
                                    }
                                }
                            }

                            // Report sheet two: one row per data cell with cut, fill and their
                            // running totals, visited column by column like the volume table.
                            List<List<string>> reporter1 = new List<List<string>>();

                            List<string> headerRow = new List<string>();
                            headerRow.AddRange(GridRowValues(10, "0",
                            "R", "C"));
                            // Volume headings use 15-character fields, so longer headings are cut
                            // to their first 15 characters.
                            headerRow.AddRange(GridRowValues(15, "0",
                            "Объём (куб.м)", "ПОЛЕЗНОЕ ИСКОПАЕМОЕ", "Объём (куб.м)", "ПОЛЕЗНОЕ ИСКОПАЕМОЕ"));
                            reporter1.Add(headerRow);

                            double V1_all1 = 0.0;
                            double V2_all1 = 0.0;
                            for (int k = 0; k <= Grid.GetUpperBound(0) - 1; k++)
                            {
                                // yNum is reused as the inner loop counter here; its earlier value
                                // is not needed after this point.
                                for (yNum = 0; yNum <= Grid.GetUpperBound(1) - 1; yNum++)
                                {
                                    List<string> itemRow = new List<string>();
                                    if (Grid[k, yNum].IsCellData)
                                    {
                                        V1_all1 = V1_all1 + Grid[k, yNum].V1;
                                        V2_all1 = V2_all1 + Grid[k, yNum].V2;
                                        itemRow.AddRange(GridRowValues(10, "0",
                                        Grid[k, yNum].CellNameXK, Grid[k, yNum].CellRowK));

                                        // Running totals include the current cell: cuts of 12.5
                                        // and then 7.5 give 12.5 and then 20 in the total column.
                                        itemRow.AddRange(GridRowValues(15, "N2",
                                        Grid[k, yNum].V1, Grid[k, yNum].V2, V1_all1, V2_all1));

                                        reporter1.Add(itemRow);
                                    }
                                }
                            }

                            // Files go to a Volume_report folder inside the drawing's folder and
                            // are named after the surface; CSV output writes two files, Excel
                            // output one workbook with two sheets.
                            string dir = Path() + @"\Volume_report\";
                            if (!Settings.IsExcelFormat)
                            {
                                WriteToCsvFile(reporter, $"{dir}{tinVolumeSurf.Name}_по_отметкам.csv");
                                WriteToCsvFile(reporter1, $"{dir}{tinVolumeSurf.Name}_по_объёмам.csv");
                            }
                            else
                            {
                                WriteToExcel(reporter, "По отметкам", reporter1, "По объёмам",
                                    $"{dir}{tinVolumeSurf.Name}_Общая_ведомость.xlsx");
                            }
                        }
                        catch (IOException e)
                        {
                            _logSrv.Err(e.Message);
                        }
                        catch (System.Exception e)
                        {
                            _logSrv.Err(e.Message);
                        }
                    }
                    catch (System.Exception e)
                    {
                        _logSrv.Err(e.Message);
                    }
                }
                // Commits only when this method opened the transaction; the tables added by
                // DVtable and DHTable are part of it.
                if (isStart) { tr.Commit(); }
            }
        }

        /// <summary>
        /// Открываем папку с ведомостями, если включена настройка IsOpenReportDirectory
        /// </summary>
        /// <param name="dir"></param>
        private void ShowReportFolder(string dir)
        {
            // Opens the folder through the shell only when the IsOpenReportDirectory option is on.
            if (Settings.IsOpenReportDirectory)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dir) { Verb = "open", UseShellExecute = true });
            }
        }

        /// <summary>
        /// Joins each row's fields with ';' and ends the row with a line break.
        /// </summary>
        private void WriteToCsvFile(List<List<string>> reporter,
            string outFileFullName)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<string> item in reporter)
            {
                string strRes = string.Empty;
                for (int i = 0; i < item.Count; i++)
                {
                    if (i < item.Count - 1)
                    {
                        strRes += item[i] + ";";
                    }
                    else
                    {
                        strRes += item[i];
                    }
                }
                sb.AppendLine(strRes);
            }
            try
            {
                // WriteAllText overwrites an existing file; a missing folder or a file held open
                // by another program raises an IOException, handled below.
                File.WriteAllText(outFileFullName, sb.ToString());
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        "Ведомость успешно сохранена по пути " + outFileFullName + "\n");
                // Path() returns the drawing's folder, so that is the folder shown.
                ShowReportFolder(Path());
            }
            catch (IOException e)
            {
                _logSrv.Wrn(e.Message);
                // Answering Yes retries by calling this method again, so the prompt repeats until
                // the write succeeds or the user answers No.
                if (System.Windows.MessageBox.Show(
                            "Не удалось сохранить ведомость по пути " + outFileFullName + ". " +
                            "Возможно файл уже открыт в Excel. Закройте его и повторите попытку создания ведомости." +
                            " Открыть папку с ведомостями?", "Ошибка создания ведомости",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    WriteToCsvFile(reporter, outFileFullName);
                    ShowReportFolder(Path());
                }
            }
        }

        /// <summary>
        /// Writes both row sets into one .xlsx workbook through EPPlus, one worksheet per set;
        /// FileMode.Create replaces an existing file. A failure offers the same Yes or No retry as
        /// WriteToCsvFile.
        /// </summary>
        private void WriteToExcel(List<List<string>> reporter1, string fmtName1,
            List<List<string>> reporter2, string fmtName2, string outFileFullName)
        {
            try
            {
                using (var stream = new FileStream(outFileFullName, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (ExcelPackage package = new ExcelPackage(stream))
                    {
                        AddSheetExcel(reporter1, package, fmtName1);
                        AddSheetExcel(reporter2, package, fmtName2);
                        package.Save();
                    }
                    stream.Close();
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        "Ведомость успешно сохранена по пути " + outFileFullName + "\n");
                }
                ShowReportFolder(Path());
            }
            catch (IOException e)
            {
                _logSrv.Wrn(e.Message);
                if (System.Windows.MessageBox.Show(
                            "Не удалось сохранить ведомость по пути " + outFileFullName + ". " +
                            "Возможно файл уже открыт в Excel. Закройте его и повторите попытку создания ведомости."
                            + " Открыть папку с ведомостями?", "Ошибка создания ведомости",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The retry passes the sheet names as literals; they equal the ones the only
                    // caller passes.
                    WriteToExcel(reporter1, "По отметкам", reporter2, "По объёмам", outFileFullName);
                    ShowReportFolder(Path());
                }
            }
        }

        /// <summary>
        /// The first row is written as text; later rows go through GetTypedValue so numbers become
        /// numeric cells. An empty row list would make First() throw, but both callers pass a
        /// header row.
        /// </summary>
        private void AddSheetExcel(List<List<string>> reporter, ExcelPackage package,
            string sheetName)
        {
            var worksheet = package.Workbook.Worksheets.Add(sheetName);
            List<string> strList = reporter.First();
            for (int j = 0; j < strList.Count; j++)
            {
                worksheet.Cells[1, j + 1].Value = strList[j];
            }

            // Worksheet cells are 1-based, so list row i goes to sheet row i + 1 and field j to
            // column j + 1.
            for (int i = 1; reporter.Count > i; i++)
            {
                for (int j = 0; reporter[i].Count > j; j++)
                {
                    worksheet.Cells[i + 1, j + 1].Value = GetTypedValue(reporter[i][j]);
                }
            }
        }

        /// <summary>
        /// Picks the narrowest type that parses: empty text becomes an empty string, then int, long
        /// and double are tried in turn, and anything else stays text. The padding added by
        /// GridRowValues is accepted as surrounding white space by the default parsing styles of
        /// all three number types.
        /// </summary>
        private static object GetTypedValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return string.Empty;
            }
            else if (int.TryParse(strValue, out int intValue))
            {
                return intValue;
            }
            else if (long.TryParse(strValue, out long longValue))
            {
                return longValue;
            }
            else if (double.TryParse(strValue, out double doubleValue))
            {
                return doubleValue;
            }
            else
            {
                return strValue;
            }
        }

        /// <summary>
        /// Folder of the active drawing's file.
        /// </summary>
        private string Path()
        {
            return System.IO.Path.GetDirectoryName(Application.DocumentManager.MdiActiveDocument.Name);
        }

        /// <summary>
        /// Builds the volume table: a title row, a row of three merged group headings, a column
        /// header row, then one row per data cell with its letter, number, cut, fill and running
        /// totals of both. The table is appended to the record returned by GetBlockTableRec and its
        /// width in drawing units is returned; a failure while adding it is logged and 0 is
        /// returned.
        /// </summary>
        private double DVtable(string name, TVolumeCell[,] Grid, Point3d TableBasialPoint,
                               double DrawingScale, ResultBuffer xDataSave)
        {
            double result = 0;
            int i_max = 0;
            int j_max = 0;
            try
            {
                i_max = Grid.GetUpperBound(0);
                j_max = Grid.GetUpperBound(1);
            }
            catch (ArgumentException e)
            {
                _logSrv.Err(e.Message);
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message);
            }

            int iRows = 0;
            // A 1 by 1 array yields no table and a width of 0.
            if ((i_max + j_max) == 0) { return result; }

            // Data cells are counted first so SetSize can reserve one row for each after the three
            // heading rows.
            for (int i = 0; i <= i_max - 1; i++)
            {
                for (int j = 0; j <= j_max - 1; j++)
                {
                    if (Grid[i, j].IsCellData)
                    {
                        iRows++;
                    }
                }
            }

            Table NewTable = new Table();
            NewTable.Position = TableBasialPoint;
            NewTable.TableStyle = _db.Tablestyle;
            // Twelve data cells give 15 rows of 6 columns.
            NewTable.SetSize(iRows + 3, 6);

            // Row height and column width follow the drawing scale: 3.8 and 25 units at scale 1.
            NewTable.SetRowHeight(3.8 * DrawingScale);
            NewTable.SetColumnWidth(25 * DrawingScale);
            // The table carries the same XData as the other report entities, so the erase step
            // finds it too.
            NewTable.XData = xDataSave;

            NewTable.Cells[0, 0].TextHeight = 3 * DrawingScale;
            NewTable.Cells[0, 0].TextString = "Общая ведомость объёмов по поверхности " + name;
            NewTable.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;
            SetMargin(NewTable.Cells[0, 0], DrawingScale * 3, DrawingScale * 1);

            CellRange range1 = CellRange.Create(NewTable, 1, 0, 1, 1);
            NewTable.MergeCells(range1);

            CellRange range2 = CellRange.Create(NewTable, 1, 2, 1, 3);
            NewTable.MergeCells(range2);

            CellRange range3 = CellRange.Create(NewTable, 1, 4, 1, 5);
            NewTable.MergeCells(range3);

            NewTable.Cells[1, 0].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 0].TextString = "ВСКРЫША";

            NewTable.Cells[1, 2].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 2].TextString = "ВСКРЫША";

            NewTable.Cells[1, 4].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 4].TextString = "ПОЛЕЗНОЕ ИСКОПАЕМОЕ";

            SetMargin(NewTable.Cells[1, 0], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 2], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 4], DrawingScale * 1.5, DrawingScale * 1);

            NewTable.Cells[2, 0].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[2, 0].TextString = "R";

            NewTable.Cells[2, 1].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 1].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[2, 1].TextString = "C";

            NewTable.Cells[2, 2].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 2].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[2, 2].TextString = "Объём (куб.м)";

            NewTable.Cells[2, 3].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 3].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[2, 3].TextString = "ПОЛЕЗНОЕ ИСКОПАЕМОЕ";

            NewTable.Cells[2, 4].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 4].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[2, 4].TextString = "Объём (куб.м)";

            NewTable.Cells[2, 5].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 5].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[2, 5].TextString = "ПОЛЕЗНОЕ ИСКОПАЕМОЕ";

            SetMargin(NewTable.Cells[2, 0], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[2, 1], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[2, 2], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[2, 3], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[2, 4], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[2, 5], DrawingScale * 1.5, DrawingScale * 1);

            // Data rows start at index 3 because iRows is incremented before each write.
            iRows = 2;
            double result1 = 0;
            double result2 = 0;
            for (int i = 0; i <= i_max - 1; i++)
            {
                for (int j = 0; j <= j_max - 1; j++)
                {
                    if (Grid[i, j].IsCellData)
                    {
                        iRows++;
                        result1 = result1 + Grid[i, j].V1;
                        result2 = result2 + Grid[i, j].V2;

                        SetMargin(NewTable.Cells[iRows, 0], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 1], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 2], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 3], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 4], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 5], DrawingScale * 1, DrawingScale * 1);

                        NewTable.Cells[iRows, 0].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 0].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 0].TextString = Grid[i, j].CellNameXK;

                        NewTable.Cells[iRows, 1].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 1].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 1].TextString = Grid[i, j].CellRowK.ToString();

                        NewTable.Cells[iRows, 2].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 2].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 2].TextString = Grid[i, j].V1.ToString("N2");

                        NewTable.Cells[iRows, 3].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 3].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 3].TextString = Grid[i, j].V2.ToString("N2");

                        NewTable.Cells[iRows, 4].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 4].Alignment = CellAlignment.MiddleCenter;
                        // Columns 4 and 5 show the totals accumulated so far, so the last row
                        // holds the sums of all cut and all fill.
                        NewTable.Cells[iRows, 4].TextString = result1.ToString("N2");

                        NewTable.Cells[iRows, 5].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 5].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 5].TextString = result2.ToString("N2");
                    }
                }
            }

            // Layout is generated from the cell sizes set above before the table is added to the
            // drawing.
            NewTable.GenerateLayout();

            try
            {
                //Добавляем созданную таблицу в текущий чертеж
                // The report's own transaction is open here: it is used, and left for the report
                // to commit.
                Transaction trans = _c3dSrv.StartTransaction(out bool isStart);
                using (isStart ? trans : null)
                {
                    BlockTable bt = trans.GetObject(Application.DocumentManager.MdiActiveDocument.
                                                 Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(trans, bt, OpenMode.ForWrite))
                    {
                        btr.AppendEntity(NewTable);
                        trans.AddNewlyCreatedDBObject(NewTable, true);
                        // The width is the X span of the table's extents, which the caller uses to
                        // place the next table.
                        result = NewTable.GeometricExtents.MaxPoint.X - NewTable.GeometricExtents.MinPoint.X;
                    }
                    if (isStart) { trans.Commit(); }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }

            return result;
        }

        /// <summary>
        /// Sets cell margins: d1 for top and bottom, d2 for left, right and the horizontal margin.
        /// </summary>
        private void SetMargin(Cell cell, double d1, double d2)
        {
            cell.Borders.Horizontal.Margin = d2;
            cell.Borders.Top.Margin = d1;
            cell.Borders.Bottom.Margin = d1;
            cell.Borders.Left.Margin = d2;
            cell.Borders.Right.Margin = d2;
        }

        /// <summary>
        /// Builds the node table: a title row, a column header row, then one row per data node with
        /// its letter, number, X, Y and the base, comparison and volume surface elevations, each
        /// blank where the value is still -999. Returns the table width the same way DVtable does.
        /// </summary>
        private double DHTable(string name, TGridNode[,] Grid, Point3d TableBasialPoint, double DrawingScale, ResultBuffer xDataSave)
        {
            double result = 0;
            int i_max = 0;
            int j_max = 0;
            try
            {
                i_max = Grid.GetUpperBound(0);
                j_max = Grid.GetUpperBound(1);
            }
            catch (ArgumentException e)
            {
                _logSrv.Err(e.Message ?? "");
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }

            int iRows = 0;
            if ((i_max + j_max) == 0) { return result; }

            for (int i = 0; i <= i_max - 1; i++)
            {
                for (int j = 0; j <= j_max - 1; j++)
                {
                    if (Grid[i, j].IsPointData)
                    {
                        iRows++;
                    }
                }
            }

            Table NewTable = new Table();
            NewTable.Position = TableBasialPoint;
            NewTable.TableStyle = _db.Tablestyle;
            // Two heading rows plus one per data node, in seven columns.
            NewTable.SetSize(iRows + 2, 7);

            NewTable.SetRowHeight(3.8 * DrawingScale);
            NewTable.SetColumnWidth(20 * DrawingScale);
            NewTable.XData = xDataSave;

            NewTable.Cells[0, 0].TextHeight = 3 * DrawingScale;
            NewTable.Cells[0, 0].TextString = "Координаты сетки точек на поверхности " + name;
            NewTable.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;
            SetMargin(NewTable.Cells[0, 0], DrawingScale * 2, DrawingScale * 1);

            NewTable.Cells[1, 0].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 0].TextString = "R";

            NewTable.Cells[1, 1].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 1].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 1].TextString = "C";

            NewTable.Cells[1, 2].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 2].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 2].TextString = "X";

            NewTable.Cells[1, 3].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 3].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 3].TextString = "Y";

            NewTable.Cells[1, 4].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 4].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 4].TextString = "H";

            NewTable.Cells[1, 5].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 5].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 5].TextString = "H ИСХ";

            NewTable.Cells[1, 6].TextHeight = 2 * DrawingScale;
            NewTable.Cells[1, 6].Alignment = CellAlignment.MiddleCenter;
            NewTable.Cells[1, 6].TextString = "ПРИР";

            SetMargin(NewTable.Cells[1, 0], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 1], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 2], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 3], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 4], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 5], DrawingScale * 1.5, DrawingScale * 1);
            SetMargin(NewTable.Cells[1, 6], DrawingScale * 1.5, DrawingScale * 1);

            // iRows starts at 1 and is incremented before use, so the first data row is index 2.
            iRows = 1;
            for (int i = 0; i <= i_max - 1; i++)
            {
                for (int j = 0; j <= j_max - 1; j++)
                {
                    if (Grid[i, j].IsPointData)
                    {
                        iRows++;

                        NewTable.Cells[iRows, 0].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 0].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 0].TextString = Grid[i, j].CellNameXK;

                        NewTable.Cells[iRows, 1].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 1].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 1].TextString = Grid[i, j].RowK.ToString();

                        NewTable.Cells[iRows, 2].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 2].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 2].TextString = Grid[i, j].BasialPointRaschet.X.ToString("N2");

                        NewTable.Cells[iRows, 3].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 3].Alignment = CellAlignment.MiddleCenter;
                        NewTable.Cells[iRows, 3].TextString = Grid[i, j].BasialPointRaschet.Y.ToString("N2");

                        NewTable.Cells[iRows, 4].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 4].Alignment = CellAlignment.MiddleCenter;
                        // -999 marks an elevation that could not be sampled; it is shown as an
                        // empty cell.
                        if (Grid[i, j].PointValue2 != -999)
                        {
                            NewTable.Cells[iRows, 4].TextString = Grid[i, j].PointValue2.ToString("N2");
                        }
                        else
                        {
                            NewTable.Cells[iRows, 4].TextString = "";
                        }

                        NewTable.Cells[iRows, 5].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 5].Alignment = CellAlignment.MiddleCenter;
                        if (Grid[i, j].PointValue1 != -999)
                        {
                            NewTable.Cells[iRows, 5].TextString = Grid[i, j].PointValue1.ToString("N2");
                        }
                        else
                        {
                            NewTable.Cells[iRows, 5].TextString = "";
                        }

                        NewTable.Cells[iRows, 6].TextHeight = 1.9 * DrawingScale;
                        NewTable.Cells[iRows, 6].Alignment = CellAlignment.MiddleCenter;
                        if (Grid[i, j].PointValue != -999)
                        {
                            NewTable.Cells[iRows, 6].TextString = Grid[i, j].PointValue.ToString("N2");
                        }
                        else
                        {
                            NewTable.Cells[iRows, 6].TextString = "";
                        }

                        SetMargin(NewTable.Cells[iRows, 0], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 1], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 2], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 3], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 4], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 5], DrawingScale * 1, DrawingScale * 1);
                        SetMargin(NewTable.Cells[iRows, 6], DrawingScale * 1, DrawingScale * 1);
                    }
                }
            }
            NewTable.GenerateLayout();

            try
            {
                //Добавляем созданную таблицу в текущий чертеж
                // The report's own transaction is open here: it is used, and left for the report
                // to commit.
                Transaction trans = _c3dSrv.StartTransaction(out bool isStart);
                using (isStart ? trans : null)
                {
                    BlockTable bt = trans.GetObject(Application.DocumentManager.MdiActiveDocument.
                                                 Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(trans, bt, OpenMode.ForWrite))
                    {
                        btr.AppendEntity(NewTable);
                        trans.AddNewlyCreatedDBObject(NewTable, true);
                        result = NewTable.GeometricExtents.MaxPoint.X - NewTable.GeometricExtents.MinPoint.X;
                    }
                    if (isStart) { trans.Commit(); }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }

            return result;
        }

        /// <summary>
        /// Inserts a node marker at the node, rotated to the grid angle and scaled by the drawing
        /// scale, and fills its attributes: C2 the node label, C3 the comparison surface elevation,
        /// C4 the base surface elevation and C5 the volume surface elevation. Each elevation is
        /// left empty at -999 and wrapped in parentheses when its own bracket option is on.
        /// </summary>
        private void SetBlkButtonCoor(Transaction tr, BlockTableRecord btr, TGridNode ButtonPoint, ObjectId blkID,
                                   double angle, string layerName, ResultBuffer xDataSave)
        {
            try
            {
                // Nodes without data are skipped here as well as by the caller.
                if (!ButtonPoint.IsPointData)
                    return;

                BlockReference blockRef = new BlockReference(ButtonPoint.BasialPointRaschet, blkID);

                // Rotation in radians equals Settings.Angle, so the marker lines up with the grid
                // axes.
                blockRef.Rotation = angle;
                blockRef.ScaleFactors = new Scale3d(_drawingScale, _drawingScale, _drawingScale);
                blockRef.Layer = layerName;
                blockRef.XData = xDataSave;

                // Add the block reference to the current space
                btr.AppendEntity(blockRef);
                tr.AddNewlyCreatedDBObject(blockRef, true);

                // Inserting a block reference does not create attribute references; each attribute
                // definition in the block is copied into a new reference positioned with the block
                // transform.
                ObjectId idbt = blockRef.BlockTableRecord;
                BlockTableRecord btrn = idbt.GetObject(OpenMode.ForRead) as BlockTableRecord;

                // Set the value for the attributes
                foreach (ObjectId arId in btrn)
                {
                    AttributeDefinition acAtDef = arId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                    if (acAtDef != null)
                    {
                        AttributeReference acAtRef = new AttributeReference();
                        acAtRef.SetAttributeFromBlock(acAtDef, blockRef.BlockTransform);
                        acAtRef.Position = acAtDef.Position.TransformBy(blockRef.BlockTransform);

                        if (acAtRef.Tag == "C2")
                        {
                            // The label is the row letter followed by the number, for example
                            // 'C2'.
                            acAtRef.TextString = ButtonPoint.CellNameXK + ButtonPoint.RowK.ToString();
                        }
                        else if (acAtRef.Tag == "C3")
                        {
                            if (ButtonPoint.PointValue1 != -999)
                            {
                                acAtRef.TextString = ButtonPoint.PointValue1.ToString("N2");
                                if (Settings.IsBracketsDesign) acAtRef.TextString = "(" + acAtRef.TextString + ")";
                            }
                            else
                            {
                                acAtRef.TextString = "";
                            }
                        }
                        else if (acAtRef.Tag == "C4")
                        {
                            if (ButtonPoint.PointValue2 != -999)
                            {
                                acAtRef.TextString = ButtonPoint.PointValue2.ToString("N2");
                                if (Settings.IsBracketsExisting) acAtRef.TextString = "(" + acAtRef.TextString + ")";
                            }
                            else
                            {
                                acAtRef.TextString = "";
                            }
                        }
                        else if (acAtRef.Tag == "C5")
                        {
                            if (ButtonPoint.PointValue != -999)
                            {
                                acAtRef.TextString = ButtonPoint.PointValue.ToString("N2");
                                if (Settings.IsBracketsDifference) acAtRef.TextString = "(" + acAtRef.TextString + ")";
                            }
                            else
                            {
                                acAtRef.TextString = "";
                            }
                        }
                        blockRef.AttributeCollection.AppendAttribute(acAtRef);
                        tr.AddNewlyCreatedDBObject(acAtRef, true);
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message);
            }
        }

        //БЛ атрибут для объёмов выемки и насыпи
        private ObjectId GetBlkAtributDef()
        {
            // Returns the ID of the volume label block LEG_BLK, defining it first if the drawing
            // lacks it: two attributes centred on the origin, C2 just above and C3 just below, on
            // their own layers. A new definition is committed; when the block already exists
            // nothing changes and the transaction is aborted. On error the ID stays ObjectId.Null.
            ObjectId FontId = ObjectId.Null;
            bool isExisting = false;

            try
            {
                using (Transaction tr =
                    Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(
                    Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead)
                    as BlockTable;

                    if (!bt.Has("LEG_BLK"))
                    {
                        // The text style comes from a named style when the drawing has it,
                        // otherwise from the database's current text style.
                        ObjectId StylID = _c3dSrv.TextStyleID("Стиль_по_умолчанию");
                        if (StylID == ObjectId.Null)
                        {
                            StylID = GetDefaultTextStyle();
                        }
                        // Создаём определение блока
                        BlockTableRecord btr = new BlockTableRecord();
                        btr.Name = "LEG_BLK";
                        btr.Origin = new Point3d(0, 0, 0);
                        btr.Units = UnitsValue.Undefined;
                        btr.Annotative = AnnotativeStates.True;
                        // Добавляем определение нового блока в таблицу блоков
                        bt.UpgradeOpen();
                        bt.Add(btr);
                        bt.DowngradeOpen();

                        // Attribute layers must exist before they are assigned; SetNameBlock finds
                        // this transaction as the top one and works inside it.
                        SetNameBlock("LEG_БЛК_3", 3, false);
                        SetNameBlock("HP_Граница_Привл_-_ПЛ", 1, false);

                        AttributeDefinition ACAttDef1 =
                        new AttributeDefinition(new Point3d(0, 1, 0),
                        "", "C2", "",
                        StylID);

                        ACAttDef1.Layer = "LEG_БЛК_3";
                        ACAttDef1.Height = 2;
                        ACAttDef1.VerticalMode = TextVerticalMode.TextBottom;
                        ACAttDef1.HorizontalMode = TextHorizontalMode.TextCenter;
                        ACAttDef1.AlignmentPoint = new Point3d(0, 1, 0);

                        btr.AppendEntity(ACAttDef1);
                        tr.AddNewlyCreatedDBObject(ACAttDef1, true);

                        AttributeDefinition ACAttDef2 =
                        new AttributeDefinition(new Point3d(0, -1, 0),
                        "", "C3", "",
                        StylID);

                        ACAttDef2.Layer = "HP_Граница_Привл_-_ПЛ";
                        ACAttDef2.Height = 2;
                        ACAttDef2.VerticalMode = TextVerticalMode.TextTop;
                        ACAttDef2.HorizontalMode = TextHorizontalMode.TextCenter;
                        ACAttDef2.AlignmentPoint = new Point3d(0, -1, 0);

                        btr.AppendEntity(ACAttDef2);
                        tr.AddNewlyCreatedDBObject(ACAttDef2, true);

                        // The record was added to the table above; registering it with the
                        // transaction here makes the commit keep it.
                        tr.AddNewlyCreatedDBObject(btr, true);
                        FontId = btr.ObjectId;
                        isExisting = false;
                    }
                    else
                    {
                        FontId = bt["LEG_BLK"];
                        isExisting = true;
                    }
                    if (isExisting)
                    {
                        tr.Abort();
                    }
                    else
                    {
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message);
            }

            return FontId;
        }

        // Текущий стиль текста чертежа
        private ObjectId GetDefaultTextStyle()
        {
            return Application.DocumentManager.MdiActiveDocument.Database.Textstyle;
        }

        //Блок с кнопкой типа ОТМЕТКА в сетке высот
        private ObjectId GetBlkAtriButton()
        {
            ObjectId FontId = ObjectId.Null;
            bool isExisting = false;

            try
            {
                using (Transaction tr =
                Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(
                    Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (!bt.Has("LEG_BLK1"))
                    {
                        ObjectId StylID = _c3dSrv.TextStyleID("Стиль_по_умолчанию");
                        if (StylID == ObjectId.Null)
                        {
                            StylID = GetDefaultTextStyle();
                        }
                        // Создаём определение блока
                        BlockTableRecord btr = new BlockTableRecord();
                        btr.Name = "LEG_BLK1";
                        btr.Origin = new Point3d(0, 0, 0);
                        btr.Units = UnitsValue.Undefined;
                        btr.Annotative = AnnotativeStates.True;
                        // Добавляем определение нового блока в таблицу блоков
                        bt.UpgradeOpen();
                        bt.Add(btr);
                        bt.DowngradeOpen();

                        SetNameBlock("LEG_СЕТ", 7, false);

                        Line pLine1 = new Line(new Point3d(-5, 0, 0), new Point3d(5, 0, 0));
                        Line pLine2 = new Line(new Point3d(0, 3, 0), new Point3d(0, -3, 0));

                        // Colour index 256 is ByLayer, so the lines take the colour of their
                        // layer.
                        pLine1.ColorIndex = 256;
                        pLine1.Layer = "LEG_СЕТ";
                        pLine2.Layer = "LEG_СЕТ";

                        pLine1.ColorIndex = 256;
                        pLine2.ColorIndex = 256;

                        btr.AppendEntity(pLine1);
                        btr.AppendEntity(pLine2);

                        tr.AddNewlyCreatedDBObject(pLine1, true);
                        tr.AddNewlyCreatedDBObject(pLine2, true);

                        SetNameBlock("LEG_БЛК_6", 6, false);
                        AttributeDefinition ACAttDef1 =
                        new AttributeDefinition(new Point3d(-1, 1, 0),
                        "", "C2", "",
                        StylID);

                        ACAttDef1.Layer = "LEG_БЛК_6";
                        ACAttDef1.Height = 1.9;
                        ACAttDef1.VerticalMode = TextVerticalMode.TextBottom;
                        ACAttDef1.HorizontalMode = TextHorizontalMode.TextRight;
                        ACAttDef1.AlignmentPoint = new Point3d(-1, 1, 0);

                        btr.AppendEntity(ACAttDef1);
                        tr.AddNewlyCreatedDBObject(ACAttDef1, true);

                        SetNameBlock("LEG_БЛК_1", 1, false);
                        AttributeDefinition ACAttDef2 =
                        new AttributeDefinition(new Point3d(1, 1, 0),
                        "", "C3", "",
                        StylID);

                        ACAttDef2.Layer = "LEG_БЛК_1";
                        ACAttDef2.Height = 1.9;
                        ACAttDef2.VerticalMode = TextVerticalMode.TextBottom;
                        ACAttDef2.HorizontalMode = TextHorizontalMode.TextLeft;
                        ACAttDef2.AlignmentPoint = new Point3d(1, 1, 0);

                        btr.AppendEntity(ACAttDef2);
                        tr.AddNewlyCreatedDBObject(ACAttDef2, true);

                        SetNameBlock("LEG_ТАБ", 3, false);
                        AttributeDefinition ACAttDef3 =
                        new AttributeDefinition(new Point3d(1, -1, 0),
                        "", "C4", "",
                        StylID);

                        ACAttDef3.Layer = "LEG_ТАБ";
                        ACAttDef3.Height = 1.9;
                        ACAttDef3.VerticalMode = TextVerticalMode.TextTop;
                        ACAttDef3.HorizontalMode = TextHorizontalMode.TextLeft;
                        ACAttDef3.AlignmentPoint = new Point3d(1, -1, 0);

                        btr.AppendEntity(ACAttDef3);
                        tr.AddNewlyCreatedDBObject(ACAttDef3, true);

                        SetNameBlock("LEG_БЛК_7", 7, false);
                        AttributeDefinition ACAttDef4 =
                        new AttributeDefinition(new Point3d(-1, -1, 0),
                        "", "C5", "",
                        StylID);

                        ACAttDef4.Layer = "LEG_БЛК_7";
                        ACAttDef4.Height = 1.9;
                        ACAttDef4.VerticalMode = TextVerticalMode.TextTop;
                        ACAttDef4.HorizontalMode = TextHorizontalMode.TextRight;
                        ACAttDef4.AlignmentPoint = new Point3d(-1, -1, 0);

                        btr.AppendEntity(ACAttDef4);
                        tr.AddNewlyCreatedDBObject(ACAttDef4, true);

                        tr.AddNewlyCreatedDBObject(btr, true);
                        FontId = btr.ObjectId;
                        isExisting = false;
                    }
                    else
                    {
                        FontId = bt["LEG_BLK1"];
                        isExisting = true;
                    }
                    if (isExisting)
                    {
                        tr.Abort();
                    }
                    else
                    {
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }

            return FontId;
        }

        private ObjectId GetBlkStrelButton()
        {
            // Returns the ID of the line label block LEG_BLK2, creating it if absent: a circle of
            // radius 2 around the origin with attribute C1 centred in it, on layer 0. rotbutview
            // and rotbutviewW fill C1 with a row letter or a column number.
            ObjectId FontId = ObjectId.Null;
            bool isExisting = false;
            try
            {
                using (Transaction tr =
                Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(
                    Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (!bt.Has("LEG_BLK2"))
                    {
                        ObjectId StylID = _c3dSrv.TextStyleID("Стиль_по_умолчанию");
                        if (StylID == ObjectId.Null)
                        {
                            StylID = GetDefaultTextStyle();
                        }
                        // Создаём определение блока
                        BlockTableRecord btr = new BlockTableRecord();
                        btr.Name = "LEG_BLK2";
                        btr.Origin = new Point3d(0, 0, 0);
                        btr.Units = UnitsValue.Undefined;
                        btr.Annotative = AnnotativeStates.True;
                        // Добавляем определение нового блока в таблицу блоков
                        bt.UpgradeOpen();
                        bt.Add(btr);
                        bt.DowngradeOpen();

                        Circle pCircle = new Circle(Point3d.Origin,
                                                    Vector3d.ZAxis, 2);
                        // Colour index 0 is ByBlock, so the circle and the text follow the colour
                        // of each inserted reference.
                        pCircle.ColorIndex = 0;
                        pCircle.Layer = "0";
                        btr.AppendEntity(pCircle);
                        tr.AddNewlyCreatedDBObject(pCircle, true);

                        AttributeDefinition ACAttDef1 =
                        new AttributeDefinition(Point3d.Origin,
                        "", "C1", "",
                        StylID);

                        ACAttDef1.Layer = "0";
                        ACAttDef1.ColorIndex = 0;
                        ACAttDef1.Height = 2;
                        ACAttDef1.VerticalMode = TextVerticalMode.TextVerticalMid;
                        ACAttDef1.HorizontalMode = TextHorizontalMode.TextMid;
                        ACAttDef1.AlignmentPoint = Point3d.Origin;

                        btr.AppendEntity(ACAttDef1);
                        tr.AddNewlyCreatedDBObject(ACAttDef1, true);

                        tr.AddNewlyCreatedDBObject(btr, true);
                        FontId = btr.ObjectId;
                        isExisting = false;
                    }
                    else
                    {
                        FontId = bt["LEG_BLK2"];
                        isExisting = true;
                    }
                    if (isExisting)
                    {
                        tr.Abort();
                    }
                    else
                    {
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }

            return FontId;
        }

        /// <summary>
        /// Truncates toward zero: 2.7 gives 2 and -2.7 gives -2. AddExtraPoint relies on this and
        /// then steps down when the result lies above the minimum.
        /// </summary>
        private double Int(double number)
        {
            if (number >= 0)
                return Math.Floor(number);
            else
                return -Math.Floor(-number);
        }

        /// <summary>
        /// Ensures a layer with the given name exists, creating it with the given colour index and
        /// frozen state; an existing layer is left unchanged. Returns the name, or an empty string
        /// if anything throws.
        /// </summary>
        private string SetNameBlock(string layerName, int colorIndex = 7, bool isFrozen = false)
        {
            try
            {
                Transaction tr;
                bool if_TR = false;
                // Works inside the current top transaction when there is one, so the new layer is
                // committed with the caller's work; otherwise it opens, commits and disposes its
                // own.
                if (Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.TopTransaction != null)
                {
                    tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.TopTransaction;
                    if_TR = false;
                }
                else
                {
                    tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                    if_TR = true;
                }
                try
                {
                    LayerTable lt = tr.GetObject(
                        Application.DocumentManager.MdiActiveDocument.Database.LayerTableId,
                        OpenMode.ForRead) as LayerTable;

                    string Layerstr1 = layerName;
                    // Проверка есть ли слой с таким именем. Если слоя нет, то создаем его.
                    if (!lt.Has(Layerstr1))
                    {
                        LayerTableRecord ltr = new LayerTableRecord();
                        ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                        // Присваиваем имя для слоя
                        ltr.Name = Layerstr1;
                        lt.UpgradeOpen();
                        lt.Add(ltr);
                        tr.AddNewlyCreatedDBObject(ltr, true);
                        // Присваиваем цвет для слоя
                        ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)colorIndex);
                        ltr.IsFrozen = isFrozen;
                    }
                    if (if_TR) { tr.Commit(); }
                }
                finally
                {
                    if (if_TR) { tr.Dispose(); }
                }
                return layerName;
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
                return "";
            }
        }

        /// <summary>
        /// Registers an XData application name once per drawing; later calls find it and change
        /// nothing. Commits only a transaction it started itself.
        /// </summary>
        private void SaveRegappTable(string regAppName)
        {
            using (Transaction tr = _c3dSrv.StartTransaction(out bool isStart))
            {
                RegAppTable rat = tr.GetObject(
                    Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId,
                    OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(regAppName))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;
                    rat.Add(ratr);
                    rat.DowngradeOpen();
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }
                if (isStart) { tr.Commit(); }
            }
        }

        //Добавляем созданный блок в текущий чертеж
        private void BlkAddAtributsRashet(Transaction tr, BlockTableRecord btr, TVolumeCell ButtonPoint,
                                          ObjectId blkID, double angle,
                                          string layerName, ResultBuffer xDataSave)
        {
            // Inserts the volume label block at a data cell's centre, rotated and scaled like the
            // node markers, and fills C3 with the cut and C2 with the fill, each after its own
            // prefix; a value of -999 prints as a dash after the prefix. The attribute references
            // also receive the report XData.
            try
            {
                if (ButtonPoint.IsCellData)
                {
                    BlockReference blockRef = new BlockReference(ButtonPoint.BasialPointRaschet,
                                                                blkID);
                    blockRef.Rotation = angle;
                    blockRef.ScaleFactors = new Scale3d(_drawingScale, _drawingScale, _drawingScale);
                    blockRef.Layer = layerName;
                    blockRef.XData = xDataSave;

                    // Add the block reference to the current space
                    btr.AppendEntity(blockRef);
                    tr.AddNewlyCreatedDBObject(blockRef, true);

                    ObjectId idbt = blockRef.BlockTableRecord;
                    BlockTableRecord btrn = idbt.GetObject(OpenMode.ForRead) as BlockTableRecord;

                    // Set the value for the attributes
                    foreach (ObjectId arId in btrn)
                    {
                        AttributeDefinition acAtDef = arId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (acAtDef != null)
                        {
                            AttributeReference acAtRef = new AttributeReference();
                            acAtRef.SetAttributeFromBlock(acAtDef, blockRef.BlockTransform);
                            acAtRef.Position = acAtDef.Position.TransformBy(blockRef.BlockTransform);
                            acAtRef.XData = xDataSave;

                            if (acAtRef.Tag == "C3")
                            {
                                if (ButtonPoint.V1 != -999)
                                {
                                    acAtRef.TextString = "Вскр: " + ButtonPoint.V1.ToString("N2");
                                }
                                else
                                {
                                    acAtRef.TextString = "Вскр: -";
                                }
                            }
                            else if (acAtRef.Tag == "C2")
                            {
                                if (ButtonPoint.V2 != -999)
                                {
                                    acAtRef.TextString = "ПИ: " + ButtonPoint.V2.ToString("N2");
                                }
                                else
                                {
                                    acAtRef.TextString = "ПИ: -";
                                }
                            }
                            blockRef.AttributeCollection.AppendAttribute(acAtRef);
                            tr.AddNewlyCreatedDBObject(acAtRef, true);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }
        }

        //Рисуем полилинию по точкам сетки
        private void DrowingDwgArea(Transaction tr, BlockTableRecord btr, Point3dCollection basialPointC, string layerName, ResultBuffer xDataSave)
        {
            // Draws an open 2D polyline through one run of consecutive data nodes, on the report
            // layer and tagged with the report XData.
            try
            {
                if (basialPointC.Count > 0)
                {
                    Polyline2d pPolyLine = new Polyline2d(Poly2dType.SimplePoly, basialPointC, 0, false,
                                                          0, 0, null);

                    pPolyLine.Layer = layerName;
                    pPolyLine.XData = xDataSave;
                    btr.AppendEntity(pPolyLine);
                    tr.AddNewlyCreatedDBObject(pPolyLine, true);
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }
        }

        /// <summary>
        /// Polar offset: moves the point dist along direction rad in the XY plane and keeps Z, so
        /// Offset((0,0,5), π/2, 3) gives (0,3,5).
        /// </summary>
        private Point3d Offset(Point3d pnt, double rad, double dist)
        {
            Point3d np = new Point3d(pnt[0], pnt[1], pnt[2]);
            return new Point3d(np.X + dist * Math.Cos(rad), np.Y + dist * Math.Sin(rad), np.Z);
        }

        //БЛ из массива точек
        private void rotbutview(Transaction tr, BlockTableRecord btr, Point3dCollection basialPointC, ObjectId blkID,
                                double angle, string temp_bsc_nn,
                                string layerName, ResultBuffer xDataSave)
        {
            // Places the row-letter block at both ends of a row run: before the first point, 11
            // scaled units back along the grid X direction (angle + π), and after the last point,
            // 11 units forward along it. With angle 0 and scale 1, a run from (100,200) to
            // (150,200) gets labels at (89,200) and (161,200).
            try
            {
                if (basialPointC.Count > 0)
                {
                    BlockReference blkRecord = new BlockReference(Offset(basialPointC[0], angle + Math.PI, 11 * _drawingScale),
                    blkID);
                    blkRecord.Rotation = angle;
                    blkRecord.ScaleFactors = new Scale3d(_drawingScale, _drawingScale, _drawingScale);
                    blkRecord.Layer = layerName;
                    blkRecord.XData = xDataSave;
                    btr.AppendEntity(blkRecord);
                    tr.AddNewlyCreatedDBObject(blkRecord, true);

                    ObjectId idbt = blkRecord.BlockTableRecord;
                    BlockTableRecord btrn = idbt.GetObject(OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId arId in btrn)
                    {
                        AttributeDefinition acAtDef = arId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (acAtDef != null)
                        {
                            AttributeReference acAtRef = new AttributeReference();
                            acAtRef.SetAttributeFromBlock(acAtDef, blkRecord.BlockTransform);
                            acAtRef.Position = acAtDef.Position.TransformBy(blkRecord.BlockTransform);
                            acAtRef.XData = xDataSave;

                            if (acAtRef.Tag == "C1")
                            {
                                acAtRef.TextString = temp_bsc_nn;
                            }
                            blkRecord.AttributeCollection.AppendAttribute(acAtRef);
                            tr.AddNewlyCreatedDBObject(acAtRef, true);
                        }
                    }
                    blkRecord = new BlockReference(Offset(basialPointC[basialPointC.Count - 1],
                                                                      angle, 11 * _drawingScale),
                    blkID);
                    blkRecord.Rotation = angle;
                    blkRecord.ScaleFactors = new Scale3d(_drawingScale, _drawingScale, _drawingScale);
                    blkRecord.Layer = layerName;
                    blkRecord.XData = xDataSave;
                    btr.AppendEntity(blkRecord);
                    tr.AddNewlyCreatedDBObject(blkRecord, true);

                    idbt = blkRecord.BlockTableRecord;
                    btrn = idbt.GetObject(OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId arId in btrn)
                    {
                        AttributeDefinition acAtDef = arId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (acAtDef != null)
                        {
                            AttributeReference acAtRef = new AttributeReference();
                            acAtRef.SetAttributeFromBlock(acAtDef, blkRecord.BlockTransform);
                            acAtRef.Position = acAtDef.Position.TransformBy(blkRecord.BlockTransform);
                            acAtRef.XData = xDataSave;

                            if (acAtRef.Tag == "C1")
                            {
                                acAtRef.TextString = temp_bsc_nn;
                            }
                            blkRecord.AttributeCollection.AppendAttribute(acAtRef);
                            tr.AddNewlyCreatedDBObject(acAtRef, true);
                        }
                    }
                }
            }

            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }
        }

        //БЛ из массива точек
        private void rotbutviewW(Transaction tr, BlockTableRecord btr, Point3dCollection basialPointC, ObjectId blkID,
                                 double angle, int temp_bsc_nn,
                                 string layerName, ResultBuffer xDataSave)
        {
            // Column counterpart of rotbutview: labels sit 6 scaled units off the column's ends,
            // at angle + 3π/2 from the first point and angle + π/2 from the last. With angle 0 and
            // scale 1, a column from (100,200) to (100,260) gets labels at (100,194) and
            // (100,266).
            try
            {
                if (basialPointC.Count > 0)
                {
                    BlockReference blkRecord = new BlockReference(Offset(basialPointC[0], angle + 3 * Math.PI / 2, 6 * _drawingScale),
                    blkID);
                    blkRecord.Rotation = angle;
                    blkRecord.ScaleFactors = new Scale3d(_drawingScale, _drawingScale, _drawingScale);
                    blkRecord.Layer = layerName;
                    blkRecord.XData = xDataSave;
                    btr.AppendEntity(blkRecord);
                    tr.AddNewlyCreatedDBObject(blkRecord, true);

                    ObjectId idbt = blkRecord.BlockTableRecord;
                    BlockTableRecord btrn = idbt.GetObject(OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId arId in btrn)
                    {
                        AttributeDefinition acAtDef = arId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (acAtDef != null)
                        {
                            AttributeReference acAtRef = new AttributeReference();
                            acAtRef.SetAttributeFromBlock(acAtDef, blkRecord.BlockTransform);
                            acAtRef.Position = acAtDef.Position.TransformBy(blkRecord.BlockTransform);
                            acAtRef.XData = xDataSave;

                            if (acAtRef.Tag == "C1")
                            {
                                acAtRef.TextString = temp_bsc_nn.ToString();
                            }
                            blkRecord.AttributeCollection.AppendAttribute(acAtRef);
                            tr.AddNewlyCreatedDBObject(acAtRef, true);
                        }
                    }
                    blkRecord = new BlockReference(Offset(basialPointC[basialPointC.Count - 1],
                                                  angle + Math.PI / 2, 6 * _drawingScale),
                    blkID);
                    blkRecord.Rotation = angle;
                    blkRecord.ScaleFactors = new Scale3d(_drawingScale, _drawingScale, _drawingScale);
                    blkRecord.Layer = layerName;
                    blkRecord.XData = xDataSave;

                    btr.AppendEntity(blkRecord);
                    tr.AddNewlyCreatedDBObject(blkRecord, true);

                    idbt = blkRecord.BlockTableRecord;
                    btrn = idbt.GetObject(OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId arId in btrn)
                    {
                        AttributeDefinition acAtDef = arId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (acAtDef != null)
                        {
                            AttributeReference acAtRef = new AttributeReference();
                            acAtRef.SetAttributeFromBlock(acAtDef, blkRecord.BlockTransform);
                            acAtRef.Position = acAtDef.Position.TransformBy(blkRecord.BlockTransform);
                            acAtRef.XData = xDataSave;

                            if (acAtRef.Tag == "C1")
                            {
                                acAtRef.TextString = temp_bsc_nn.ToString();
                            }
                            blkRecord.AttributeCollection.AppendAttribute(acAtRef);
                            tr.AddNewlyCreatedDBObject(acAtRef, true);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message ?? "");
            }
        }

        /// <summary>
        /// Formats values into fixed-width report fields: each becomes a string left-aligned in
        /// length characters, and strings longer than length are cut. With length 15, a
        /// 13-character heading gets two trailing spaces.
        /// </summary>
        private List<string> GridRowValues(int length, string tpstr, params object[] prtarg)
        {
            List<string> values = new List<string>();

            // For length 10 this builds '{0,-10}': the minus sign left-aligns the text and pads it
            // on the right.
            string formatStr = "{0,-" + length.ToString() + "}";
            foreach(object prt in prtarg)
            {
                if (prt is string)
                {
                    string str = prt.ToString();
                    // The cut length is the shorter of the text and the field, so Substring never
                    // runs past the end of the text.
                    int cutLength = length > str.Length ? str.Length : length;
                    values.Add(String.Format(formatStr, str.Substring(0, cutLength)));
                }
                else
                {
                    values.Add(String.Format(formatStr, String.Format(prt.ToString(), tpstr)));
                }
            }

            return values;
        }

        /// <summary>
        /// Row letter from an index: 0 gives "A" and 3 gives "D". Values above 25 are reduced by 25
        /// until they are 25 or less, and the number of reductions follows the letter, so 30 gives
        /// "F1", as GridAnnotVM's row letters do.
        /// </summary>
        private string NumToAlpha(int number)
        {
            string s = string.Empty;
            int j = 0;
            int i = number;
            for (; i > 25; i -= 25)
            {
                j++;
            }
            if (j != 0)
            {
                // 65 is the character code of 'A'. More examples: 25 gives 'Z', 26 gives 'B1', 50
                // gives 'Z1' and 51 gives 'B2'.
                s = ((char)(i + 65)).ToString() + j;
            }
            else
            {
                s = ((char)(i + 65)).ToString();
            }
            return s;
        }
        #endregion
    }
}
