/*
 * Drives a dialog that lists the drawing's alignments and point groups, projects every point of
 * the chosen group onto the chosen alignment, and exports the results as a .csv or .reg file. The
 * constructor builds the commands, loads the saved path, format and precision from a settings file
 * under the application data folder, fills both name lists and writes the settings straight back.
 * Calculate fills _sortByLSOffsCol with the points that project within tolerance, sorts it,
 * rebuilds the report grid from it and lists the rest as unused. Export reads that same
 * collection, so it writes rows only after a calculation has run, and it then closes the dialog.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Core;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.PointsVSSurfaceCompare;
using SyroVel.PL.Models.ReportPointsByAlingment;
using SyroVel.Services;

using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using static Autodesk.Civil.ApplicationServices.CivilApplication;
using SyroVel.Utils;

using Autodesk.Civil.ApplicationServices;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Calculate and export share the point list in _sortByLSOffsCol, while the Settings model
    /// carries the selections, both result collections and the persisted options.
    /// </summary>
    public class ReportPointsByAlingmentVM : BaseDialogVM, ICommandInfo
    {
        #region Consts
        /// <summary>
        /// Файл настроек диалогового окна 
        /// </summary>
        private const string CONFIG_FILE_NAME = "ReportPointsByAlingmentSettings.data";
        /// <summary>
        /// These messages are joined directly to the exception text with no separator in between.
        /// </summary>
        private const string ERR_GROUPS_FILL = "Failed to feel groups";  
        private const string ERR_ALIGNMENT_FILL = "Failed to feel alignments";
        private const string ERR_POINTSGROUP_READ = "Failed read points group";
        private const string ERR_CALCULATING = "Failed calculating";
        #endregion
        #region  Fields
        // Название окна
        private string _title;
        // Версия диалогового окна
        private Version _version = new Version(2024, 1, 1);

        /// <summary>
        /// Default and minimum sizes start equal, so the window opens at its minimum size of 700 by
        /// 500.
        /// </summary>
        private double _height = 500D;
        private double _width = 700D;
        private double _minHeight = 500D;
        private double _minWidth = 700D;
        /// <summary>
        /// Replaced as a whole in InitialDialog; calculation and export read their selections and
        /// options from it.
        /// </summary>
        private ReportPointsByAlingmentSettingsM _settings;
        /// <summary>
        /// Cleared while CalculateCmdExec runs and set again afterwards; export's can-execute
        /// returns it. It starts true, so export is offered before any calculation.
        /// </summary>
        private bool _isCalculate = true;
        private bool _isHelpEnabled;

        /// <summary>
        /// Set once in the constructor, before InitialDialog reads and writes the settings file
        /// through it.
        /// </summary>
        private readonly string ConfigFilePath;
        /// <summary>
        /// Holds SortByLSOffsM entries for points that projected onto the alignment; built and
        /// sorted by CalculateCmdExec and read by SaveReport. It stays null until the first
        /// calculation.
        /// </summary>
        private ArrayList _sortByLSOffsCol;
        #endregion
        #region Settings
        /// <summary>
        /// Заголовок диалогового окна
        /// </summary>
        public string Title { get => _title; set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); } }
        /// <summary>
        /// Версия диалогового окна
        /// </summary>
        public Version Version { get => _version; set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); } }
        /// <summary>
        /// Высота диалогового окна
        /// </summary>
        public double Height { get => _height; set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); } }
        /// <summary>
        /// Ширина диалогового окна
        /// </summary>
        public double Width { get => _width; set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); } }
        /// <summary>
        /// Минимальная высота диалогового окна
        /// </summary>
        public double MinHeight { get => _minHeight; set { SetProperty(ref _minHeight, value); OnPropertyChanged(nameof(MinHeight)); } }
        /// <summary>
        /// Минимальная ширина диалогового окна
        /// </summary>
        public double MinWidth { get => _minWidth; set { SetProperty(ref _minWidth, value); OnPropertyChanged(nameof(MinWidth)); } }

        #endregion
        public ReportPointsByAlingmentSettingsM Settings { get => _settings; set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); } }
        public bool IsHelpEnabled { get => _isHelpEnabled; set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); } }
        /// <summary>
        /// The order matters: ConfigFilePath must be set before InitialDialog uses it, and the
        /// title is built from Title and the version passed in.
        /// </summary>
        public ReportPointsByAlingmentVM(Version version)
        {
            _version = version;

            InitCmd();
            ConfigFilePath = Path.Combine(AppPath.AppDataC3DILDir, CONFIG_FILE_NAME) ?? "";
            WindowTitle = GetDialogTitle();

            InitialDialog();
            IsHelpEnabled = false;
           
        }

        #region  Commands
        public RelayCommand<object>? CalculateCmd { get; set; }
        public RelayCommand<object>? ExportReportCmd { get; set; }
        public override RelayCommand<object>? HelpCmd { get; set; }
        public override RelayCommand<object>? UrlOpenCmd { get; set; }
        #endregion
        private void InitCmd()
        {
            
            // Export is gated on _isCalculate, Calculate on both selections being present.
            CalculateCmd = new RelayCommand<object>(CalculateCmdExec, CalculateCmdCanExec);
            ExportReportCmd = new RelayCommand<object>(SaveReport, SaveReportCmdCanExec);

            HelpCmd = new RelayCommand<object>(HelpCmdExec, HelpCmdCanExec);
            CloseCmd = new RelayCommand<object>(CloseCmdExec, CloseCmdCanExec);
        }

        private bool SaveReportCmdCanExec(object a)
        {
            return _isCalculate;
        }

        /// <summary>
        /// Writes one line per entry of _sortByLSOffsCol in its sorted order, re-reading each
        /// CogoPoint by number and recomputing its station and offset on the selected alignment.
        /// </summary>
        private void SaveReport(object a)
        {
            
            
            double precision = 3;
            // An empty Precision keeps three decimals and a non-numeric one makes double.Parse
            // throw; a fractional value is truncated, so "2.7" gives F2.
            if (!string.IsNullOrEmpty(Settings.Precision))
            {
               precision =  double.Parse(Settings.Precision);
            }
            // Precision is a count of decimals, so 3 gives the format "F3".
            string precisionFormat = "F" + (int)precision;
            

            double station ;
            double offset ;
            string str;
            // The format flag chooses both the extension offered in the save dialog and the line
            // layout written below.
            if (Settings.IsRegFormat)
            {
                str = _dlgSrv.SaveFileDialogByPath_1([".reg"], Settings.ReportFilePath, Window);
               
            }
            else
            {
                str= _dlgSrv.SaveFileDialogByPath_1([".csv"], Settings.ReportFilePath, Window );
            }
            // An empty result means no path was chosen; the file step is skipped, but the dialog
            // still closes with OK below.
            if (!string.IsNullOrEmpty(str))
            {
                StreamWriter fh = new(str);
                string line;
                // Everything is opened for read, so a transaction the service created here is
                // aborted rather than committed.
                using (var transaction = _c3dSrv.GetTransaction(out bool isNew))
                {
                    Autodesk.Civil.DatabaseServices.Alignment? Alignment = null;
                    
                    Alignment = _c3dSrv.ReadAlignment(Settings.SelectedAlignment, OpenMode.ForRead);
                    if (Alignment != null && _sortByLSOffsCol != null)
                    {
                        CivilDocument civDoc = CivilApplication.ActiveDocument;
                        foreach (SortByLSOffsM item in _sortByLSOffsCol)
                        {
                            uint PntNum = item.PntNumb;
                            station = 0;
                            offset = 0;
                            ObjectId pid = civDoc.CogoPoints.GetPointByPointNumber(PntNum);
                            CogoPoint? pnt = transaction.GetObject(pid, OpenMode.ForRead) as CogoPoint;

                            station = 0;
                            offset = 0;
                            try
                            {
                                // A point the alignment cannot project makes StationOffset throw;
                                // the catch logs it and goes on, so that point gets no line in the
                                // file.
                                Alignment.StationOffset(pnt.Easting, pnt.Northing, ref station, ref offset);
                                if (!Settings.IsRegFormat)
                                {
                                    line = "";
                                    // CSV row is number;easting;northing;elevation;station;offset.
                                    // Coordinates follow the chosen precision, but station is
                                    // fixed at three decimals and offset at two, so station
                                    // 12.3456 gives 12.346 and offset -1.234 gives -1.23.
                                    line += pnt.PointNumber.ToString() + ";" + pnt.Easting.ToString(precisionFormat) + ";" + pnt.Northing.ToString(precisionFormat) + ";" +
                                                pnt.Elevation.ToString(precisionFormat) + ";" + station.ToString("0.000") + ";" +
                                                offset.ToString("0.00");
                                    fh.WriteLine(line);
                                }
                                else
                                {
                                    // Each .reg line starts with the text "=" (quotes included)
                                    // and repeats it between a point-number field from
                                    // Precisionstring with 6 and "pnt0", and a field from
                                    // Precisionstring with 10 holding easting, northing,
                                    // elevation, an empty entry, station and offset.
                                    line = "\"=\"" +
                                        Precisionstring(6, "pnt0", pnt.PointNumber) + "\"=\"" +
                                        Precisionstring(10, precisionFormat, pnt.Easting, pnt.Northing, pnt.Elevation, "", station, offset);
                                    fh.WriteLine(line);
                                }
                            }
                            catch (Exception e)
                            {
                                this._logSrv.Err(ERR_POINTSGROUP_READ + e.Message + "\n");
                            }
                        }      
                    }
                    if (isNew)
                    {
                        transaction.Abort();
                    }
                }

                fh.Close();
            }
            DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Window.Close();

        }
        /// <summary>
        /// Calculate is available only when both an alignment and a point group are selected; the
        /// fill methods leave a selection null when the drawing has none of that kind.
        /// </summary>
        private bool CalculateCmdCanExec(object a)
        {
            if (Settings.SelectedAlignment == null || Settings.SelectedPointGroup == null)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Runs in two passes: the first projects every point of the group with a tolerance of 0.01
        /// to split points into the sortable list and the unused list; after sorting, the second
        /// re-reads each kept point and recomputes station and offset with the overload that takes
        /// no tolerance, filling the report grid.
        /// </summary>
        private void CalculateCmdExec(object a)
        {
            // Clearing the flag disables export until this run finishes.
            _isCalculate = false;
            double station ;
            double offset ;
            // A transaction the service created here is aborted at the end, since nothing is
            // modified.
            using (var transaction = _c3dSrv.GetTransaction_v2(out bool isNew))
            {
                // Reset first and set again only if points end up in UnusedPointsColl.
                Settings.IsUnused = false;
                Autodesk.Civil.DatabaseServices.Alignment? Alignment = null;
                
                Alignment = _c3dSrv.ReadAlignment(Settings.SelectedAlignment, OpenMode.ForRead);
                if (Alignment != null)
                {                    
                    // A null group, from a lookup error already logged, leaves the point list and
                    // both collections as they were.
                    Autodesk.Civil.DatabaseServices.PointGroup? pointGrp= ReadPointsGroup(Settings.SelectedPointGroup, OpenMode.ForRead);
                    if (pointGrp != null)
                    {

                        uint[] pntNumbers = pointGrp.GetPointNumbers();

                        CivilDocument civDoc = CivilApplication.ActiveDocument;
                        // Each run replaces the point list and clears the unused list, so results
                        // never pile up across runs.
                        _sortByLSOffsCol = new ArrayList();
                        Settings.UnusedPointsColl.Clear();
                        foreach (uint item in pntNumbers)
                        {
                            uint PntNum = item;

                            ObjectId pid = civDoc.CogoPoints.GetPointByPointNumber(PntNum);
                            CogoPoint? pnt = transaction.GetObject(pid, OpenMode.ForRead) as CogoPoint;

                            // A number that does not resolve to a CogoPoint is skipped without
                            // being reported anywhere.
                            if (pnt != null)
                            {
                                // The -999 presets are what the unused entry records for a failed
                                // projection, rather than values left over from the previous
                                // point, unless the call changed them before throwing.
                                station = -999;
                                offset = -999;
                                try
                                {
                                    // checks if the point is in the alignments range
                                    Alignment.StationOffset(pnt.Location.X, pnt.Location.Y, 0.01, ref station, ref offset);

                                    // The sort key string is built from station then offset
                                    // through Precisionstring; the order Sort applies comes from
                                    // the comparison that SortByLSOffsM itself provides.
                                    SortByLSOffsM sortByLSOffsM = new() { LengthOffsStation = Precisionstring(20, "0.000", station, offset), PntNumb = pnt.PointNumber };
                                    _sortByLSOffsCol.Add(sortByLSOffsM);
                                }
                                catch (Exception e)
                                {
                                    // Point isn't found, append to pnts not used list
                                    PointsVSSurfaceCompareM NotUsedPnt = new PointsVSSurfaceCompareM() { Number = (int)pnt.PointNumber, X = pnt.Easting, Y = pnt.Northing, PointElev = pnt.Elevation, Station = station, Offset = offset };
                                    Settings.UnusedPointsColl.Add(NotUsedPnt);
                                    station = -999;
                                    offset = -999;
                                }
                            }
                        }
                        _sortByLSOffsCol.Sort();
                        // The grid is cleared even when no point projected, so such a run shows an
                        // empty report.
                        Settings.PointsByAlignmentReportColl.Clear();
                        // Запускать только если есть точки
                        if (_sortByLSOffsCol.Count > 0)
                        {
                            foreach (SortByLSOffsM item in _sortByLSOffsCol)
                            {


                                uint PntNum = item.PntNumb;

                                ObjectId pid = civDoc.CogoPoints.GetPointByPointNumber(PntNum);
                                CogoPoint? pnt = transaction.GetObject(pid, OpenMode.ForRead) as CogoPoint;

                                station = 0;
                                offset = 0;
                                try
                                {
                                    // A failure in this second pass is only logged: the point is
                                    // left out of the grid without joining the unused list.
                                    Alignment.StationOffset(pnt.Easting, pnt.Northing, ref station, ref offset);
                                    PointsVSSurfaceCompareM pointsByAlignmentPnt = new PointsVSSurfaceCompareM()
                                    {
                                        Number = (int)pnt.PointNumber,
                                        X = pnt.Easting,
                                        Y = pnt.Northing,
                                        PointElev = pnt.Elevation,
                                        Station = station,
                                        Offset = offset
                                    };
                                    Settings.PointsByAlignmentReportColl.Add(pointsByAlignmentPnt);
                                }
                                catch (Exception e)
                                {
                                    _logSrv.Err(string.Format("Error by calculate station/oifset: " + e.Message + "\n"));
                                }
                            }
                        }
                        if (Settings.UnusedPointsColl != null && Settings.UnusedPointsColl.Count > 0)
                        {
                            Settings.IsUnused = true;
                        }

                    }
                }
                if (isNew)
                {
                    transaction.Abort();
                }
            }

            // Saving after each run persists the current selections and options to the settings
            // file.
            WriteSettings();
            
            _isCalculate = true;
        }
        private void HelpCmdExec(object a)
        {
            try
            {
                // Help text is read from a fixed .rtf name; any failure to load or show it is
                // logged and shown as a warning instead of propagating.
                HelpCmdVM viewModel = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("reportpointsbyalignment.rtf"))
                {
                    Title = CONST_STRUCTS.HELPCMD_WINDOW_TITLE + GetDialogTitle()
                };
                _plSrv.ShowHelpCmd(viewModel);
            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message + "\n");
                _dlgSrv.ShowWrn(GetDialogTitle() + CONST_STRUCTS.ERR_HELPCMD_NOT_INIT, ex.Message ?? "");
            }
        }
        private bool HelpCmdCanExec(object a)
        {
            return true;
        }
        private void CloseCmdExec(object a)
        {
            // Cancel marks a plain close, as opposed to export, which closes with OK.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Window.Close();
        }
        private bool CloseCmdCanExec(object a)
        {
            return true;
        }
        /// <summary>
        /// Команда закрыть диалоговое окно
        /// </summary>
        public RelayCommand<object>? CloseCmd { get; set; }
        /// <summary>
        /// A null Title interpolates as empty, leaving only a space before the version.
        /// </summary>
        public override string GetDialogTitle()
        {
            return $"{Title} {Version}";
        }
        /// <summary>
        /// Инициализация начальных параметров и настроек
        /// </summary>
        private void InitialDialog()
        {
            //Настройки
            string filePath = ConfigFilePath;
            // Only ReportFilePath, IsRegFormat and Precision are taken from the saved file, and
            // everything else starts from GetDefaults; without a file those three come from a
            // freshly constructed model.
            FileInfo fileInfo = new FileInfo(filePath);
            ReportPointsByAlingmentSettingsM filePathSettings = new ReportPointsByAlingmentSettingsM();
            if (fileInfo.Exists) 
            {
                filePathSettings = _ioSrv.Read<ReportPointsByAlingmentSettingsM>(filePath);

            }
            //По умолчанию
            Settings = ReportPointsByAlingmentSettingsM.GetDefaults();

            //Загружаем настройки пути
            Settings.ReportFilePath =  filePathSettings.ReportFilePath;
            Settings.IsRegFormat = filePathSettings.IsRegFormat;
            Settings.Precision = filePathSettings.Precision;

            // Selections are not restored from the file; each fill method picks the first name of
            // its list.
            FillAlignments();


            FillPointGroups();
            // Writing at once creates the settings file on first use and stores the freshly filled
            // lists with it.
            _ioSrv.Write(Settings, filePath);

        }
        /// <summary>
        /// Записывает настройки диалогового окна в файл настроек
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, ConfigFilePath);
        }

        public void FillAlignments()
        {

            // The list is replaced before reading, so a failure part-way leaves the names read so
            // far and the previous selection untouched.
            Settings.Alignments = new();
            ObjectId srfcId = ObjectId.Null;
            try
            {
                using (var transaction = _c3dSrv.GetTransaction(out bool isNew))
                {
                    var civDoc = ActiveDocument;
                    for (int i = 0; i < civDoc.GetAlignmentIds().Count; i++)
                    {
                        srfcId = civDoc.GetAlignmentIds()[i];
                        if (srfcId != ObjectId.Null)
                        {
                            // ObjectId.GetObject opens through the active top transaction, so
                            // names are read only while this transaction is open.
                            Autodesk.Civil.DatabaseServices.Alignment? srfc = srfcId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;
                            if (srfc != null)
                            {
                                Settings.Alignments.Add(srfc.Name);
                            }
                        }
                    }
                    if (isNew)
                    {
                        transaction.Abort();
                    }
                }
                // FirstOrDefault yields null for a drawing with no alignments, which keeps
                // Calculate disabled.
                Settings.SelectedAlignment = Settings.Alignments.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logSrv.Err(String.Format( ERR_ALIGNMENT_FILL + ex.Message + "\n"));
            }


        }

        public void FillPointGroups()
        {
            // Mirrors FillAlignments over the document's point groups: the list is rebuilt, names
            // are read under a transaction, and the first name, or null if there is none, becomes
            // the selection.
            Settings.PointGroups = new();
            ObjectId srfcId = ObjectId.Null;
            try
            {
                using (var transaction = _c3dSrv.GetTransaction(out bool isNew))
                {
                    var civDoc = ActiveDocument;
                    for (int i = 0; i < civDoc.PointGroups.Count; i++)
                    {
                        srfcId = civDoc.PointGroups[i];
                        if (srfcId != ObjectId.Null)
                        {
                            Autodesk.Civil.DatabaseServices.PointGroup? srfc = srfcId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PointGroup;
                            if (srfc != null)
                            {
                                Settings.PointGroups.Add(srfc.Name);
                            }
                        }
                    }
                    if (isNew)
                    {
                        transaction.Abort();
                    }
                }
                Settings.SelectedPointGroup = Settings.PointGroups.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logSrv.Err(string.Format(ERR_GROUPS_FILL + ex.Message + "\n"));
            }


        }
        /// <summary>
        /// Looks up a point group by name and opens it in the given mode; any exception, including
        /// from the name lookup, is logged and null is returned.
        /// </summary>
        public PointGroup? ReadPointsGroup(string Name, OpenMode oMode = OpenMode.ForRead)
        {
            PointGroup? res = null;

            ObjectId srfcId= ObjectId.Null;



            try
            {
                // CalculateCmdExec's transaction, handed back here, is left for it to end.
                var transaction =this._c3dSrv.GetTransaction(out bool isNew);
                // The transaction is disposed only when it was created here; a using over a null
                // resource is allowed and disposes nothing.
                using (isNew ? transaction : null)
                {
                    
                    srfcId = ActiveDocument.PointGroups[Name];
                    if (srfcId != ObjectId.Null)
                    {
                        res = srfcId.GetObject(oMode) as Autodesk.Civil.DatabaseServices.PointGroup;
                    }
                    if (isNew)
                    {
                        // Unlike the fill methods, a transaction created here is committed rather
                        // than aborted.
                        transaction.Commit();
                    }
                }
               
            }
            catch (Exception ex)
            {
                _logSrv.Err(ERR_POINTSGROUP_READ + ex.Message + "\n");
            }
            return res;
        }
    }
}
