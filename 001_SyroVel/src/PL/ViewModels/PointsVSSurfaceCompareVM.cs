/*
 * Compares each point of a chosen Civil 3D point group with a chosen surface and alignment, and
 * shows one grid row per point with its station, offset, both elevations and their difference. The
 * constructor loads saved selections, merges them with the lists read from the drawing, fills the
 * grid and writes the settings back at once. FillGrid rebuilds the rows whenever it is called, and
 * it resets _exportLeg, which gates export. Export and table drawing both read the rendered WPF
 * grid back through the clipboard as comma-separated text. Export then writes a CSV file, while
 * table drawing closes the dialog, asks for an insertion point and adds an AutoCAD Table to model
 * space.
 */
namespace SyroVel.PL.ViewModels
{
    #region Usings

    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.Civil.DatabaseServices;
    using SyroVel.PL.Core.Interfaces;
    using SyroVel.PL.Models.PointsVSSurfaceCompare;
    using CommunityToolkit.Mvvm.Input;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
    using Clipboard = System.Windows.Clipboard;
    using DataGrid = System.Windows.Controls.DataGrid;
    using Window = System.Windows.Window;

    #endregion

    /// <summary>
    /// Window, DialogResult, WindowTitle and the _c3dSrv, _ioSrv, _dlgSrv, _plSrv and _logSrv
    /// services are not declared in this class, so they come from BaseDialogVM.
    /// </summary>
    public class PointsVSSurfaceCompareVM : BaseDialogVM, ICommandInfo
    {
        #region Private Fields

        /// <summary>
        /// Appended after Title by GetDialogTitle, so the same suffix appears in the window title,
        /// help title and warnings.
        /// </summary>
        private const string DLG_TITLE_END = " - Compare Points Elevation vs Surfac Elevation";

        /// <summary>
        /// Bare file name, joined with the app data directory in the constructor.
        /// </summary>
        private const string SETTINGS_FILE_NAME = @"PointsVSSurfaceCompareSettings.data";

        private const string ERR_GROUPS_FEEL = "Failed to feel groups";
        private const string ERR_SURFACES_FEEL = "Failed to feel surfaces";
        private const string ERR_ALINMENTS_FEEL = "Failed to feel alignments";
        private const string ERR_POINTS_READ = "Failed read points group";
        private const string ERR_FILLGRID = "Failed to fill grid";

        /// <summary>
        /// Set once in the constructor, then used by ReadAndApplySettings and WriteSettings for
        /// both reading and writing.
        /// </summary>
        private readonly string _settingsFile;
        private bool _isHelpEnabled;
        /// <summary>
        /// Number of rows the last FillGrid added. It is reset to 0 at the start of each fill and
        /// raised only for points that were read without error, and ExportDataCmd_Execute does
        /// nothing while it is zero or less.
        /// </summary>
        private long _exportLeg;
        private RelayCommand<object> _helpCmd;
        private RelayCommand<object> _urlOpenCmd;
        private PointsVSSurfaceCompareCollectionsM _collections;
        /// <summary>
        /// Replaced by a new instance on every fill, and then handed to Collections, so the grid
        /// sees a new list rather than edits to the old one.
        /// </summary>
        private ObservableCollection<PointsVSSurfaceCompareM> _listColl;
        /// <summary>
        /// All three start empty in the constructor, and DrawTableCmd_Execute adds each non-empty
        /// one as its own line under the table title.
        /// </summary>
        private string tableSuc;
        private string tableErr;
        private string tableWrn;

        #endregion

        #region Public Properties

