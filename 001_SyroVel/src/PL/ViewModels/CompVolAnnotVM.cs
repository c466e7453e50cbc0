/*
 * Computes cut and fill volumes triangle by triangle from a Civil 3D TIN volume surface and writes
 * the results to a text report, to optional drawing entities and to a summary table in model
 * space. The constructor loads collections and persisted settings and picks a default surface.
 * ExecuteCmd then copies the settings into a parameter object and runs
 * TINVolumeAnalysisFromVolumeObect. That method reads the surface's triangles, numbers their
 * distinct vertices, and splits each triangle into cut and fill parts through DetermineOrientation
 * and ThreeByOneTINVol. It then calls the drawing helpers and MakeReport. The fields maxX, maxY
 * and rb are shared state, filled during the analysis and read later when the table and entities
 * are created.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using SyroVel.PL.Models.CompVolAnnot;
using SyroVel.PL.Core.Interfaces;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using SyroVel.Utils;
using SyroVel.Services;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Dialog view model for the volume annotation command; it gets its services (_c3dSrv, _ioSrv,
    /// _dlgSrv, _logSrv, _plSrv) and Window/DialogResult from BaseDialogVM.
    /// </summary>
    public class CompVolAnnotVM : BaseDialogVM, ICommandInfo
    {
        private const string _wndTitle = " - Comp Volume Annotation";

        private const string _reportError = "Failed to make report: ";
        private const string _drawPointsError = "Failed to draw points: ";
        private const string _drawTrianglesError = "Failed to draw triangles: ";
        private const string _eraseLayerError = "Failed to erease by layer: ";

        private const string _msgNoVolumeSurface = "No Tin Volume Surface found.";
        private const string _settingsFileName = "CompVolAnnotSettings.data";
        /// <summary>
        /// Format string for the message logged when ExecuteCmd's try block throws; {0} receives
        /// the exception message.
        /// </summary>
        private const string _ex = "Failed to execute Comp Volume Annotation: {0}";

        /// <summary>
        /// Database of the document that was active when the dialog was built; MakeReport reads its
        /// default table style from here.
        /// </summary>
        private readonly Database _db;

        /// <summary>
        /// Full path of the persisted settings file in the application's data folder; SetSettings
        /// reads it, and ExecuteCmd and WriteSettings write it back.
        /// </summary>
        private readonly string _settingsPath;

        /// <summary>
        /// Largest X and Y seen over all triangle vertices during the analysis; MakeReport places
        /// the summary table from these values, so the analysis loop must run before the report.
        /// </summary>
        private double maxX;
        private double maxY;

        private CompVolAnnotCollectionsM _collections;
        private CompVolAnnotSettingsM _settings;
        private string _selectedTINVolumeName;
        private double _progressbarValue;
        private bool _progressbarIsIndeterminate;
        private bool _isHelpEnabled;

        public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }
        public Version Version { get => _version; set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); } }
        public double Height { get => _height; set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); } }
        public double Width { get => _width; set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); } }
        public double MinHeight { get => _minHeight; set { SetProperty(ref _minHeight, value); OnPropertyChanged(nameof(MinHeight)); } }
        public double MinWidth { get => _minWidth; set { SetProperty(ref _minWidth, value); OnPropertyChanged(nameof(MinWidth)); } }
        public CompVolAnnotCollectionsM Collections { get => _collections; set { SetProperty(ref _collections, value); OnPropertyChanged(nameof(Collections)); } }

        /// <summary>
        /// True only when the view's ComboBoxTVS can be found by name in the window and has a
        /// selected value; false if the control is absent or nothing is selected.
        /// </summary>
        public bool IsSelectedTINVolume
        {
            get
            {
                var comboBox = Window.FindName(nameof(Views.CompVolAnnotDialog.ComboBoxTVS)) as System.Windows.Controls.ComboBox;

                if (comboBox == null)
                {
                    return false;
                }
                else if (comboBox.SelectedValue == null)
                {
                    return false;
                }
                return true;
            }
        }

        public CompVolAnnotSettingsM Settings { get => _settings; set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); } }

        /// <summary>
        /// Setting a surface name does three things: it raises change notification, reloads the
        /// statistics list for that surface, and stores the name in Settings. Settings must
        /// therefore exist before the first assignment, which is why the constructor calls
        /// SetSettings first.
        /// </summary>
        public string SelectedTINVolumeName
        {
            get => _selectedTINVolumeName;
            set 
            { 
                SetProperty(ref _selectedTINVolumeName, value); 
                OnPropertyChanged(nameof(SelectedTINVolumeName));
                SetSurfaceStatistics(value);
                Settings.SelectedTINVolume.Name = value;
            }
        }

        public double ProgressBarValue { get => _progressbarValue; set { SetProperty(ref _progressbarValue, value); OnPropertyChanged(nameof(ProgressBarValue)); } }
        public string ProgressBarText { get => _progressbarText; set { SetProperty(ref _progressbarText, value); OnPropertyChanged(nameof(ProgressBarText)); } }
        public bool ProgressBarIsIndeterminate { get => _progressbarIsIndeterminate; set { SetProperty(ref _progressbarIsIndeterminate, value); OnPropertyChanged(nameof(ProgressBarIsIndeterminate)); } }
        public bool IsHelpEnabled { get => _isHelpEnabled; set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); } }

        /// <summary>
        /// Window title combining the application name with the command suffix; GetDialogTitle
        /// appends the version to it.
        /// </summary>
        private string _title = $"{SD.APP_NAME}{_wndTitle}";
        /// <summary>
        /// Placeholder version; the constructor overwrites it with the value passed in.
        /// </summary>
        private Version _version = new(2, 0, 0, 0);
        private double _height = 480;
        private double _width = 800;
        private double _minHeight = 480;
        private double _minWidth = 800;
        private string _progressbarText = "";

        /// <summary>
        /// Construction order matters. Commands come first, then the settings path and the title.
        /// Collections are loaded before SetSettings because the defaults are built from them.
        /// SetSettings runs before a surface is preselected, because the SelectedTINVolumeName
        /// setter writes into Settings.
        /// </summary>
        public CompVolAnnotVM(Version version)
        {
            _version = version;
            AddCommands();

            _settingsPath = Path.Combine(AppPath.AppDataC3DILDir, _settingsFileName) ?? "";

            WindowTitle = GetDialogTitle();
            // Uses whichever drawing is active at construction time; the later drawing operations
            // also go through the active document.
            _db = Application.DocumentManager.MdiActiveDocument.Database;

            Collections = _c3dSrv.GetCompVolAnnotData();
            SetSettings();

            // Preselects a surface only when one named exactly "Natural_Ground" is present;
            // otherwise the stored or default selection in Settings is kept.
            if (Collections.TINVolumeColl != null && Collections.TINVolumeColl.Count > 0)
            {
                foreach (var m in Collections.TINVolumeColl)
                {
                    if (m.Name == "Natural_Ground")
                    {
                        SelectedTINVolumeName = "Natural_Ground";
                        break;
                    }
                }
            }

            // When the preselection above succeeded, SetSurfaceStatistics has just rebuilt this
            // list, so the first entry is the unadjusted cut volume line.
            if (Collections.SurfaceStaticsticColl != null && Collections.SurfaceStaticsticColl.Count > 0)
            {
                Settings.Staticstic = Collections.SurfaceStaticsticColl.First();
            }

            IsHelpEnabled = false;
        }

        /// <summary>
        /// Loads settings from disk when the file exists. A stored object with neither a selected
        /// volume nor a base surface name is replaced by defaults, and those defaults are not
        /// written back. When no file exists, defaults are created and saved at once, so the next
        /// run finds a file.
        /// </summary>
        private void SetSettings()
        {
            string _fileContent = _settingsPath;
            if (new FileInfo(_fileContent).Exists == true)
            {
                CompVolAnnotSettingsM temp = _ioSrv.Read<CompVolAnnotSettingsM>(_fileContent);
                if (temp.SelectedTINVolume == null && string.IsNullOrEmpty(temp.Base) == true)
                {
                    Settings = CompVolAnnotSettingsM.GetDefaults(Collections);
                }
                else
                {
                    Settings = temp;
                }
            }
            else
            {
                Settings = CompVolAnnotSettingsM.GetDefaults(Collections);
                _ioSrv.Write(Settings, _fileContent);
            }
        }

        #region COMMAND PROPERTIES
        public RelayCommand<object> LowerLeftPointCmd { get; private set; }
        public RelayCommand<object> UpperRightPointCmd { get; private set; }
        public RelayCommand<object> AngleCmd { get; private set; }
        public RelayCommand<object> ExecuteCmd { get; private set; }
        public RelayCommand<object> CancelCmd { get; private set; }
        public override RelayCommand<object> HelpCmd { get; set; }
        public override RelayCommand<object> UrlOpenCmd { get; set; }


        #endregion

        #region COMMAND METHODS
        /// <summary>
        /// Only Execute, Cancel, Help and UrlOpen get commands here; the point and angle command
        /// properties stay null.
        /// </summary>
        private void AddCommands()
        {
            ExecuteCmd = new RelayCommand<object>(ExecuteCmd_DoWork, ExecuteCmd_CanWork);
            CancelCmd = new RelayCommand<object>(CancelCmd_DoWork, CancelCmd_CanWork);
            HelpCmd = new RelayCommand<object>(HelpCmd_DoWork, HelpCmd_CanWork);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);

        }

        private void ExecuteCmd_DoWork(object a)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.SelectedTINVolume.Name) == true)
                {
                    _dlgSrv.ShowMsg(_msgNoVolumeSurface, "Info");
                    return;
                }

                // Snapshot of the settings for one run. The points layer name gets a "-NUM"
                // suffix: a PointsLayer of "PTS" becomes "PTS-NUM", and with the prefix option on
                // it later becomes "V1-PTS-NUM" for a volume named "V1".
                TINVolRepParameters TVRP = new()
                {
                    DrawTriang = Settings.IsImportTrianglesToDrawing,
                    DrawPoints = Settings.IsLabelTINPoints,
                    TriLayer = Settings.TrianglesLayer,
                    PoLayer = Settings.PointsLayer + "-NUM",
                    PreErase = Settings.IsErasePreviousReportObjects,
                    Prefix = Settings.IsUseTINVolumeNameAsLayersPrefix,
                    VolName = Settings.SelectedTINVolume.Name,
                    TH = Settings.Triangle,
                    PH = Settings.PointNumber
                };

                ProgressBarIsIndeterminate = true;
                TINVolumeAnalysisFromVolumeObect(TVRP);
                ProgressBarIsIndeterminate = false;

                // Settings are saved only after a run that did not throw, so choices made in a
                // failed run are not persisted.
                _ioSrv.Write(_settings, _settingsPath);
                DialogResult = System.Windows.Forms.DialogResult.OK;

            }
            catch (System.Exception e)
            {
                DialogResult = System.Windows.Forms.DialogResult.Abort;
                _logSrv.Err(string.Format(_ex, e.Message) + Environment.NewLine);
            }

            Window.Close();
        }

        /// <summary>
        /// Execution is never disabled; the empty-name check happens inside ExecuteCmd_DoWork
        /// instead.
        /// </summary>
        private bool ExecuteCmd_CanWork(object a)
        {
            return true;
        }

        private void CancelCmd_DoWork(object a)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }

        private bool CancelCmd_CanWork(object a)
        {
            return true;
        }

        /// <summary>
        /// Loads the command's RTF help through the IO service and shows it in a separate help
        /// view. Any failure is logged and shown as a warning without closing the dialog.
        /// </summary>
        private void HelpCmd_DoWork(object a)
        {
            try
            {
                HelpCmdVM vm = new(_ioSrv.GetHelpCmdRtfFile("CompVolAnnotCmdHelp.rtf"));
                vm.Title = "Basic Command Reference - " + GetDialogTitle();
                _plSrv.ShowHelpCmd(vm);
            }

            catch (System.Exception e)
            {
                _logSrv.Err(e.Message + Environment.NewLine);
                _dlgSrv.ShowWrn(GetDialogTitle() + " - error", e.Message ?? "");
            }
        }
        private bool HelpCmd_CanWork(object a)
        {
            return true;
        }
        #endregion

        #region CODE
        /// <summary>
        /// Main analysis pipeline, in this order: scale the text heights, read the volume surface's
        /// triangles, number the unique vertices, compute the 2D and 3D areas and cut/fill for each
        /// triangle, and then, only when the vertex count matches the surface statistics, create
        /// layers, entities and the report. The transaction is opened for the whole run and
        /// committed only when the service returns commit as true.
        /// </summary>
        private void TINVolumeAnalysisFromVolumeObect(TINVolRepParameters TVRP)
        {
            // Text heights in the settings are in paper units; multiplying by the drawing scale
            // turns them into model units. For example, a height of 2 at scale 50 gives 100.
            double scale = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;
            TVRP.PH *= scale;
            TVRP.TH *= scale;

            Transaction acTrans = _c3dSrv.StartTransaction(out bool commit);
            using (acTrans)
            {
                // Opened for write through the service. A name that does not resolve to a
                // TinVolumeSurface throws, and ExecuteCmd turns that into an Abort result.
                if (_c3dSrv.OpenSurface(TVRP.VolName, OpenMode.ForWrite) is not TinVolumeSurface tinVolumeSurface)
                {
                    throw new System.Exception("TIN Volume Surface Not Found.");
                }

                var surProp = tinVolumeSurface.GetVolumeProperties();
                var tinProp = tinVolumeSurface.GetTinProperties();

                Surface baseSurface = acTrans.GetObject(surProp.BaseSurface, OpenMode.ForRead) as Surface;
                Surface comparisonSurface = acTrans.GetObject(surProp.ComparisonSurface, OpenMode.ForRead) as Surface;

                // The COM interop object is needed because the triangle output array and the
                // triangle and point counts are read from it rather than from the managed surface.
                Autodesk.AECC.Interop.Land.AeccTinVolumeSurface aeccVolumeSurface = tinVolumeSurface.AcadObject as Autodesk.AECC.Interop.Land.AeccTinVolumeSurface;

                double[] pointsOutput = null;
                int n = 0;

                // numOfTri is the last triangle index, not the count; loops run from 0 through
                // numOfTri inclusive, and arrays are sized numOfTri + 1.
                int numOfTri = aeccVolumeSurface.Statistics.NumberOfTriangles - 1;
                // Flat array with nine doubles per triangle, in the order x1, y1, z1, x2, y2, z2,
                // x3, y3, z3. Triangle i starts at offset 9i: triangle 0 uses slots 0–8 and
                // triangle 2 uses slots 18–26.
                double[] triangOut = (double[])aeccVolumeSurface.OutputTriangles;

                TINVolTriang[] allTriags = new TINVolTriang[numOfTri + 1];

                // One working triangle is reused for every iteration, so the results from the
                // previous triangle are cleared at the top of the loop before new coordinates are
                // loaded.
                TINVolTriang TempTriang = new();
                for (int i = 0; i <= numOfTri; i++)
                {
                    TempTriang.ThreeDArea = 0;
                    TempTriang.Area = 0;
                    TempTriang.CutArea = 0;
                    TempTriang.CutVol = 0;
                    TempTriang.FillVol = 0;
                    TempTriang.FullArea = 0;
                    // (i + 1) * 9 - 9 equals 9i, so each of these nine lines reads one consecutive
                    // slot of triangle i.
                    TempTriang.x1 = triangOut[(i + 1) * 9 - 9];
                    TempTriang.y1 = triangOut[(i + 1) * 9 - 8];
                    TempTriang.Z1 = triangOut[(i + 1) * 9 - 7];
                    TempTriang.x2 = triangOut[(i + 1) * 9 - 6];
                    TempTriang.y2 = triangOut[(i + 1) * 9 - 5];
                    TempTriang.Z2 = triangOut[(i + 1) * 9 - 4];
                    TempTriang.X3 = triangOut[(i + 1) * 9 - 3];
                    TempTriang.Y3 = triangOut[(i + 1) * 9 - 2];
                    TempTriang.Z3 = triangOut[(i + 1) * 9 - 1];

                    // Running maximum over every vertex; the summary table's insertion point in
                    // MakeReport is derived from these two values.
                    if (maxX < TempTriang.x1) { maxX = TempTriang.x1; }
                    if (maxY < TempTriang.y1) { maxY = TempTriang.y1; }
                    if (maxX < TempTriang.x2) { maxX = TempTriang.x2; }
                    if (maxY < TempTriang.y2) { maxY = TempTriang.y2; }
                    if (maxX < TempTriang.X3) { maxX = TempTriang.X3; }
                    if (maxY < TempTriang.Y3) { maxY = TempTriang.Y3; }

                    // Vertex numbering runs before the Z snapping below. Point matching and the
                    // stored point coordinates therefore use the raw surface elevations.
                    TriangleNumberPoint(ref TempTriang, ref pointsOutput, ref n);

                    // Values within 0.001 of zero are forced to exactly 0. For example, Z1 =
                    // -0.0005 is then not counted as negative, and the exact "== 0" tests in
                    // DetermineOrientation can treat the vertex as lying on the zero plane.
                    if (Math.Abs(TempTriang.Z1) <= 0.001)
                    {
                        TempTriang.Z1 = 0;
                    }
                    if (Math.Abs(TempTriang.Z2) <= 0.001)
                    {
                        TempTriang.Z2 = 0;
                    }
                    if (Math.Abs(TempTriang.Z3) <= 0.001)
                    {
                        TempTriang.Z3 = 0;
                    }

                    // Areas must be computed before DetermineOrientation, because every volume
                    // formula there multiplies by tin.Area.
                    Calc3DAreaTriangle(ref TempTriang);
                    DetermineOrientation(ref TempTriang, ref TVRP);
                    allTriags[i] = TempTriang;
                }

                // Layers, drawing entities and the report are produced only when the number of
                // distinct vertices found equals the surface's own point count. Otherwise nothing
                // is drawn or written, but the transaction is still committed below.
                if (n == aeccVolumeSurface.Statistics.NumberOfPoints)
                {
                    // Prefixes both layer names with the volume name: a triangles layer "TRI" on
                    // volume "V1" becomes "V1-TRI".
                    if (TVRP.Prefix == true)
                    {
                        TVRP.TriLayer = TVRP.VolName + "-" + TVRP.TriLayer;  //Triangles layer 
                        TVRP.PoLayer = TVRP.VolName + "-" + TVRP.PoLayer; //Points layer 
                    }

                    //If the user wants triangles drawn
                    if (TVRP.DrawTriang == true)
                    {
                        // Creates the layer before erasing and drawing; if the layer already
                        // exists, its color and state are left as they are.
                        AddCreateLayer(TVRP.TriLayer, 7); //create new layer if not present

                        // Previous report objects are removed from the same layer before the new
                        // ones are added, so reruns do not stack duplicates.
                        if (TVRP.PreErase == true)
                        {
                            EraseByLayer(TVRP.TriLayer);
                        }

                        ImportTrianglesInDrawing(ref allTriags, numOfTri, ref TVRP);
                    }

                    //If the user wants the point numbers
                    if (TVRP.DrawPoints == true)
                    {
                        // Color 7 is requested here. Because AddCreateLayer does not change an
                        // existing layer, the later request for color 2 in ImportPoints has no
                        // effect on this layer.
                        AddCreateLayer(TVRP.PoLayer, 7);

                        if (TVRP.PreErase == true)
                        {
                            EraseByLayer(TVRP.PoLayer);
                        }

                        ImportPoints(ref pointsOutput, ref n, ref TVRP);
                    }

                    // The report receives the scaled parameters and the final layer names, and the
                    // table it creates goes onto the points layer.
                    MakeReport(ref allTriags, numOfTri, ref pointsOutput, ref n, baseSurface, comparisonSurface, ref TVRP);
                }

                if (commit)
                {
                    acTrans.Commit();
                }
                ProgressBarIsIndeterminate = false;
            }
        }

        /// <summary>
        /// Writes a fixed-width text report next to the drawing: one row per triangle with running
        /// totals, a totals block, and one row per numbered point with elevations sampled on both
        /// source surfaces. It then inserts a nine-row summary table into model space and offers to
        /// open the file. All exceptions are logged and not rethrown.
        /// </summary>
        private void MakeReport(ref TINVolTriang[] tin, int numOfTri, ref double[] coordinates, ref int n, Surface baseSurface, Surface comparisonSurface, ref TINVolRepParameters TVRP)
        {
            int i;
            double totalCutArea = 0, totalCutVol = 0, totalFillVol = 0, totalArea = 0, totalFullArea = 0, total3DArea = 0;

            try
            {
                string ReportName;
                string strDwgFileName = Application.DocumentManager.MdiActiveDocument.Name;
                string strFileName = Path.GetFileNameWithoutExtension(strDwgFileName);
                // Report path is the drawing's folder plus drawing name, underscore, volume name
                // and ".doc". For example, drawing "site.dwg" with volume "V1" produces
                // "site_V1.doc" in the same folder; an existing file of that name is overwritten.
                ReportName = Path.GetDirectoryName(strDwgFileName) + @"\" + strFileName + "_" + TVRP.VolName + ".doc";

                StreamWriter write = new(ReportName);

                if (write == null)
                {
                    return;
                }

                write.WriteLine("   TIN Volume Dump Report");
                write.WriteLine("   Point# Cut Area   Full Area   Cut Volume   Fill Volume   Cut Volume   Full Volume   3D Area      Area               Points      ");
                write.WriteLine("                                           +ve          -ve           Adjst        Adjstd                             1 ,2 ,3            ");
                write.WriteLine("   ----------------------------------------------------------------------------------------------------------------------------");

                // Totals accumulate while rows are written, so the total columns in each row are
                // running sums up to and including that triangle.
                for (i = 0; i <= numOfTri; i++)
                {
                    totalArea += tin[i].Area;
                    total3DArea += tin[i].ThreeDArea;
                    totalCutArea += tin[i].CutArea;
                    totalCutVol += tin[i].CutVol;
                    totalFullArea += tin[i].FullArea;
                    totalFillVol += tin[i].FillVol;

                    TINVolTriang temp = tin[i];
                    // Column order: triangle number (1-based), cut area, full area, absolute cut
                    // volume, fill volume, running cut area, running full area, running cut
                    // volume, running fill volume, 3D area, plan area, and the three vertex
                    // numbers.
                    string text = "     " + Precisionstring(5, "", i + 1) + Precisionstring(9, "F4", temp.CutArea) + Precisionstring(9, "F4", temp.FullArea);
                    text += Precisionstring(9, "F4", Math.Abs(temp.CutVol)) + Precisionstring(9, "F4", temp.FillVol);
                    text += Precisionstring(9, "F4", totalCutArea) + Precisionstring(9, "F4", totalFullArea);
                    text += Precisionstring(11, "F4", totalCutVol) + Precisionstring(11, "F4", totalFillVol);
                    text += Precisionstring(10, "F4", temp.ThreeDArea) + Precisionstring(10, "F4", temp.Area);
                    text += Precisionstring(7, "", temp.P1);
                    text += Precisionstring(7, "", temp.P2);
                    text += Precisionstring(7, "", temp.P3);

                    write.WriteLine(text); //Write info about each triangle
                }

                string a = "", b1 = "", c = "", d = "";

                // Cut volumes are negative (they come from negative Z), so the net volume is |cut
                // + fill|. For example, cut -40 and fill 100 give a net of 60 and a fill-to-cut
                // ratio of 0.4.
                a = "Total Cut Volume = " + Precisionstring(9, "F4", totalCutVol) + " Total Full Area = " + Precisionstring(10, "F4", totalFullArea);
                b1 = "Total Fill Volume = " + Precisionstring(9, "F4", totalFillVol) + " Total Cut Area = " + Precisionstring(10, "F4", totalCutArea);
                // The ratio line is built and written only when there is positive fill, which
                // keeps the text report from dividing by zero.
                if (totalFillVol > 0)
                {
                    c = "Net Volume = " + Precisionstring(9, "F4", Math.Abs(totalCutVol + totalFillVol)) + " Fill To Cut = " + Precisionstring(10, "F4", Math.Abs(totalCutVol / totalFillVol));
                }
                // Both area totals are divided by 1000 in the text and again in the table, unlike
                // the cut and fill areas, which are reported as summed.
                d = "Net 3D Area = " + Precisionstring(9, "F4", total3DArea / 1000) + " Net Area = " + Precisionstring(9, "F4", totalArea / 1000);

                write.WriteLine("");
                write.WriteLine("");
                write.WriteLine("   Triangle results:");
                write.WriteLine("");
                write.WriteLine(a);
                write.WriteLine(b1);
                if (totalFillVol > 0)
                {
                    write.WriteLine(c);
                }
                write.WriteLine(d);
                write.WriteLine("");
                write.WriteLine("");
                write.WriteLine("");
                write.WriteLine("");
                write.WriteLine("   Point coordinates:");

                // -999 marks an elevation that could not be sampled at that XY; it is printed as a
                // value in the coordinates section.
                double z1 = -999, z2 = -999;

                double[] crd = new double[3];
                // Points are 1-based and stored at offset 3i. Point 1 is read from slots 3–5 and
                // point 4 from slots 12–14.
                for (i = 1; i <= n; i++)
                {
                    crd[0] = coordinates[(i + 1) * 3 - 3];
                    crd[1] = coordinates[(i + 1) * 3 - 2];
                    crd[2] = coordinates[(i + 1) * 3 - 1];

                    try
                    {
                        //calculate the height relative to this selected tin
                        z1 = comparisonSurface.FindElevationAtXY(crd[0], crd[1]);
                    }
                    catch (System.Exception)
                    {
                        z1 = -999;
                    }

                    try
                    {
                        //calculate the height relative to this selected tin
                        z2 = baseSurface.FindElevationAtXY(crd[0], crd[1]);
                    }
                    catch (System.Exception)
                    {
                        z2 = -999;
                    }

                    // Columns: point number, X, Y, base surface elevation, comparison surface
                    // elevation, and the volume surface Z stored for that point.
                    write.WriteLine(Precisionstring(7, Convert.ToString(0), i) + Precisionstring(13, "F4", crd[0]) + Precisionstring(10, "F4", crd[1]) + Precisionstring(10, "F4", z2)
                                    + Precisionstring(10, "F4", z1) + Precisionstring(8, "F4", crd[2]));
                }

                write.Close();

                // A second transaction is obtained for the table. It is disposed and committed
                // here only when the service returns commit as true.
                Transaction acTrans = _c3dSrv.GetTransaction_v2(out bool commit);
                using (commit ? acTrans : null)
                {
                    BlockTable acBlkTbl = acTrans.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    using BlockTableRecord acBlkTblRec = _c3dSrv.GetBlockTableRec(acTrans, acBlkTbl, OpenMode.ForWrite);
                    double scale = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;

                    // The table is inserted at the largest vertex X, offset 250 drawing-scaled
                    // units below the largest vertex Y. For example, maxY 1000 at scale 2 puts it
                    // at Y 500.
                    Table tbl = new()
                    {
                        Position = new Point3d(maxX, maxY - 250 * scale, 0),
                        TableStyle = _db.Tablestyle,
                    };

                    // Nine rows by two columns: row 0 holds the heading in column 0, and rows 1–8
                    // hold label/value pairs. Row height and column width are paper sizes scaled
                    // to model units.
                    tbl.SetSize(9, 2);
                    tbl.SetRowHeight(3.8 * scale);
                    tbl.SetColumnWidth(70 * scale);
                    // The points layer exists only when point numbers were drawn.
                    AddCreateLayer(TVRP.PoLayer);
                    // The table goes on the points layer and carries the shared xdata buffer.
                    tbl.Layer = TVRP.PoLayer;
                    tbl.XData = rb;
                    double TextHeight = 3;

                    // Cell text heights are 3 paper units times the scale. The heading cell gets a
                    // larger top and bottom margin (2×scale) than the data cells (1.5×scale).
                    tbl.Cells[0, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[0, 0].TextString = "Analysis Parameters";
                    TableBorders(tbl.Cells[0, 0], scale * 2, scale);

                    tbl.Cells[1, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[1, 0].TextString = "TOTAL CUT VOLUME:";
                    TableBorders(tbl.Cells[1, 0], scale * 1.5, scale);

                    tbl.Cells[1, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[1, 1].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[1, 1].TextString = Precisionstring(0, "F4", totalCutVol);
                    TableBorders(tbl.Cells[1, 1], scale * 1.5, scale);

                    tbl.Cells[2, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[2, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[2, 0].TextString = "TOTAL FILL VOLUME";
                    TableBorders(tbl.Cells[2, 0], scale * 1.5, scale);

                    tbl.Cells[2, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[2, 1].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[2, 1].TextString = Precisionstring(0, "F4", totalFillVol);
                    TableBorders(tbl.Cells[2, 1], scale * 1.5, scale);

                    tbl.Cells[3, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[3, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[3, 0].TextString = "TOTAL CUT AREA";
                    TableBorders(tbl.Cells[3, 0], scale * 1.5, scale);

                    tbl.Cells[3, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[3, 1].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[3, 1].TextString = Precisionstring(0, "F4", totalCutArea);
                    TableBorders(tbl.Cells[3, 1], scale * 1.5, scale);

                    tbl.Cells[4, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[4, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[4, 0].TextString = "TOTAL FULL AREA";
                    TableBorders(tbl.Cells[4, 0], scale * 1.5, scale);

                    tbl.Cells[4, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[4, 1].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[4, 1].TextString = Precisionstring(0, "F4", totalFullArea);
                    TableBorders(tbl.Cells[4, 1], scale * 1.5, scale);

                    tbl.Cells[5, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[5, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[5, 0].TextString = "NET VOLUME";
                    TableBorders(tbl.Cells[5, 0], scale * 1.5, scale);

                    tbl.Cells[5, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[5, 1].Alignment = CellAlignment.MiddleCenter;
                    // The net volume shown here uses the same |cut + fill| rule as the text
                    // report.
                    tbl.Cells[5, 1].TextString = Precisionstring(0, "F4", Math.Abs(totalCutVol + totalFillVol));
                    TableBorders(tbl.Cells[5, 1], scale * 1.5, scale);

                    tbl.Cells[6, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[6, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[6, 0].TextString = "FILL TO CUT";
                    TableBorders(tbl.Cells[6, 0], scale * 1.5, scale);

                    tbl.Cells[6, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[6, 1].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[6, 1].TextString = Precisionstring(0, "F4", Math.Abs(totalCutVol / totalFillVol));
                    TableBorders(tbl.Cells[6, 1], scale * 1.5, scale);

                    tbl.Cells[7, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[7, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[7, 0].TextString = "NET 3D AREA";
                    TableBorders(tbl.Cells[7, 0], scale * 1.5, scale);

                    tbl.Cells[7, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[7, 1].Alignment = CellAlignment.MiddleCenter;
                    // The table repeats the text report's division of both area totals by 1000.
                    tbl.Cells[7, 1].TextString = Precisionstring(0, "F4", total3DArea / 1000);
                    TableBorders(tbl.Cells[7, 1], scale * 1.5, scale);

                    tbl.Cells[8, 0].TextHeight = TextHeight * scale;
                    tbl.Cells[8, 0].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[8, 0].TextString = "NET AREA";
                    TableBorders(tbl.Cells[8, 0], scale * 1.5, scale);

                    tbl.Cells[8, 1].TextHeight = TextHeight * scale;
                    tbl.Cells[8, 1].Alignment = CellAlignment.MiddleCenter;
                    tbl.Cells[8, 1].TextString = Precisionstring(0, "F4", totalArea / 1000);
                    TableBorders(tbl.Cells[8, 1], scale * 1.5, scale);

                    // Layout is generated before the table is added to the block so that its sizes
                    // reflect the cell content and margins set above.
                    tbl.GenerateLayout();

                    acBlkTblRec.AppendEntity(tbl);
                    acTrans.AddNewlyCreatedDBObject(tbl, true);

                    if (commit)
                    {
                        acTrans.Commit();
                    }
                }

                Editor acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
                acDocEd?.WriteMessage("Report file created: " + ReportName + Environment.NewLine);

                // A modal prompt, shown after the text file is closed; answering Yes opens the
                // file with the shell's default handler for its extension.
                MessageBoxResult result = System.Windows.MessageBox.Show("Report file created:\n" + ReportName + "\nView the file now?", "Info", MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                {
                    Process.Start(new ProcessStartInfo(ReportName) { Verb = "Open", UseShellExecute = true });
                }

            }
            catch (System.Exception e)
            {
                _logSrv.Err("Make Report: " + e.Message + Environment.NewLine);
            }

        }

        /// <summary>
        /// Places one centered number label at the plan position of each numbered point (Z set to
        /// 0) on the points layer. Label i matches point i in the report's coordinate section and
        /// the vertex numbers in the triangle rows. Errors are logged only.
        /// </summary>
        private void ImportPoints(ref double[] coord, ref int n, ref TINVolRepParameters TVRP)
        {
            try
            {
                Transaction acTrans = _c3dSrv.StartTransaction(out bool commit);
                using (commit ? acTrans : null)
                {
                    BlockTable acBlkTbl = acTrans.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    using BlockTableRecord acBlkTblRec = _c3dSrv.GetBlockTableRec(acTrans, acBlkTbl, OpenMode.ForWrite);

                    // The layer normally exists already, so the color 2 passed here only applies
                    // when this method creates the layer itself.
                    AddCreateLayer(TVRP.PoLayer, 2);

                    for (int i = 1; i <= n; i++)
                    {
                        // Offset 3i again, so label 1 uses coordinate slots 3 and 4.
                        Point3d insPt = new(coord[(i + 1) * 3 - 3], coord[(i + 1) * 3 - 2], 0);
                        DBText txtEnt = new();

                        txtEnt.TextString = Convert.ToString(i);
                        txtEnt.Height = TVRP.PH;
                        txtEnt.Position = insPt;
                        // With a non-left justification the text is anchored at AlignmentPoint, so
                        // both points are set to the same location to center the number on the
                        // vertex.
                        txtEnt.Justify = AttachmentPoint.MiddleCenter;
                        txtEnt.AlignmentPoint = insPt;
                        txtEnt.Layer = TVRP.PoLayer;
                        // Labels are tagged with the shared buffer, which holds the last value
                        // built in ImportTrianglesInDrawing.
                        txtEnt.XData = rb;

                        acBlkTblRec.AppendEntity(txtEnt);
                        acTrans.AddNewlyCreatedDBObject(txtEnt, true);
                    }
                    if (commit)
                    {
                        acTrans.Commit();
                    }
                }
            }

            catch (System.Exception e)
            {
                _logSrv.Err("Draw Points: " + e.Message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Draws each triangle as a flat 3D face with its number at the centroid, both on the
        /// triangles layer. Before that it registers the "tinArea" application and builds the
        /// shared xdata buffer, which the layers, point labels and report table created afterwards
        /// also use.
        /// </summary>
        private void ImportTrianglesInDrawing(ref TINVolTriang[] tin, int numOfTri, ref TINVolRepParameters TVRP)
        {
            try
            {
                // The application name has to be registered in the drawing before xdata naming it
                // can be attached; otherwise AutoCAD rejects the assignment.
                aTestApp("tinArea");
                // The buffer stores the app name and the triangles layer name and is kept in the
                // rb field for later entities in the same run.
                rb = TestXData("tinArea", TVRP.TriLayer);
                Transaction acTrans = _c3dSrv.StartTransaction(out bool commit);

                using (commit ? acTrans : null)
                {
                    BlockTable acBlkTbl = acTrans.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    using BlockTableRecord acBlkTblRec = _c3dSrv.GetBlockTableRec(acTrans, acBlkTbl, OpenMode.ForWrite);

                    AddCreateLayer(TVRP.TriLayer, 7);

                    //Creates a face and a number label for each triangle
                    for (int i = 0; i <= numOfTri; i++)
                    {
                        // Vertices are flattened to Z 0, so the faces show the plan triangulation,
                        // not the surface's relief.
                        Point3d pt1 = new(tin[i].x1, tin[i].y1, 0);
                        Point3d pt2 = new(tin[i].x2, tin[i].y2, 0);
                        Point3d pt3 = new(tin[i].X3, tin[i].Y3, 0);
                        // Label position is the centroid of the three plan vertices. For example,
                        // (0,0), (3,0) and (0,3) give (1,1).
                        Point3d cnt = new((pt1.X + pt2.X + pt3.X) / 3, (pt1.Y + pt2.Y + pt3.Y) / 3, 0);

                        //Creates new triangle
                        Face ent = new(pt1, pt2, pt3, pt3, true, true, true, true);

                        ent.Layer = TVRP.TriLayer;
                        ent.XData = rb;

                        DBText txtEnt = new();

                        // Triangle labels are 1-based to match the triangle numbers in the report.
                        txtEnt.TextString = Convert.ToString(i + 1);
                        txtEnt.Height = TVRP.TH;
                        txtEnt.Position = cnt;
                        txtEnt.Justify = AttachmentPoint.MiddleCenter;
                        txtEnt.AlignmentPoint = cnt;
                        txtEnt.Layer = TVRP.TriLayer;
                        txtEnt.XData = rb;

                        acBlkTblRec.AppendEntity(ent);
                        acTrans.AddNewlyCreatedDBObject(ent, true);

                        acBlkTblRec.AppendEntity(txtEnt);
                        acTrans.AddNewlyCreatedDBObject(txtEnt, true);
                    }

                    if (commit)
                    {
                        acTrans.Commit();
                    }
                }

            }
            catch (System.Exception e)
            {
                _logSrv.Err("Draw Triangles: " + e.Message + Environment.NewLine);
            }

        }

        /// <summary>
        /// Erases every entity of the given type on one layer in the active document. The "*"
        /// default matches any type under group code 0, and group code 8 selects by layer name. If
        /// the selection does not succeed (for example, nothing matches), the method returns
        /// without opening a transaction.
        /// </summary>
        public void EraseByLayer(string layername, string cEntType = "*")
        {
            try
            {
                SelectionFilter filterhj = new(new TypedValue[] {
                                        new TypedValue((int)DxfCode.Start, cEntType),
                                        new TypedValue(8, layername)
                                });

                PromptSelectionResult sr = Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(filterhj);

                if (sr.Status != PromptStatus.OK)
                {
                    return;
                }

                ObjectId[] getTblIds = sr.Value.GetObjectIds();

                Transaction ta = _c3dSrv.GetTransaction(out bool commit);
                using (commit ? ta : null)
                {
                    foreach (ObjectId entId in getTblIds)
                    {
                        // Opened with openErased true so that entities already erased do not throw
                        // here; non-entity objects are skipped.
                        if (ta.GetObject(entId, OpenMode.ForWrite, true) is Entity delObj)
                        {
                            delObj.Erase(true);
                        }
                    }

                    if (commit == true)
                    {
                        ta.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err("Erease By Layer: " + e.Message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Ensures that a layer with this name exists and returns the name, or an empty string if
        /// anything throws. An existing layer is left unchanged: color, frozen state and xdata are
        /// applied only when the layer is newly created, so the first caller's color wins.
        /// </summary>
        private string AddCreateLayer(string newLayer, int col = 7, bool plotState = false)
        {
            try
            {
                Transaction acTrans = _c3dSrv.StartTransaction(out bool commit);

                using (commit ? acTrans : null)
                {
                    LayerTable acLyrTbl = acTrans.GetObject(Application.DocumentManager.MdiActiveDocument.Database.LayerTableId,
                                                                        OpenMode.ForRead) as LayerTable;
                    string layerName = newLayer;
                    // Layer table lookup is by name; only a missing layer leads to opening the
                    // table for write.
                    if (!acLyrTbl.Has(layerName))
                    {
                        // The new record gets color 1 first and then the requested color after it
                        // has been added. The frozen flag comes from plotState, so the default
                        // false leaves the layer thawed.
                        LayerTableRecord acLyrTblRec = new();
                        // Set the layer name and color                 
                        acLyrTblRec.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                        acLyrTblRec.Name = layerName;
                        // Both the new layer record and the layer table itself receive the shared
                        // xdata buffer as it stands at this moment.
                        acLyrTblRec.XData = rb;
                        acLyrTbl.UpgradeOpen();
                        acLyrTbl.XData = rb;

                        // Add the new layer to the layer table.
                        acLyrTbl.Add(acLyrTblRec);
                        acTrans.AddNewlyCreatedDBObject(acLyrTblRec, true);

                        acLyrTblRec.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)col);
                        acLyrTblRec.IsFrozen = plotState;
                    }

                    if (commit)
                    {
                        acTrans.Commit();
                    }
                }

                return newLayer;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Classifies a triangle by which vertices lie below zero and fills in its cut/fill fields.
        /// Each negative Z adds a bit: 1 for Z1, 2 for Z2 and 4 for Z3, so 0 means no vertex is
        /// below zero and 7 means all are. Relies on tin.Area having been computed and on near-zero
        /// Z having been snapped to exactly 0.
        /// </summary>
        private void DetermineOrientation(ref TINVolTriang tin, ref TINVolRepParameters TVRP)
        {
            // The determinant is reset so that a reused triangle does not keep a previous
            // classification.
            tin.Determinant = 0;
            //If the z value is perhaps negative.
            if (tin.Z1 < 0)
            {
                tin.Determinant += 1;
            }
            if (tin.Z2 < 0)
            {
                tin.Determinant += 2;
            }
            if (tin.Z3 < 0)
            {
                tin.Determinant += 4;
            }
            // These six rules reclassify a triangle as entirely cut when its non-negative vertices
            // are all exactly 0. For example, Z1 = -2, Z2 = 0, Z3 = 0 first gives 1, then 7. Such
            // a triangle has no fill part to split off.
            if (tin.Determinant == 1 & tin.Z2 == 0 & tin.Z3 == 0)
            {
                tin.Determinant = 7;
            }
            if (tin.Determinant == 2 & tin.Z1 == 0 & tin.Z3 == 0)
            {
                tin.Determinant = 7;
            }
            if (tin.Determinant == 4 & tin.Z1 == 0 & tin.Z2 == 0)
            {
                tin.Determinant = 7;
            }
            if (tin.Determinant == 3 & tin.Z3 == 0)
            {
                tin.Determinant = 7;
            }
            if (tin.Determinant == 6 & tin.Z1 == 0)
            {
                tin.Determinant = 7;
            }
            if (tin.Determinant == 5 & tin.Z2 == 0)
            {
                tin.Determinant = 7;
            }

            // Cases 1, 2 and 4 have one negative vertex, which is passed as the odd vertex. Cases
            // 3, 5 and 6 have two negative vertices, and the single non-negative one is passed
            // instead: 3 means Z1 and Z2 are negative, so vertex 3 is odd.
            switch (tin.Determinant)
            {
                case 0:
                    {
                        // Entirely non-negative: the fill volume is the plan area times the mean
                        // Z. For example, area 10 with Z 1, 2 and 3 gives 20.
                        tin.FillVol = tin.Area * ((tin.Z1 + tin.Z2 + tin.Z3) / 3);
                        tin.FullArea = tin.Area;
                        break;
                    }

                case 1: //Z1<0
                    {
                        ThreeByOneTINVol(ref tin, 1);
                        break;
                    }
                case 2: //Z2<0
                    {
                        ThreeByOneTINVol(ref tin, 2);
                        break;
                    }

                case 3: //Z3>0
                    {
                        ThreeByOneTINVol(ref tin, 3);
                        break;
                    }
                case 4: //Z3<0
                    {
                        ThreeByOneTINVol(ref tin, 3);
                        break;
                    }
                case 5: //Z2>0
                    {
                        ThreeByOneTINVol(ref tin, 2);
                        break;
                    }
                case 6: //Z1>0
                    {
                        ThreeByOneTINVol(ref tin, 1);
                        break;
                    }

                case 7:
                    {
                        // Entirely cut: the same prism formula, giving a negative volume. For
                        // example, area 10 with Z -1, -2 and -3 gives -20.
                        tin.CutVol = tin.Area * ((tin.Z1 + tin.Z2 + tin.Z3) / 3);
                        tin.CutArea = tin.Area;
                        break;
                    }
            }
        }

        /// <summary>
        /// Splits a triangle that crosses the zero plane. The odd vertex (1, 2 or 3, chosen by
        /// DetermineOrientation) is rotated into pt1, keeping the order of the other two. The two
        /// points where the edges from pt1 reach zero are found, and the small triangle at pt1 is
        /// separated from the quadrilateral on the other side. The quadrilateral is then split into
        /// two sub-triangles.
        /// </summary>
        private void ThreeByOneTINVol(ref TINVolTriang tin, short TwoOrThee)
        {
            double[] pt1 = new double[3];
            double[] pt2 = new double[3];
            double[] pt3 = new double[3];
            double[] zeroCut1 = new double[3];
            double[] zeroCut2 = new double[3];

            switch (TwoOrThee)
            {
                case 1:
                    {
                        pt1[0] = tin.x1;
                        pt1[1] = tin.y1;
                        pt1[2] = tin.Z1;

                        pt2[0] = tin.x2;
                        pt2[1] = tin.y2;
                        pt2[2] = tin.Z2;

                        pt3[0] = tin.X3;
                        pt3[1] = tin.Y3;
                        pt3[2] = tin.Z3;
                        break;
                    }

                case 2:
                    {
                        pt1[0] = tin.x2;
                        pt1[1] = tin.y2;
                        pt1[2] = tin.Z2;

                        pt2[0] = tin.X3;
                        pt2[1] = tin.Y3;
                        pt2[2] = tin.Z3;

                        pt3[0] = tin.x1;
                        pt3[1] = tin.y1;
                        pt3[2] = tin.Z1;
                        break;
                    }

                case 3:
                    {
                        pt1[0] = tin.X3;
                        pt1[1] = tin.Y3;
                        pt1[2] = tin.Z3;

                        pt2[0] = tin.x1;
                        pt2[1] = tin.y1;
                        pt2[2] = tin.Z1;

                        pt3[0] = tin.x2;
                        pt3[1] = tin.y2;
                        pt3[2] = tin.Z2;
                        break;
                    }
            }
            // Plan lengths of the two edges leaving the odd vertex; each crosses zero somewhere
            // along its length because its end Z has the opposite sign.
            double pt1Pt2Dist = ReturnDistance(pt1[0], pt1[1], pt2[0], pt2[1]);
            double pt1Pt3Dist = ReturnDistance(pt1[0], pt1[1], pt3[0], pt3[1]);
            double zeroCutPoinstDist, endpt;

            // Each zero crossing is found by linear interpolation along the edge. The crossing
            // distance equals the edge length × |z1| / (|z1| + |z2|). For example, z1 = -1, z2 = 3
            // on an 8-unit edge gives a slope of 0.5 and a crossing 2 units from pt1.
            endpt = (Math.Abs(pt1[2]) + Math.Abs(pt2[2])) / pt1Pt2Dist;
            double real30EndPt = (Math.Abs(pt1[2]) + Math.Abs(pt3[2])) / pt1Pt3Dist;
            zeroCutPoinstDist = Math.Abs(pt1[2]) / endpt;
            double mytemp10 = Math.Abs(pt1[2]) / real30EndPt;

            AngleFromXAxis(pt1, pt2);
            // The crossing points are placed by stepping the interpolated distance from pt1 toward
            // pt2 and toward pt3 respectively, using each edge's direction from the X axis.
            Point3d endPoint = CalcPointFromBearingDist(pt1, AngleFromXAxis(pt1, pt2), zeroCutPoinstDist);
            Point3d endPoint2 = CalcPointFromBearingDist(pt1, AngleFromXAxis(pt1, pt3), mytemp10);
            zeroCut1[0] = endPoint.X;
            zeroCut1[1] = endPoint.Y;
            zeroCut1[2] = 0;
            zeroCut2[0] = endPoint2.X;
            zeroCut2[1] = endPoint2.Y;
            zeroCut2[2] = 0;

            double Length1, Length2, Length3;
            double x, pt3_Dist;

            Length1 = ReturnDistance(pt1[0], pt1[1], zeroCut1[0], zeroCut1[1]);
            Length2 = ReturnDistance(zeroCut1[0], zeroCut1[1], zeroCut2[0], zeroCut2[1]);
            Length3 = ReturnDistance(zeroCut2[0], zeroCut2[1], pt1[0], pt1[1]);

            // Heron's formula gives the plan area of the small triangle pt1, zeroCut1, zeroCut2.
            x = (Length1 + Length2 + Length3) * .5;
            pt3_Dist = Math.Sqrt(x * (x - Length1) * (x - Length2) * (x - Length3));

            // The small triangle has two corners at Z 0, so its volume is its area × pt1's Z / 3.
            // The sign follows the odd vertex: negative when pt1 is below zero, which selects the
            // first branch.
            double cutVol = pt3_Dist * pt1[2] / 3;

            TINVolTriang newT1, newT2;
            newT1 = new TINVolTriang();
            newT2 = new TINVolTriang();

            // Odd vertex below zero: the small triangle is the cut part, and the quadrilateral
            // zeroCut1–zeroCut2–pt2–pt3 is the fill part. The quadrilateral is split into the
            // triangles (zeroCut1, zeroCut2, pt2) and (zeroCut2, pt2, pt3), and each volume is its
            // area times the sum of its non-zero corner Z values divided by 3.
            if (cutVol < 0)
            {
                newT1.x1 = zeroCut1[0];
                newT1.y1 = zeroCut1[1];
                newT1.Z1 = 0;

                newT1.x2 = zeroCut2[0];
                newT1.y2 = zeroCut2[1];
                newT1.Z2 = 0;

                newT1.X3 = pt2[0];
                newT1.Y3 = pt2[1];
                newT1.Z3 = pt2[2];

                Calc3DAreaTriangle(ref newT1);
                newT1.FillVol = newT1.Area * pt2[2] / 3;

                newT2.x1 = zeroCut2[0];
                newT2.y1 = zeroCut2[1];
                newT2.Z1 = 0;

                newT2.x2 = pt2[0];
                newT2.y2 = pt2[1];
                newT2.Z2 = pt2[2];

                newT2.X3 = pt3[0];
                newT2.Y3 = pt3[1];
                newT2.Z3 = pt3[2];

                Calc3DAreaTriangle(ref newT2);
                newT2.FillVol = newT2.Area * (pt2[2] + pt3[2]) / 3;

                // The original triangle takes the small triangle's area and volume as cut and the
                // sum of the two sub-triangles as full area and fill.
                tin.CutArea = pt3_Dist;
                tin.CutVol = cutVol;
                tin.FullArea = newT1.Area + newT2.Area;
                tin.FillVol = newT1.FillVol + newT2.FillVol;
            }
            else
            {
                // Odd vertex above zero: the same split, with roles swapped. The small triangle
                // becomes the fill part, and the quadrilateral, whose far corners are negative,
                // becomes the cut part.
                newT1.x1 = zeroCut1[0];
                newT1.y1 = zeroCut1[1];
                newT1.Z1 = 0;

                newT1.x2 = zeroCut2[0];
                newT1.y2 = zeroCut2[1];
                newT1.Z2 = 0;

                newT1.X3 = pt2[0];
                newT1.Y3 = pt2[1];
                newT1.Z3 = pt2[2];

                Calc3DAreaTriangle(ref newT1);
                newT1.CutVol = newT1.Area * pt2[2] / 3;

                newT2.x1 = zeroCut2[0];
                newT2.y1 = zeroCut2[1];
                newT2.Z1 = 0;

                newT2.x2 = pt2[0];
                newT2.y2 = pt2[1];
                newT2.Z2 = pt2[2];

                newT2.X3 = pt3[0];
                newT2.Y3 = pt3[1];
                newT2.Z3 = pt3[2];

                Calc3DAreaTriangle(ref newT2);
                newT2.FillVol = newT2.Area * (pt2[2] + pt3[2]) / 3;

                Calc3DAreaTriangle(ref newT2);
                newT2.CutVol = newT2.Area * (pt2[2] + pt3[2]) / 3;

                // Here the small triangle's positive volume is stored as fill, and the
                // sub-triangles' summed area and volume as cut.
                tin.FullArea = pt3_Dist;
                tin.FillVol = cutVol;
                tin.CutArea = newT1.Area + newT2.Area;
                tin.CutVol = newT1.CutVol + newT2.CutVol;
            }
        }

        /// <summary>
        /// Delegates to MathUtils; the result is used as the direction from pt1 to pt2 for
        /// CalcPointFromBearingDist.
        /// </summary>
        private double AngleFromXAxis(double[] pt1, double[] pt2)
        {
            return MathUtils.AngleFromXAxis(pt1, pt2);
        }

        /// <summary>
        /// Offsets a point by a distance along an angle measured from the X axis; Math.Cos and
        /// Math.Sin take radians. For example, distance 2 at angle 0 from (5,5) gives (7,5). Z is
        /// carried over unchanged.
        /// </summary>
        private Point3d CalcPointFromBearingDist(double[] pt1, double AzB, double Dist)
        {
            Point3d Pts1 = new(pt1[0], pt1[1], pt1[2]);
            Point3d Spt21 = new(Pts1.X + Dist * Math.Cos(AzB), Pts1.Y + Dist * Math.Sin(AzB), Pts1.Z);
            return Spt21;
        }

        /// <summary>
        /// Same offset calculation as CalcPointFromBearingDist, taking a Point3d instead of an
        /// array.
        /// </summary>
        private Point3d CalcPointFromBearingDist_1(Point3d pt1, double AzB, double Dist)
        {
            Point3d Pts1 = new(pt1[0], pt1[1], pt1[2]);
            Point3d Spt21 = new(Pts1.X + Dist * Math.Cos(AzB), Pts1.Y + Dist * Math.Sin(AzB), Pts1.Z);
            return Spt21;
        }

        /// <summary>
        /// Fills both Area (plan, from the XY edge lengths) and ThreeDArea (from the XYZ edge
        /// lengths) using Heron's formula. For example, plan edges 3, 4 and 5 give s = 6 and an
        /// area of √(6·3·2·1) = 6.
        /// </summary>
        private void Calc3DAreaTriangle(ref TINVolTriang tin)
        {
            double a, b, c, s;
            double a3D, b3D, c3D, s3D;

            a = ReturnDistance(tin.x1, tin.y1, tin.x2, tin.y2);
            b = ReturnDistance(tin.x2, tin.y2, tin.X3, tin.Y3);
            c = ReturnDistance(tin.X3, tin.Y3, tin.x1, tin.y1);
            s = (a + b + c) * 0.5;
            tin.Area = Math.Sqrt(s * (s - a) * (s - b) * (s - c));

            a3D = Distance3D_D(tin.x1, tin.y1, tin.Z1, tin.x2, tin.y2, tin.Z2);
            b3D = Distance3D_D(tin.x2, tin.y2, tin.Z2, tin.X3, tin.Y3, tin.Z3);
            c3D = Distance3D_D(tin.X3, tin.Y3, tin.Z3, tin.x1, tin.y1, tin.Z1);
            s3D = (a3D + b3D + c3D) * 0.5;
            tin.ThreeDArea = Math.Sqrt(s3D * (s3D - a3D) * (s3D - b3D) * (s3D - c3D));
        }

        /// <summary>
        /// Straight-line distance in three dimensions.
        /// </summary>
        private double Distance3D_D(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2) + Math.Pow(z1 - z2, 2));
        }

        /// <summary>
        /// Straight-line distance in plan, ignoring Z.
        /// </summary>
        private double ReturnDistance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }

        /// <summary>
        /// Assigns 1-based point numbers to a triangle's three vertices and collects the distinct
        /// vertices into a flat array. Point i occupies slots 3i to 3i+2, so slots 0–2 are never
        /// used. n holds the current point count, and a vertex matches an existing point only when
        /// X, Y and Z are all exactly equal.
        /// </summary>
        private void TriangleNumberPoint(ref TINVolTriang tin, ref double[] coordinates, ref int n)
        {
            // The first triangle seeds points 1–3. The array length is ((3 + 1) * 3 - 1) + 1 = 12,
            // so slots 3–11 hold the three vertices.
            if (n == 0)
            {
                tin.P1 = 1;
                tin.P2 = 2;
                tin.P3 = 3;
                n = 3;
                coordinates = new double[((n + 1) * 3 - 1) + 1];
                coordinates[3] = tin.x1;
                coordinates[4] = tin.y1;
                coordinates[5] = tin.Z1;
                coordinates[6] = tin.x2;
                coordinates[7] = tin.y2;
                coordinates[8] = tin.Z2;
                coordinates[9] = tin.X3;
                coordinates[10] = tin.Y3;
                coordinates[11] = tin.Z3;
            }
            else
            {
                int i;
                bool pt1 = false, pt2 = false, pt3 = false;

                // Searches from the newest point backwards. Setting i to -1 once all three
                // vertices are matched ends the loop, because the decrement then makes i -2.
                for (i = n; i > 0; i += -1)
                {
                    if (coordinates[(i + 1) * 3 - 3] == tin.x1 & coordinates[(i + 1) * 3 - 2] == tin.y1 && coordinates[(i + 1) * 3 - 1] == tin.Z1)
                    {
                        tin.P1 = i;
                        pt1 = true;
                    }
                    else if (coordinates[(i + 1) * 3 - 3] == tin.x2 && coordinates[(i + 1) * 3 - 2] == tin.y2 && coordinates[(i + 1) * 3 - 1] == tin.Z2)
                    {
                        tin.P2 = i;
                        pt2 = true;
                    }
                    else if (coordinates[(i + 1) * 3 - 3] == tin.X3 && coordinates[(i + 1) * 3 - 2] == tin.Y3 && coordinates[(i + 1) * 3 - 1] == tin.Z3)
                    {
                        tin.P3 = i;
                        pt3 = true;
                    }

                    if (pt1 && pt2 && pt3)
                    {
                        i = -1;
                    }
                }
                // Each unmatched vertex grows the array by exactly one point: the old contents are
                // copied into a new array three slots longer, and the vertex is appended as point
                // n. Vertex 1 is handled first, then 2, then 3, which sets their numbering order.
                if (pt1 == false)
                {
                    n += 1;
                    var oldArray = coordinates;
                    coordinates = new double[((n + 1) * 3 - 1) + 1];
                    if (oldArray != null)
                    {
                        Array.Copy(oldArray, coordinates, Math.Min((n + 1) * 3 - 1 + 1, oldArray.Length));
                    }

                    coordinates[(n + 1) * 3 - 3] = tin.x1;
                    coordinates[(n + 1) * 3 - 2] = tin.y1;
                    coordinates[(n + 1) * 3 - 1] = tin.Z1;
                    tin.P1 = n;
                }
                if (pt2 == false)
                {
                    n += 1;
                    var oldArray = coordinates;
                    coordinates = new double[((n + 1) * 3 - 1) + 1];
                    if (oldArray != null)
                    {
                        Array.Copy(oldArray, coordinates, Math.Min((n + 1) * 3 - 1 + 1, oldArray.Length));
                    }

                    coordinates[(n + 1) * 3 - 3] = tin.x2;
                    coordinates[(n + 1) * 3 - 2] = tin.y2;
                    coordinates[(n + 1) * 3 - 1] = tin.Z2;
                    tin.P2 = n;
                }
                if (pt3 == false)
                {
                    n += 1;
                    var oldArray = coordinates;
                    coordinates = new double[((n + 1) * 3 - 1) + 1];
                    if (oldArray != null)
                    {
                        Array.Copy(oldArray, coordinates, Math.Min((n + 1) * 3 - 1 + 1, oldArray.Length));
                    }

                    coordinates[(n + 1) * 3 - 3] = tin.X3;
                    coordinates[(n + 1) * 3 - 2] = tin.Y3;
                    coordinates[(n + 1) * 3 - 1] = tin.Z3;
                    tin.P3 = n;
                }
            }
        }

        /// <summary>
        /// Saves the current settings to the settings file; it is the same write that ExecuteCmd
        /// performs after a successful run.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(_settings, _settingsPath);
        }
        #endregion

        /// <summary>
        /// Loads the named volume surface, copies its base and comparison surface names into
        /// Settings, and replaces the statistics list with four formatted lines. Names that are not
        /// TIN volume surfaces are ignored. Other errors are logged and shown as a warning.
        /// </summary>
        private void SetSurfaceStatistics(string surface)
        {
            try
            {
                if (_c3dSrv.OpenTinVolumeSurface(surface, OpenMode.ForRead) is not TinVolumeSurface tinVolumeSurface) { return; }

                Transaction acTrans = _c3dSrv.StartTransaction(out bool commit);
                using (acTrans)
                {
                    var surProp = tinVolumeSurface.GetVolumeProperties();
                    var tinProp = tinVolumeSurface.GetTinProperties();

                    Surface baseSurface = acTrans.GetObject(surProp.BaseSurface, OpenMode.ForRead) as Surface;
                    Surface comparisonSurface = acTrans.GetObject(surProp.ComparisonSurface, OpenMode.ForRead) as Surface;

                    Settings.Base = baseSurface.Name;
                    Settings.Compariso = comparisonSurface.Name;

                    // The list is created if missing and always cleared, so it never keeps lines
                    // from a previously selected surface.
                    if (Collections.SurfaceStaticsticColl == null)
                    {
                        Collections.SurfaceStaticsticColl = [];
                    }

                    Collections.SurfaceStaticsticColl.Clear();
                    Collections.SurfaceStaticsticColl.Add("Unadjusted Cut Volume: " + surProp.UnadjustedCutVolume.ToString("F4"));
                    Collections.SurfaceStaticsticColl.Add("Unadjusted Fill Volume: " + surProp.UnadjustedFillVolume.ToString("F4"));
                    Collections.SurfaceStaticsticColl.Add("Unadjusted Net Volume: " + surProp.UnadjustedNetVolume.ToString("F4"));
                    // The triangle count is an integer formatted with F4, so 120 triangles display
                    // as "120.0000".
                    Collections.SurfaceStaticsticColl.Add("Number Of Triangles (Only For Tiangles): " + tinProp.NumberOfTriangles.ToString("F4"));

                    if (commit)
                    {
                        acTrans.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                _logSrv.Err(e.Message + Environment.NewLine);
                _dlgSrv.ShowWrn(GetDialogTitle() + " - error", e.Message ?? "");
            }
        }

        /// <summary>
        /// Sets cell margins: top and bottom get the first value, while left, right and the inner
        /// horizontal border margin get the second.
        /// </summary>
        private void TableBorders(Cell tem, double HorizontalMargin, double margin)
        {
            tem.Borders.Horizontal.Margin = margin;
            tem.Borders.Top.Margin = HorizontalMargin;
            tem.Borders.Bottom.Margin = HorizontalMargin;
            tem.Borders.Left.Margin = margin;
            tem.Borders.Right.Margin = margin;
        }

        public override string GetDialogTitle()
        {
            return $"{Title} v.{Version}";
        }

        #region AUTOCAD HELPERS
        /// <summary>
        /// Shared xdata buffer for the current run, holding the "tinArea" app name and the
        /// triangles layer name. It is null until ImportTrianglesInDrawing builds it, and layers,
        /// faces, labels and the table all take whatever value it holds when they are created.
        /// </summary>
        private ResultBuffer rb = null;

        /// <summary>
        /// Adds a registered application record with this name if the drawing lacks one. The table
        /// is opened for write only for the insertion and downgraded right after.
        /// </summary>
        private void aTestApp(string appname)
        {
            Transaction acTrans = _c3dSrv.StartTransaction(out bool commit);
            using (commit ? acTrans : null)
            {
                RegAppTable acRegAppTbl = acTrans.GetObject(Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if ((acRegAppTbl.Has(appname) != true))
                {
                    acRegAppTbl.UpgradeOpen();
                    RegAppTableRecord acRegAppTblRec = new();
                    acRegAppTblRec.Name = appname;
                    acRegAppTbl.Add(acRegAppTblRec);
                    acRegAppTbl.DowngradeOpen();
                    acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                }

                if (commit)
                {
                    acTrans.Commit();
                }
            }
        }

        /// <summary>
        /// Builds a two-value xdata buffer: the registered application name (which must already
        /// exist in the drawing, see aTestApp) followed by one ASCII string.
        /// </summary>
        private ResultBuffer TestXData(string appname, string xdata)
        {
            ResultBuffer returnBuffer = new();
            returnBuffer.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appname));
            returnBuffer.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, xdata));
            return returnBuffer;
        }
        #endregion
    }
}
