/*
 * Runs a dialog that exports a Civil 3D TIN surface to text files: its vertices go to a REG file,
 * and its breaklines or triangle edges go to a DIS file. The constructor creates the commands,
 * loads surface data from the drawing, reads the saved settings and copies the stored output paths
 * into Collections. The pick command hides the dialog while the user picks a surface in the
 * drawing, then reopens it. The file commands pair a .reg file with a .dis file of the same name.
 * Execute saves Settings, then writes the points, breaklines and triangles in that order, and
 * closes the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.Common;
using SyroVel.PL.Models.Surface2Dis;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using Autodesk.AutoCAD.Runtime;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Settings holds every user choice and is persisted to _settingsFile. Collections holds what
    /// was read from the drawing, and the dialog shows it.
    /// </summary>
    public class Surface2DisVM : BaseDialogVM, ICommandInfo
    {
        #region Constructor

        /// <summary>
        /// The order of these steps matters. Init must create the commands before the view binds to
        /// them, and _settingsFile must be set before ReadSettings uses it. Collections must be
        /// loaded first, because the default settings are built from it when no settings file
        /// exists yet.
        /// </summary>
        public Surface2DisVM(Version version)
        {
            this.version = version;
            Init();
            _settingsFile = Path.Combine(AppPath.AppDataC3DILDir, SURFACE2DIS_SETTINGS_FILE) ?? "";

            WindowTitle = GetDialogTitle();

            collections = _c3dSrv.GetSurface2DisData();
            ReadSettings();

            // Saved output paths replace the ones Collections came with; an empty saved path
            // leaves the Collections value as it was.
            if (!string.IsNullOrEmpty(Settings.OutputRegFile))
            {
                Collections.CurrRegFullName = Settings.OutputRegFile;
            }
            if (!string.IsNullOrEmpty(Settings.OutputDisFile))
            {
                Collections.CurrDisFullName = Settings.OutputDisFile;
            }

            // Help
            IsHelpEnabled = false;

        }


        #endregion

        #region 属性定义

        /// <summary>
        /// Each bindable property stores its value through SetProperty, so the bound view refreshes
        /// when the value changes.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                SetProperty(ref title, value, nameof(Title));
                OnPropertyChanged(nameof(Title));
            }
        }
        public Version Version
        {
            get => version;
            set
            {
                SetProperty(ref version, value, nameof(Version));
                OnPropertyChanged(nameof(Version));
            }
        }
        /// <summary>
        /// Window size and its lower limits; they start from the field initializers at the end of
        /// the class.
        /// </summary>
        public double Height
        {
            get => height;
            set
            {
                SetProperty(ref height, value, nameof(Height));
                OnPropertyChanged(nameof(Height));
            }
        }
        public double Width
        {
            get => width;
            set
            {
                SetProperty(ref width, value, nameof(Width));
                OnPropertyChanged(nameof(Width));
            }
        }
        public double MinHeight
        {
            get => minHeight;
            set
            {
                SetProperty(ref minHeight, value, nameof(MinHeight));
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        public double MinWidth
        {
            get => minWidth;
            set
            {
                SetProperty(ref minWidth, value, nameof(MinWidth));
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        
        public Surface2DisCollectionsM Collections
        {
            get => collections;
            set
            {
                SetProperty(ref collections, value, nameof(Collections));
                OnPropertyChanged(nameof(Collections));
            }
        }
        public Surface2DisSettingsM Settings
        {
            get => settings;
            set
            {
                SetProperty(ref settings, value, nameof(Settings));
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Progress state bound by the view; of these three, only ProgressBarIsIndeterminate is
        /// changed here, by the execute command.
        /// </summary>
        public double ProgressBarValue
        {
            get => progressBarValue;
            set
            {
                SetProperty(ref progressBarValue, value, nameof(ProgressBarValue));
                OnPropertyChanged(nameof(ProgressBarValue));
            }
        }
        public string ProgressBarText
        {
            get => progressBarText;
            set
            {
                SetProperty(ref progressBarText, value, nameof(ProgressBarText));
                OnPropertyChanged(nameof(ProgressBarText));
            }
        }
        public bool ProgressBarIsIndeterminate
        {
            get => progressBarIsIndeterminate;
            set
            {
                SetProperty(ref progressBarIsIndeterminate, value, nameof(ProgressBarIsIndeterminate));
                OnPropertyChanged(nameof(ProgressBarIsIndeterminate));
            }
        }

        public bool IsHelpEnabled
        {
            get => isHelpEnabled;
            set
            {
                SetProperty(ref isHelpEnabled, value, nameof(IsHelpEnabled));
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }


        #endregion

        #region Command
        /// <summary>
        /// These commands are assigned in Init, which the constructor calls first; each CanExecute
        /// returns true, so none of these commands is ever disabled.
        /// </summary>
        public RelayCommand<object?> SelectSourceSurfaceCmd { get; private set; }
        public RelayCommand OpenRegFileCmd { get; private set; }
        public RelayCommand OpenDisFileCmd { get; private set; }

        public RelayCommand<object?> ExecuteCmd { get; private set; }
        public RelayCommand<object?> CancelCmd { get; private set; }
        public override RelayCommand<object?> HelpCmd { get; set; }
        public override RelayCommand<object?> UrlOpenCmd { get; set; }

        #region Init commands

        private void Init()
        {
            SelectSourceSurfaceCmd = new RelayCommand<object?>(pSelectSourceSurfaceCmd_Execute, pSelectSourceSurfaceCmd_CanExecute);
            OpenRegFileCmd = new RelayCommand(pOpenRegFileCmd_Execute, pOpenRegFileCmd_CanExecute);
            OpenDisFileCmd = new RelayCommand(pOpenDisFileCmd_Execute, pOpenDisFileCmd_CanExecute);

            ExecuteCmd = new RelayCommand<object?>(pExecuteCmd_Execute, pExecuteCmd_CanExecute);
            CancelCmd = new RelayCommand<object?>(pCancelCmd_Execute, pCancelCmd_CanExecute);

            HelpCmd = new RelayCommand<object?>(pHelpCmd_Execute, pHelpCmd_CanExecute);
        }

        /// <summary>
        /// Asks for a REG output path and turns the REG output on. If a matching .dis file already
        /// sits beside the chosen file, that file also becomes the DIS output.
        /// </summary>
        private void pOpenRegFileCmd_Execute()
        {
            // Without a stored REG path the dialog is never shown, so this command only changes an
            // existing path.
            if (Settings == null || string.IsNullOrEmpty(Settings.OutputRegFile))
            {
                return;
            }

            // The dialog opens in the folder of the current path with its file name filled in.
            string newFile = _dlgSrv.SaveFileDialog_1(new List<string> { "reg files (*.reg)|*.reg" },
                Path.GetDirectoryName(Settings.OutputRegFile), Path.GetFileName(Settings.OutputRegFile), Window!);
            if (!string.IsNullOrEmpty(newFile))
            {
                // The extension is added only when there is none, so "site" becomes "site.reg"
                // while "site.txt" is kept as typed.
                if (!Path.HasExtension(newFile))
                {
                    newFile += ".reg";
                }
                Settings.OutputRegFile = newFile;
                if (!Settings.IsRegFile)
                {
                    Settings.IsRegFile = true;
                }


                // Pairing happens only for an existing file. For example, choosing an existing
                // C:\w\site.reg while C:\w\site.dis exists sets OutputDisFile to C:\w\site.dis;
                // the name match ignores case.
                if (File.Exists(newFile))
                {
                    var dirFiles = new FileInfo(newFile).Directory!.GetFiles().Length;
                    foreach (var file in new FileInfo(newFile).Directory!.GetFiles())
                    {
                        var disFile = Path.ChangeExtension(newFile, ".dis");
                        if (string.Equals(file.FullName, disFile, StringComparison.OrdinalIgnoreCase))
                        {
                            Settings.OutputDisFile = disFile;
                            break;
                        }
                    }
                }
            }
            else
            {
                // A cancelled dialog keeps the old path. An empty path already returned above, so
                // the flag is cleared here only when the stored path is whitespace.
                if (string.IsNullOrWhiteSpace(Settings.OutputRegFile))
                {
                    Settings.IsRegFile = false;
                }
            }
        }

        private bool pOpenRegFileCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// This mirrors the REG command for the DIS path. It has no early return, so it also runs
        /// when no DIS path is stored; the dialog then gets null as its folder and name.
        /// </summary>
        private void pOpenDisFileCmd_Execute()
        {
            string newFile = _dlgSrv.SaveFileDialog_1(new List<string> { "dis files (*.dis)|*.dis" },
                Path.GetDirectoryName(Settings.OutputDisFile), Path.GetFileName(Settings.OutputDisFile), Window!);
            if (!string.IsNullOrEmpty(newFile))
            {
                if (!Path.HasExtension(newFile))
                {
                    newFile += ".dis";
                }
                Settings.OutputDisFile = newFile;
                if (!Settings.IsDisFile)
                {
                    Settings.IsDisFile = true;
                }

                // Works in reverse: an existing C:\w\site.dis next to C:\w\site.reg sets
                // OutputRegFile to that file.
                if (File.Exists(newFile))
                {
                    var dirFiles = new FileInfo(newFile).Directory!.GetFiles().Length;
                    foreach (var file in new FileInfo(newFile).Directory!.GetFiles())
                    {
                        var regFile = Path.ChangeExtension(newFile, ".reg");
                        if (string.Equals(file.FullName, regFile, StringComparison.OrdinalIgnoreCase))
                        {
                            Settings.OutputRegFile = regFile;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Settings.OutputDisFile))
                {
                    Settings.IsDisFile = false;
                }
            }
        }

        private bool pOpenDisFileCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Settings are saved before the export, so the user's choices persist even if the export
        /// fails. The export runs on the calling thread, and the window closes after both success
        /// and failure.
        /// </summary>
        private async void pExecuteCmd_Execute(object? p)
        {
            // Nothing is saved or written unless at least one enabled output has a path.
            if (!IsSelectLeastOneFile())
            {
                _dlgSrv.ShowMsg(Title ?? "", NOT_SELECT_LEAST_ONE_FILE);
                return;
            }

            try
            {
                WriteSettings(Settings!);

                // The export runs synchronously between these two lines. If it throws, the flag
                // stays true, but the window closes either way.
                ProgressBarIsIndeterminate = true;
                OnOKBtn();
                ProgressBarIsIndeterminate = false;

                // SurfaceToDis returns normally even after it shows the missing-surface message,
                // and each writer catches and logs its own errors, so those cases also report OK.
                // Abort is set only when an exception gets out, for example from WriteSettings.
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            catch (System.Exception ex)
            {
                DialogResult = System.Windows.Forms.DialogResult.Abort;
                _logSrv.Err(string.Format(ERR_EXECUTE, ex.Message) + VS_CODE);
            }
            Window!.Close();
        }

        private bool pExecuteCmd_CanExecute(object? p)
        {
            return true;
        }

        /// <summary>
        /// Closes the dialog without saving settings or writing any file.
        /// </summary>
        private void pCancelCmd_Execute(object? p)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window!.Close();
        }

        private bool pCancelCmd_CanExecute(object? p)
        {
            return true;
        }

        /// <summary>
        /// Loads the help RTF text for this command by its file name and shows it in a separate
        /// help view. Any failure is logged and shown as a warning instead of being thrown.
        /// </summary>
        private void pHelpCmd_Execute(object? p)
        {
            try
            {
                var text = _ioSrv.GetHelpCmdRtfFile(CMD_NAME);

                HelpCmdVM _helpCmdVM = new HelpCmdVM(text);
                _helpCmdVM.Title = "帮助：" + GetDialogTitle();
                _plSrv.ShowHelpCmd(_helpCmdVM);

            }
            catch (System.Exception ex)
            {
                _logSrv.Err(ex.Message + VS_CODE);
                _dlgSrv.ShowWrn(GetDialogTitle() + " DevExpressHelp 出错了",
                    ex.Message ?? "");
            }
        }

        private bool pHelpCmd_CanExecute(object? p)
        {
            return true;
        }
        #endregion

        #endregion
        public override string GetDialogTitle()
        {
            // Appends the version to the current Title; for a Version of 1.2.0 the suffix is " -
            // Ver 1.2.0".
            return $"{Title} - Ver {Version}";
        }

        #region Methods

        /// <summary>
        /// Returns true when any enabled output also has a path. For example, with points on and no
        /// REG path, triangles on and a DIS path set, the result is true; with all three switches
        /// off, it is false whatever the paths are.
        /// </summary>
        public bool IsSelectLeastOneFile()
        {
            bool result = false;
            // The same switches that drive the writing: points to REG, breaklines or triangles to DIS.
            bool isRegFile = Settings.IsSurfacePointsToRegFile;
            bool isDisFile = Settings.IsAddSurfaceBreaklinesToDisFile || Settings.IsSurfaceTrianglesAsDisFile;
            if (!isRegFile && !isDisFile)
            {
                return result;
            }
            if (isRegFile && !string.IsNullOrEmpty(Settings.OutputRegFile)
                || (isDisFile && !string.IsNullOrEmpty(Settings.OutputDisFile)))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Checks that a surface with a name is chosen, then runs each enabled pass and logs one
        /// summary. Every pass receives the surface name and reopens the surface itself.
        /// </summary>
        private void SurfaceToDis()
        {
            if (Settings.SourceSurface == null)
            {
                _dlgSrv.ShowMsg(title ?? "", CHOOSE_DIS_SURFACE);
                return;
            }
            if (string.IsNullOrEmpty(Settings.SourceSurface.Name))
            {
                _dlgSrv.ShowMsg(title ?? "", CHOOSE_DIS_SURFACE);
                return;
            }

            int numPoints = 0;
            int numBreaklines = 0;
            string strMsg = string.Empty;
            // The precisions are numbers of decimals ("2"), written as fixed-point formats ("F2").
            string coordinatesFormat = "F" + Settings.CoordinatesPrecision;
            string elevationFormat = "F" + Settings.ElevationPrecision;
            // The REG pass always writes its own file and overwrites it, so it never affects the
            // DIS passes.
            if (Settings.IsSurfacePointsToRegFile)
            {
                int numRegPoints = SurfacePoints(Settings.SourceSurface.Name!, Settings.OutputRegFile!, coordinatesFormat,
                    elevationFormat);
                strMsg += $"表面点(Reg)数量：{numRegPoints}\n";
            }
            if (Settings.IsAddSurfaceBreaklinesToDisFile)
            {
                bool append = false;
                if (numPoints > 0)
                {
                    append = true;
                }
                numBreaklines = SurfaceBreakLines(Settings.SourceSurface.Name!, Settings.OutputDisFile!, coordinatesFormat,
                    elevationFormat, append);
                strMsg += $"表面破断线(Dis)数量：{numBreaklines}\n";
            }
            // Triangle edges are appended when the breakline pass wrote anything, so both can
            // share one DIS file. For example, 4 breaklines written means append is true and the
            // edges follow them; 0 breaklines means the file is overwritten.
            if (Settings.IsSurfaceTrianglesAsDisFile)
            {
                bool append = false;
                if (numBreaklines > 0)
                {
                    append = true;
                }
                numPoints = SurfaceTriangles(Settings.SourceSurface.Name!, Settings.OutputDisFile!, coordinatesFormat,
                    elevationFormat, append);
                strMsg += $"曲面三角(Dis)数量：{numPoints}\n";
            }


            // The summary has one line for each pass that ran; it is empty when no switch is on.
            _logSrv.Inf(strMsg);
        }

        /// <summary>
        /// Saves the whole settings model to the fixed settings file. It is called before each
        /// export and when the defaults are first created.
        /// </summary>
        public void WriteSettings(Surface2DisSettingsM surface2DisM)
        {
            // write
            _ioSrv.Write(surface2DisM, _settingsFile);
        }

        #endregion

        #region Funcs

        /// <summary>
        /// Writes one line per surface vertex to the REG file and returns how many lines were
        /// written. On failure the error is logged and the count written so far is returned.
        /// </summary>
        private int SurfacePoints(string SurfName, string regFile, string coordinatesPrecision,
            string elevationPrecision)
        {
            int pointIndex = 0; //== Total points written to file

            try
            {
                // The writer is opened before the surface, so an existing file is already emptied
                // even if opening the surface fails afterwards.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(regFile))
                {
                    TinSurface surface = (TinSurface)_c3dSrv.OpenSurface(SurfName, OpenMode.ForWrite);
                    // Points are numbered from 1 in vertex order, and the last number equals the
                    // returned count.
                    foreach (var vertex in surface.Vertices.ToList())
                    {
                        pointIndex = pointIndex + 1;
                        // Line fields: the point number formatted with "0" at width 6, then X and
                        // Y in the coordinate format at width 10, then Z in the elevation format.
                        string outLine = $" {Precisionstring(6, "0", pointIndex)}" +
                        $" {Precisionstring(10, coordinatesPrecision, vertex.Location.X, vertex.Location.Y)}" +
                        $"{Precisionstring(10, elevationPrecision, vertex.Location.Z)}";

                        file.WriteLine(outLine);

                    }
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"Error while tiangling surface to Reg file: {ex.Message}" + VS_CODE);
            }

            return pointIndex;
        }

        /// <summary>
        /// Writes every breakline vertex to the DIS file, grouped by breakline, and returns the
        /// number of breaklines, not vertices. Errors are logged, and the count so far is returned.
        /// </summary>
        private int SurfaceBreakLines(string SurfName, string disFile, string coordinatesPrecision,
            string elevationPrecision, bool append)
        {
            int w = 0; //== Total breaklines written to file
            int g = 1; //== Breaklines group number. Max 100, then start count again.

            try
            {
                TinSurface surface = (TinSurface)_c3dSrv.OpenSurface(SurfName, OpenMode.ForWrite);
                // With no breakline definitions it returns before the writer is created, so an
                // existing DIS file is left untouched.
                if (surface.BreaklinesDefinition.Count == 0)
                {
                    return 0;
                }

                // The writer has no append flag, so the file is created or overwritten.
                using (StreamWriter file = new StreamWriter(disFile))
                {
                    for (int i = 0; i < surface.BreaklinesDefinition.Count; i++)
                    {
                        SurfaceOperationAddBreakline surfBreakLineDef = surface.BreaklinesDefinition[i];
                        // Each breakline in a definition becomes one group; all its vertex lines
                        // carry the same group number after X, Y and Z.
                        for (int j = 0; j < surfBreakLineDef.Count; j++)
                        {
                            SurfaceBreakline surfBreakLine = surfBreakLineDef[j];
                            for (int k = 0; k < surfBreakLine.Vertices.Count; k++)
                            {
                                var pt = surfBreakLine.Vertices[k];
                                string outLine = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, pt.X, pt.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, pt.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";
                                file.WriteLine(outLine);
                            }
                            // Group numbers cycle through 1 to 99: the 99th breakline gets 99,
                            // then g reaches 100 and the next breakline gets 1 again.
                            g = g + 1;
                            if (g >= 100)
                            {
                                g = 1;
                            }
                            w = w + 1;
                        }
                    }
                }


            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"Error while tiangling surface to Dis file: {ex.Message}" + VS_CODE);
            }

            return w;

        }

        /// <summary>
        /// Writes each distinct triangle edge as two vertex lines that share a group number, and
        /// returns the number of edges written. Errors are logged, and the count so far is
        /// returned.
        /// </summary>
        private int SurfaceTriangles(string SurfName, string disFile, string coordinatesPrecision,
            string elevationPrecision, bool append)
        {
            List<int> writtenPoints = new List<int>();
            int numVertex = 0; //== Total points written to file

            try
            {
                // With append true the lines follow the breaklines already in the file; otherwise
                // the file is overwritten.
                using (StreamWriter file = new StreamWriter(disFile, append))
                {
                    TinSurface surface = (TinSurface)_c3dSrv.OpenSurface(SurfName, OpenMode.ForRead);

                    // The edge key is read through reflection from a non-public property of the
                    // edge type, and it is cast to int when used.
                    PropertyInfo pi = typeof(Autodesk.Civil.DatabaseServices.TinSurfaceEdge).GetProperty("ATTP_Edge",
                        BindingFlags.NonPublic | BindingFlags.Instance);

                    //~ https://help.autodesk.com/view/OARX/2024/CHS/?guid=OArxDotNetRef_Autodesk_Civil_DatabaseServices_TinSurfaceTriangleCollection_html
                    Autodesk.Civil.DatabaseServices.TinSurfaceTriangleCollection collection = surface.GetTriangles(false);

                    // Group numbers cycle through 1 to 99, the same way as in SurfaceBreakLines.
                    int g = 1;
                    foreach (Autodesk.Civil.DatabaseServices.TinSurfaceTriangle item in collection)
                    {
                        // A key that is already in the list means a neighbouring triangle has
                        // written this edge, so it is skipped. Two triangles sharing one edge
                        // therefore give 5 edges, not 6. The list search is linear.
                        int edgeHashCode = (int)pi.GetValue(item.Edge1, null);

                        // if SourceArr.indexOf(SourceArr[k]) != k 设计思路哈哈
                        if (writtenPoints.IndexOf(edgeHashCode) < 0)
                        {
                            writtenPoints.Add(edgeHashCode);

                            // Both endpoints get the same group number, so the pair reads as one
                            // two-point line.
                            Point3d p1 = item.Edge1.Vertex1.Location;
                            Point3d p2 = item.Edge1.Vertex2.Location;

                            string outLine1 = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, p1.X, p1.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, p1.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";
                            string outLine2 = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, p2.X, p2.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, p2.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";

                            file.WriteLine(outLine1);
                            file.WriteLine(outLine2);

                            g = g + 1;
                            if (g >= 100)
                            {
                                g = 1;
                            }
                            // Counts edges; each edge adds two lines to the file.
                            numVertex = numVertex + 1;
                        }

                        // The same check and output for the second edge of the triangle.
                        edgeHashCode = (int)pi.GetValue(item.Edge2, null);

                        if (writtenPoints.IndexOf(edgeHashCode) < 0)
                        {
                            writtenPoints.Add(edgeHashCode);

                            Point3d p1 = item.Edge2.Vertex1.Location;
                            Point3d p2 = item.Edge2.Vertex2.Location;

                            string outLine1 = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, p1.X, p1.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, p1.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";
                            string outLine2 = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, p2.X, p2.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, p2.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";

                            file.WriteLine(outLine1);
                            file.WriteLine(outLine2);

                            g = g + 1;
                            if (g >= 100)
                            {
                                g = 1;
                            }
                            numVertex = numVertex + 1;
                        }

                        // The same check and output for the third edge.
                        edgeHashCode = (int)pi.GetValue(item.Edge3, null);

                        if (writtenPoints.IndexOf(edgeHashCode) < 0)
                        {
                            writtenPoints.Add(edgeHashCode);

                            Point3d p1 = item.Edge3.Vertex1.Location;
                            Point3d p2 = item.Edge3.Vertex2.Location;

                            string outLine1 = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, p1.X, p1.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, p1.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";
                            string outLine2 = "2 " +
                                    $"{Precisionstring(10, coordinatesPrecision, p2.X, p2.Y)}" +
                                    $"{Precisionstring(10, elevationPrecision, p2.Z)}" +
                                    $"{Precisionstring(3, "0", g)}";

                            file.WriteLine(outLine1);
                            file.WriteLine(outLine2);

                            g = g + 1;
                            if (g >= 100)
                            {
                                g = 1;
                            }
                            numVertex = numVertex + 1;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"Error while tiangling surface to Reg file: {ex.Message}" + VS_CODE);
            }

            return numVertex;

        }

        #endregion

        #region Surface2Dis events
        /// <summary>
        /// Lets the user pick a drawing object that belongs to a surface, then reopens the dialog.
        /// Both a surface name and a DIS path must already be set before the pick starts.
        /// </summary>
        private void pSelectSourceSurfaceCmd_Execute(object? p)
        {
            if (string.IsNullOrEmpty(Settings.SourceSurface?.Name))
            {
                _dlgSrv.ShowErr(Title, CHOOSE_DIS_SURFACE);
                return;
            }
            if (string.IsNullOrEmpty(Settings.OutputDisFile) || string.IsNullOrEmpty(Settings.OutputDisFile))
            {
                _dlgSrv.ShowErr(Title, PLEASE_OUTPUT_FILE);
                return;
            }

            Settings.OutputRegFile = Settings.OutputRegFile;
            Settings.OutputDisFile = Settings.OutputDisFile;

            try
            {
                // The dialog closes first so the user can pick in the drawing. It is reopened
                // through ShowSurface2Dis both after a cancelled prompt and after a pick.
                Window!.Close();
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                PromptEntityOptions pOptions = new PromptEntityOptions("选择属于表面的实体：");
                PromptEntityResult per = ed.GetEntity(pOptions);
                if (per.Status != PromptStatus.OK)
                {
                    _plSrv.ShowSurface2Dis(this); // reopen 
                    return;
                }
                ObjectId id = per.ObjectId;

                // The breakline switch is cleared first and set again only when the pick is a
                // surface. If the object is not a surface, breaklines stay off and SourceSurface
                // keeps its old value.
                Settings.IsAddSurfaceBreaklinesToDisFile = false;

                // Open the selected object for read
                Transaction tr = _c3dSrv.StartTransaction(out bool isNewTransaction, false);
                // The using block disposes the transaction once the surface name has been read.
                using (tr)
                {
                    Autodesk.Civil.DatabaseServices.Surface surface = tr.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;

                    if (surface != null)
                    {
                        // Only the surface name is kept; every later pass reopens the surface by
                        // that name.
                        Settings.SourceSurface = new SurfaceM(surface.Name);
                        Settings.IsAddSurfaceBreaklinesToDisFile = true;

                    }
                }
                _plSrv.ShowSurface2Dis(this); // reopen 
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"Error while tiangling surface to Dis file: {ex.Message}" + VS_CODE);
            }
        }

        private bool pSelectSourceSurfaceCmd_CanExecute(object? p)
        {
            return true;
        }

        /// <summary>
        /// Runs the export; pExecuteCmd_Execute calls it after the settings are saved.
        /// </summary>
        private void OnOKBtn()
        {
            SurfaceToDis();
        }

        /// <summary>
        /// Loads the saved settings, or builds defaults from Collections when no settings file
        /// exists yet.
        /// </summary>
        private void ReadSettings()
        {
            if (new FileInfo(_settingsFile).Exists)
            {
                Settings = _ioSrv.Read<Surface2DisSettingsM>(_settingsFile);
            }
            else
            {
                // The defaults are written at once, so the next dialog finds a settings file.
                Settings = Surface2DisSettingsM.GetDefaults(Collections);
                WriteSettings(Settings);
            }

            Settings!.SetAutomaticOpen();
        }


        #endregion

        #region Variables

        /// <summary>
        /// Messages and names used by this dialog. VS_CODE is appended to each logged error to tag
        /// this class.
        /// </summary>
        private const string DIALOG_TITLE = " - Surface To DIS File";
        private const string SURFACE2DIS_SETTINGS_FILE = "Surface2DisSettings.data";
        private const string ERR_SURFACE_CHANGED = "Error while handling surface changed event: {0}";
        private const string ERR_SURFACE_TO_DIS = "Error while tiangling surface to Dis file: {0}";
        private const string ERR_SURFACE_TO_REG = "Error while tiangling surface to Reg file: {0}";
        private const string ERR_EXECUTE = "Failed to execute surface to Dis: {0}";
        private const string CHOOSE_DIS_SURFACE = "Please select source surface";
        private const string PLEASE_OUTPUT_FILE = "Please select both dis and reg files";
        private const string SELECT_GRID_SURFACE = "Select GRID Volume Surface First!";
        private const string NOT_SELECT_LEAST_ONE_FILE = "Must select at least one file!";
        private const string CMD_NAME = "Surface2Dis.rtf";
        private const string VS_CODE = " [Surface2DisVM]";

        /// <summary>
        /// The initial title that Title returns and GetDialogTitle builds on.
        /// </summary>
        private string title = SD.APP_NAME + DIALOG_TITLE;
        private Version version;
        private double height = 570;
        private double width = 800;

        private double minHeight = 570;
        private double minWidth = 600;
        /// <summary>
        /// Filled from the drawing in the constructor before the settings are read.
        /// </summary>
        private Surface2DisCollectionsM collections;

        /// <summary>
        /// Set once in the constructor under the application data folder, and used by ReadSettings
        /// and WriteSettings.
        /// </summary>
        private readonly string _settingsFile;
        /// <summary>
        /// Replaced as a whole by ReadSettings; every command reads and writes this object.
        /// </summary>
        private Surface2DisSettingsM settings;

        private double progressBarValue = 0;
        private string progressBarText = "";
        private bool progressBarIsIndeterminate = false;

        // Help
        private bool isHelpEnabled = false;
        #endregion
    }
}