        /// <summary>
        /// Each setter in this region calls SetProperty and then raises OnPropertyChanged again,
        /// whether or not SetProperty saw a change.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        public Version Version
        {
            get => _version;
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }
        public double Height
        {
            get => _height;
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }
        public double Width
        {
            get => _width;
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }
        public double MinHeight
        {
            get => _minHeight;
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        public double MinWidth
        {
            get => _minWidth;
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        /// <summary>
        /// Holds the drawing's lists for the selectors and the grid rows; FillGrid replaces its
        /// PointsVSSurfaceCompareColl.
        /// </summary>
        public PointsVSSurfaceCompareCollectionsM Collections
        {
            get => _collections;
            set
            {
                SetProperty(ref _collections, value);
                OnPropertyChanged(nameof(Collections));
            }
        }
        /// <summary>
        /// The current selections. DrawTableCmd_CanExecute replaces a null value with a fresh
        /// instance.
        /// </summary>
        public PointsVSSurfaceCompareSettingsM Settings
        {
            get => _settings;
            set
            {
                SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }
        public bool IsHelpEnabled
        {
            get => _isHelpEnabled;
            set
            {
                SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Rebuilds the grid from the current selections.
        /// </summary>
        public RelayCommand<object> SwapCmd { get; private set; }

        public RelayCommand<object> ExportDataCmd { get; private set; }

        public RelayCommand<object> DrawTableCmd { get; private set; }

        public RelayCommand<object> CancelCmd { get; private set; }

        /// <summary>
        /// Backed by a field so that InitializeCommands can assign the override.
        /// </summary>
        public override RelayCommand<object> HelpCmd
        {
            get => _helpCmd;
            set => _helpCmd = value;
        }

        public override RelayCommand<object> UrlOpenCmd
        {
            get => _urlOpenCmd;
            set => _urlOpenCmd = value;
        }

        #endregion

        private string _title = SD.APP_NAME + " - " + SD.NamePointsVSSurfaceCompare;
        /// <summary>
        /// Replaced by the constructor's argument before the title is built.
        /// </summary>
        private Version _version = new Version(2024, 1, 1);
        private double _height = 440;
        private double _width = 570;
        private double _minHeight = 440;
        private double _minWidth = 570;
        /// <summary>
        /// Replaced in ReadAndApplySettings by the result of GetDefaults.
        /// </summary>
        private PointsVSSurfaceCompareSettingsM _settings = new PointsVSSurfaceCompareSettingsM();

        #region Constructors

        /// <summary>
        /// The order of steps matters: _version must be set before GetDialogTitle reads it, and
        /// _settingsFile before ReadAndApplySettings opens it. Because ReadAndApplySettings already
        /// runs FillGrid, the grid has rows before the dialog is shown.
        /// </summary>
        public PointsVSSurfaceCompareVM(Version version)
        {
            _version = version;
            InitializeCommands();
            _settingsFile = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, SETTINGS_FILE_NAME) ?? "";
            WindowTitle = GetDialogTitle();
            tableSuc = string.Empty;
            tableErr = string.Empty;
            tableWrn = string.Empty;
            ReadAndApplySettings();
            IsHelpEnabled = false;
        }

        #endregion
        #region Private Meth ods'

        private void InitializeCommands()
        {
            SwapCmd = new RelayCommand<object>(SwapCmd_Execute, SwapCmd_CanExecute);
            ExportDataCmd = new RelayCommand<object>(ExportDataCmd_Execute, ExportDataCmd_CanExecute);
            DrawTableCmd = new RelayCommand<object>(DrawTableCmd_Execute, DrawTableCmd_CanExecute);
            CancelCmd = new RelayCommand<object>(CancelCmd_Execute, CancelCmd_CanExecute);
            HelpCmd = new RelayCommand<object>(HelpCmd_Execute, HelpCmd_CanExecute);
        }

        private void SwapCmd_Execute(object obj)
        {
            FillGrid();
        }

        private bool SwapCmd_CanExecute(object obj) => true;

        /// <summary>
        /// With no rows from the last fill, the dialog stays open and nothing is written.
        /// </summary>
        private void ExportDataCmd_Execute(object obj)
        {
            if (_exportLeg <=0)
                return;

            ExportToCsv();
            // The dialog closes with OK even when the user cancelled the file dialog, because
            // ExportToCsv then returns without writing.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Window.Close();
        }

        private bool ExportDataCmd_CanExecute(object obj) => true;

        /// <summary>
        /// This check has a side effect. A null Settings is replaced and linked back to this view
        /// model, and that one evaluation returns false. Only the alignment and the point group are
        /// required, and the target surface may be unset.
        /// </summary>
        private bool DrawTableCmd_CanExecute(object obj)
        {
            if (Settings == null)
            {
                Settings = new PointsVSSurfaceCompareSettingsM();
                Settings._vm = this;
                return false;
            }

            if (Settings.SelectedAlignment == null || Settings.SelectedPointGroup == null)
                return false;

            return true;
        }

        private void DrawTableCmd_Execute(object obj)
        {
            // The dialog is closed first so that the user can pick a point in the drawing.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Window.Close();
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptPointOptions p_pt_opts = new PromptPointOptions(SD.P7);
            PromptPointResult p_pt_res = ed.GetPoint(p_pt_opts);

            if (p_pt_res.Status != PromptStatus.OK)
            {
                // If the pick is cancelled, the same view model is shown again, so its selections
                // and rows are kept.
                _plSrv.ShowPointsVSSurfaceCompare(this);
                return;
            }

            // For example, when only tableSuc holds "A", the title becomes "Report\nA".
            string strData = "Report";
            if (tableSuc != string.Empty)
                strData += "\n" + tableSuc;

            if(tableErr != string.Empty)
                strData += "\n" + tableErr;

            if (tableWrn != string.Empty)
                strData += "\n" + tableWrn;

            Draw3DTable(p_pt_res.Value, strData);

            return;
        }

        private void CancelCmd_Execute(object obj)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }
        private bool CancelCmd_CanExecute(object obj) => true;

        private void HelpCmd_Execute(object obj)
        {
            try
            {
                // The help text is read from an RTF file through _ioSrv, and the window title is
                // built from GetDialogTitle.
                var vmh = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile(SD.HELPCMD_points_vs_surface_compare));
                vmh.Title = $"{ SD.All_Help_Title } { GetDialogTitle() }"; 
                _plSrv.ShowHelpCmd(vmh);
            }
            catch (Exception ex)
            {
                // A missing or unreadable help file is logged and shown as a warning instead of
                // propagating.
                _logSrv.Err($"{ex.Message}\n");
                _dlgSrv.ShowWrn(GetDialogTitle() + SD.Info_HelpFileNotFound, ex.Message ?? "");
            }
        }
        private bool HelpCmd_CanExecute(object obj) => true;

        /// <summary>
        /// DLG_TITLE_END starts with a space, so the result has two spaces before the dash, as in
        /// "T  - Compare ... 1.2.3".
        /// </summary>
        public override string GetDialogTitle() => $"{Title} {DLG_TITLE_END} {Version}";

        /// <summary>
        /// Saved settings are optional, and when the file does not exist GetDefaults works from the
        /// drawing lists alone. Collections has to be loaded before GetDefaults, which takes it as
        /// input. The file is written at the end, so it is created on the first run.
        /// </summary>
        private void ReadAndApplySettings()
        {
            PointsVSSurfaceCompareSettingsM? pointsVSSurfaceCompareSettings = null;
            var path_settings_file = _settingsFile;
            FileInfo settingsFile = new FileInfo(path_settings_file);
            if (settingsFile.Exists)
            {
                pointsVSSurfaceCompareSettings = _ioSrv.Read<PointsVSSurfaceCompareSettingsM>(path_settings_file);
            }

            Collections = _c3dSrv.GetPointsVSSurfaceCompareData();
            if(pointsVSSurfaceCompareSettings != null)
                Settings = PointsVSSurfaceCompareSettingsM.GetDefaults(Collections, pointsVSSurfaceCompareSettings);
            else
                Settings = PointsVSSurfaceCompareSettingsM.GetDefaults(Collections);

            // Gives the settings model a reference back to this view model;
            // DrawTableCmd_CanExecute sets the same link.
            Settings._vm = this;

            FillGrid();
            _ioSrv.Write(Settings, path_settings_file);
        }

        /// <summary>
        /// Saves the in-memory Settings, including an export path updated by ExportToCsv, to the
        /// same file.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, _settingsFile);
        }

        /// <summary>
        /// -999 marks a value that could not be found. A row whose station or surface elevation is
        /// -999 keeps the model's defaults for those properties instead of the marker. For example,
        /// a point at 100.5 on a surface at 100.2 gets a Difference of 0.3.
        /// </summary>
        public void FillGrid()
        {
            try
            {
                double station = -999;
                double offSet = -999;
                double surfaceElevation = -999;
                _exportLeg = 0;

                // GetTransaction_v2 may return a transaction that is already open, and
                // isNewCreated tells whether this call started it.
                using (Transaction? tr = _c3dSrv.GetTransaction_v2(out bool isNewCreated))
                {
                    // A null group gives an empty list. The alignment and surface may also be
                    // null, and then their columns stay unset.
                    PointGroup pg = ReadPointsGroup(Settings.SelectedPointGroup, OpenMode.ForRead);
                    Alignment al = _c3dSrv.ReadAlignment(Settings.SelectedAlignment, OpenMode.ForRead);
                    Surface srf = _c3dSrv.OpenSurface(Settings.SelectedTargetSurface, OpenMode.ForRead);

                    _listColl = new ObservableCollection<PointsVSSurfaceCompareM>();

                    if (pg != null)
                    {
                        // Each point number is resolved to an object through the active document's
                        // CogoPoints, then opened in this transaction.
                        uint[] pointNumbers = pg.GetPointNumbers();
                        var doc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

                        foreach (var pointNumber in pointNumbers)
                        {
                            // A failure on one point is logged and that point is skipped. It is
                            // not added or counted, and the loop goes on.
                            try
                            {
                                ObjectId pointId = doc.CogoPoints.GetPointByPointNumber(pointNumber);
                                CogoPoint? point = tr.GetObject(pointId, OpenMode.ForRead) as CogoPoint;
                                // Reset for each point so that a value from the previous point
                                // cannot carry over.
                                surfaceElevation = -999;
                                if (srf != null)
                                {
                                    try
                                    {
                                        // FindElevationAtXY throws for a location outside the
                                        // surface, and that case becomes -999.
                                        surfaceElevation = srf.FindElevationAtXY(point.Location.X, point.Location.Y);
                                    }
                                    catch (Exception)
                                    {
                                        surfaceElevation = -999;
                                    }
                                    
                                }

                                station = -999;
                                offSet = -999;
                                if (al != null)
                                {
                                    try
                                    {
                                        // Projects the point onto the alignment with a tolerance
                                        // of 0.01. If it throws, for example for a point beyond
                                        // the alignment's ends, the station and offset both become
                                        // -999.
                                        al.StationOffset(point.Easting, point.Northing, 0.01, ref station, ref offSet);
                                    }
                                    catch (Exception)
                                    {
                                        station = -999;
                                        offSet = -999;
                                    }
                                }


                                // Point numbers are unsigned, and they are cast to int for the
                                // model.
                                PointsVSSurfaceCompareM pbs = new PointsVSSurfaceCompareM()
                                {
                                    Number = (int)point.PointNumber,
                                    X = point.Easting,
                                    Y = point.Northing,
                                };
                                if (al != null && station != -999)
                                {
                                    pbs.Station = station;
                                    pbs.Offset = offSet;
                                }

                                pbs.PointElev = point.Elevation;
                                if (srf != null && surfaceElevation != -999)
                                {
                                    pbs.SurfaceElev = surfaceElevation;
                                    // A positive value means the point lies above the surface.
                                    pbs.Difference = point.Elevation - surfaceElevation;
                                }



                                _listColl.Add(pbs);
                                _exportLeg++;
                            }
                            catch (System.Exception ex)
                            {
                                _logSrv.Err($"{SD.Err_openPoint} {ex.Message}");
                            }
                        }

                    }

                    // Only a transaction started here is aborted, since the work only reads; a
                    // transaction taken from elsewhere is left to its owner.
                    if (isNewCreated)
                        tr.Abort();

                    // Assigned even when the group was null, which clears the grid.
                    Collections.PointsVSSurfaceCompareColl = _listColl;
                }

            }
            catch(System.Exception)
            {
                // If something outside the per-point loop throws, the collection is not replaced,
                // so the grid keeps its earlier rows while _exportLeg keeps the count reached so
                // far.
                _logSrv.Err(SD.Err_PointsVSSurface_FeelGrid);
            }
            
        }


        /// <summary>
        /// Return a PointGroup object from point group name
        /// </summary>
        public PointGroup ReadPointsGroup(string Name, OpenMode oMode = OpenMode.ForRead)
        {
            // Returns null when the name has no group or when the lookup throws, for example for
            // an unknown name.
            PointGroup pointGroup = null;
            ObjectId groupId = ObjectId.Null;
            try
            {
                // FillGrid's transaction, handed back here, is left for it to end.
                var tr = _c3dSrv.GetTransaction(out bool isNewCreated, false);
                // When the transaction was not created here, using(null) disposes nothing.
                using (isNewCreated ? tr : null)
                {
                    groupId = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.PointGroups[Name];

                    if (groupId != ObjectId.Null)
                        pointGroup = groupId.GetObject(oMode) as PointGroup;
                    
                    if(isNewCreated)
                        tr.Commit();

                }
            }
            catch (Exception ex)
            {
                _logSrv.Err("ReadPointsGroup" + ex.Message + "\n");
            }
            return pointGroup;
        }

        private void Draw3DTable(Point3d location, string title)
        {
            // Every height and width below is multiplied by the drawing scale; at a scale of 100
            // the row height is 380.
            double scaleTable = _c3dSrv.GetDrawingScale();

            // Set the height and width of the table
            int nCols = 0;
            int nRows = 0;

            System.Windows.Controls.DataGrid dataGrd = (System.Windows.Controls.DataGrid)Window.FindName("ThisDataGrid");
            // The row count comes from the DataTable, and the cell text is read from the grid
            // itself further on.
            System.Data.DataTable dt = ReadAndXtractTable(dataGrd);

            foreach (DataRow dr in dt.Rows)
            {
                nRows++;
            }

            foreach (DataColumn dc in dt.Columns)
            {
                nCols++;
            }

            {   // CREATE TABLE
                // Create an empty table
                Table acTable = new Table();

                acTable.Position = location;

                // Set the table style so the title will appear
                acTable.TableStyle = Application.DocumentManager.MdiActiveDocument.Database.Tablestyle;

                // Set the size of the table
                acTable.SetSize(nRows + 2, nCols);
                                
                // Scale the table rows and
                // the table columns
                acTable.SetRowHeight(3.8 * scaleTable);
                acTable.SetColumnWidth(20 * scaleTable);

                // Set the text height so the title
                // will appear as large as shown
                // in the accompanying illustration
                acTable.Cells[0, 0].TextHeight = 3 * scaleTable;
                acTable.Cells[0, 0].TextString = title;
                acTable.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;

                // Populate the header row and the data rows from the grid

                for (int nCurCol = 0; nCurCol <= dataGrd.Columns.Count - 1; nCurCol++)
                {
                    acTable.Cells[1, nCurCol].TextHeight = 2*scaleTable;
                    // Header text comes from the grid columns, not from the upper-cased DataTable
                    // names.
                    acTable.Cells[1, nCurCol].TextString = dataGrd.Columns[nCurCol].Header.ToString();
                    acTable.Cells[1, nCurCol].Alignment = CellAlignment.MiddleCenter;
                }

                for (int nCurRow = 0; nCurRow <= dataGrd.Items.Count - 1; nCurRow++)
                {
                    for (int nCurCol = 0; nCurCol <= dataGrd.Columns.Count - 1; nCurCol++)
                    {
                        acTable.Cells[nCurRow + 2, nCurCol].TextHeight = 1.9*scaleTable;
                        // GetCellContent yields a TextBlock only for text columns with generated
                        // content; any other cell is written as an empty string.
                        var dd = dataGrd.Columns[nCurCol].GetCellContent(dataGrd.Items[nCurRow]) as System.Windows.Controls.TextBlock;
                        acTable.Cells[nCurRow + 2, nCurCol].TextString = dd?.Text ?? string.Empty;
                        acTable.Cells[nCurRow + 2, nCurCol].Alignment = CellAlignment.MiddleCenter;
                    }
                }

                // Update the table to account
                // for table modifications
                acTable.GenerateLayout();

                // Save the new object to the database
                using (Transaction acTrans = _c3dSrv.GetTransaction_v2(out bool isNewCreated))
                {
                    BlockTable acBlkTbl = _c3dSrv.GetBlockTable(acTrans, OpenMode.ForRead);

                    // Open the Block table record Model space for write
                    BlockTableRecord acBlkTblRec = _c3dSrv.GetBlockTableRec(acTrans, acBlkTbl, OpenMode.ForWrite);

                    // Add the new object to the block table record and the transaction
                    acBlkTblRec.AppendEntity(acTable);
                    acTrans.AddNewlyCreatedDBObject(acTable, true);
                    if (isNewCreated)
                        acTrans.Commit();
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid as a DataTable by copying it to the clipboard as CSV, which replaces
        /// the user's clipboard contents. Fields are split on every comma, with no quote handling.
        /// The final split element is skipped, because the copied text ends with a line break. For
        /// example, "A,B\r\n1,2\r\n" gives columns A and B and one row.
        /// </summary>
        System.Data.DataTable ReadAndXtractTable(System.Windows.Controls.DataGrid dg)
        {
            // Select all the cells in the DataGrid
            dg.SelectAllCells();

            // Set the clipboard copy mode to IncludeHeader
            dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;

            // Execute the copy command on your wpf datagrid.           
            ApplicationCommands.Copy.Execute(null, dg);

            // Deselect all the cells in the DataGrid
            dg.UnselectAllCells();

            // Get the clipboard data as a string.
            String resultat = (String)Clipboard.GetData(System.Windows.DataFormats.CommaSeparatedValue);

            // Split the clipboard data into an array of strings, using newline characters as separators.
            String[] tableau = resultat.Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Get the headers from the first row of the array.
            String[] entetes = tableau[0].Split(new Char[] { ',' });
            int tailletableau = entetes.GetLength(0);

            // Create a DataTable to store the data.
            System.Data.DataTable resultatTableau = new System.Data.DataTable();

            // Add columns to the DataTable using the headers from the first row of the array.
            for (int i = 0; i < tailletableau; i++)
            {
                // Headers are upper-cased. DataTable rejects duplicate column names, so two
                // headers that match after upper-casing would throw.
                resultatTableau.Columns.Add(entetes[i].ToUpper(), typeof(string));
            }

            // Iterate through the rows of the array (excluding the first and last rows) and add the data to the DataTable.
            for (int i = 1; i < tableau.GetLength(0) - 1; i++)
            {
                {
                    entetes = tableau[i].Split(new Char[] { ',' });
                    DataRow dr = resultatTableau.NewRow();
                    for (int j = 0; j < tailletableau; j++)
                    {
                        // A row with fewer fields than there are headers throws here, and a row
                        // with extra fields has them dropped.
                        dr[j] = entetes[j];
                    }
                    resultatTableau.Rows.Add(dr);
                }
            }

            // Return the DataTable.
            return resultatTableau;
        }

        /// <summary>
        /// The save dialog opens at the last export path, and the chosen path is stored in
        /// _settings in memory only. An empty path means the dialog was cancelled, and nothing is
        /// written.
        /// </summary>
        private void ExportToCsv()
        {
            //define the file path for the csv file
            string filePath = _dlgSrv.SaveFileDialogByPath_1(new List<string>()
            {
                $"CSV files (*.csv) |*.csv",
                $"All files (*.*)|*.*"
            }, _settings.ExportDataFilePath, Window);

            if (!string.IsNullOrEmpty(filePath))
            {
                _settings.ExportDataFilePath = filePath;
            }
            else return;

            //get the data from the datagrid
            System.Windows.Controls.DataGrid dg = (System.Windows.Controls.DataGrid)Window.FindName("ThisDataGrid");
            System.Data.DataTable dt = ReadAndXtractTable(dg);

            //export the data to a csv file
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath))
            {
                //write the headers
                int colCount = dt.Columns.Count;
                for (int i = 0; i < colCount; i++)
                {
                    // Writing a DataColumn writes its name, which is the upper-cased grid header.
                    sw.Write(dt.Columns[i]);
                    if (i < colCount - 1)
                    {
                        // Headers and data cells are both joined with SD.SeparatorCSV.
                        sw.Write(SD.SeparatorCSV);
                    }
                }
                sw.Write(sw.NewLine);

                //write the data
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < colCount; i++)
                    {
                        if (!Convert.IsDBNull(dr[i]) && !string.IsNullOrEmpty(dr[i].ToString()))
                        {
                            // Each cell is parsed as a double in the current culture and written
                            // in SD.CSV_Locale. An empty cell, such as a missing station, is
                            // written blank.
                            sw.Write(Convert.ToDouble(dr[i]).ToString(SD.CSV_Locale));
                        }
                        if (i < colCount - 1)
                        {
                            sw.Write(SD.SeparatorCSV);
                        }

                    }
                    sw.Write(sw.NewLine);
                }
            }
        }



        #endregion
    }
}
