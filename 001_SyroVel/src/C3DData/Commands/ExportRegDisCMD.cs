/*
 * Exports selected drawing objects to two comma-separated text files once the user confirms a
 * settings dialog. One file holds single points and the other holds polyline vertices grouped by a
 * numbered run. Execute checks the licence, builds the view model, shows it through the UI service
 * and, on confirmation, hands the view model's settings to Export, which writes the point file,
 * the vertex file or both. Each writer opens the selected objects in one transaction, turns them
 * into fixed-width lines numbered by their running position, and writes the file after the
 * transaction has been disposed. Whatever the outcome, the finally block tries to persist the
 * settings and close the dialog window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using SyroVel.C3DData;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.ExportRegDis;
using System.Runtime.CompilerServices;
using System.Globalization;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace SyroVel.C3DData.Commands
{
    public class ExportRegDisCMD : IC3DCMD
    {
        /// <summary>
        /// Printed in the banner and log lines; it is not read from the assembly.
        /// </summary>
        public Version Version { get; set; } = new Version(2024, 1, 1);
        #region "FIELDS"
        #region "CONSTANTS"
        //messages
        private const string COMMAND_NAME_MSG = "LorriTo Civil3DIL Convert ExportRegDisCMD, version: {0}";
        /// <summary>
        /// Name typed at the AutoCAD prompt; the CommandMethod attribute on Execute binds it.
        /// </summary>
        private const string C3DEXPORT_REGDIS_COMMAND = "ELLERIA_ExportRegDis";
        private const string COMMANDSUCCESS_MSG = "The command was successfully completed";
        private const string COMMANDFAIL_MSG = "Failed to operate the command.";
        private const string START_OF_COMMAND = "start of command: ";
        private const string END_OF_COMMAND = "End of command: ";

        private string C3DEXPORT_APPP;
        #endregion


        #region "CLASS INSTANCES"
        
        /// <summary>
        /// These services are resolved when the command object is constructed, not on each run.
        /// </summary>
        private readonly ILogService _logService = App.GetService<ILogService>();
        private readonly IDataIOService _dataIOService = App.GetService<IDataIOService>();
        private readonly IPLSrv _iplService = App.GetService<IPLSrv>();
        private readonly ILicService _licService = App.GetService<ILicService>();
        private readonly IDialogService _dialogService = App.GetService<IDialogService>();
        private readonly IC3DDataAccess _c3DDataAccess = App.GetService<IC3DDataAccess>();

        /// <summary>
        /// Used only by SaveSettingsAndClose; the save in Execute's finally block goes through the
        /// view model instead.
        /// </summary>
        private readonly string _addConvertExportRegDisModelFilePath = Path.Combine(AppPath.AppDataC3DILDir, "ExportRegDisSettings.data") ?? "";

        /// <summary>
        /// Replaced on each Execute and null until the first run; WriteSettings and Close both
        /// check it before use.
        /// </summary>
        private ExportRegDisVM _exportRegDisVM;
        #endregion

        //editor
        private readonly Autodesk.AutoCAD.EditorInput.Editor _editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;
        
        #endregion

        /// <summary>
        /// Runs when the command object is created, so the banner appears once per instance rather
        /// than on every run; the editor field has already been taken from the document active at
        /// that moment.
        /// </summary>
        public ExportRegDisCMD()
        {
            //editor default info
            _editor.WriteMessage(string.Format(COMMAND_NAME_MSG, Version) + SD.NEW_LINE);
            C3DEXPORT_APPP = SD.APP_NAME + "Reg/Dis";
        }

        #region COMMANDS
        /// <summary>
        /// For a non-static command method AutoCAD creates one instance per document and reuses it,
        /// so fields such as _exportRegDisVM carry over between runs in the same drawing.
        /// </summary>
        [CommandMethod(C3DEXPORT_REGDIS_COMMAND)]
        public void Execute()
        {
            try
            {
                // Returning here still runs the finally block below.
                if (!_licService.CheckLic())
                    return;

                //sumary
                _logService.Inf(START_OF_COMMAND + string.Format(COMMAND_NAME_MSG, Version));

                //commands
                _exportRegDisVM = new ExportRegDisVM(Version);

                // Export runs only when the UI service returns true; otherwise the run goes
                // straight to the finally block.
                if (_iplService.ShowExportRegDis(_exportRegDisVM))
                {
                    // An exception from either writer, including file I/O, goes to the catch below
                    // and skips the success message.
                    Export(_exportRegDisVM.Settings);                 
                    _editor.WriteMessage(COMMANDSUCCESS_MSG);
                }
            }
            catch (System.Exception ex)
            {
                // The exception is reported and not rethrown, so the command ends normally for
                // AutoCAD.
                FailCommand(ex, COMMANDFAIL_MSG);
            }
            finally
            {
                // Settings are saved even after a failed export, but only once the view model
                // exists and not after a cancel.
                WriteSettings();
                _logService.Inf($"{END_OF_COMMAND}{COMMAND_NAME_MSG}{SD.SPACE}{Version}");
                // Closes the dialog window only if the view model still holds one.
                Close();
            }
        }
        /// <summary>
        /// The point file is written before the vertex file, so an exception while creating the
        /// first one means the second is never written.
        /// </summary>
        private void Export(ExportRegDisSettingsM model)
        {
            if(model.IsCreateReg)
            {
                CreateREGFile(model);
            }
            if (model.IsCreateDis)
            {
                CreateDisFile(model);
            }
        }
        /// <summary>
        /// Turns each selected block reference, DB point or COGO point into one numbered line from
        /// its insertion point or location, then writes all lines to PathToReg.
        /// </summary>
        private void CreateREGFile(ExportRegDisSettingsM settingsM)
        {
            //Create Point
            List<string> out_values = new List<string>();

            //Try to open the objects safely within a transaction
            var tr = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);
            // The finally disposes the transaction even when GetObject throws; in that case the
            // output file is not written at all.
            try
            {
                // Output order and numbering follow the order of ElementsColl.
                foreach (SelectedElementItemM elementItem in settingsM.ElementsColl)
                {
                    if(elementItem.IsInUse)
                    {
                        // The elevation filter runs before the object is opened: with IsIgnoreZ
                        // set, an item whose MinElevation is 0 or below is dropped whatever its
                        // type.
                        if (settingsM.IsIgnoreZ && elementItem.MinElevation <= 0)
                            continue;

                        //covert to point3d
                        DBObject acObject = tr.GetObject(elementItem.AcadId, OpenMode.ForRead);

                        // Exact type equality is used, so an object whose class merely derives
                        // from one of these types matches no branch and is skipped, as is any
                        // other type.
                        Type objType = acObject.GetType();
                        if (objType == typeof(BlockReference))
                        {
                            BlockReference block = acObject as BlockReference;

                            if (block == null)
                                continue;

                            double x = block.Position.X;
                            double y = block.Position.Y;
                            double z = block.Position.Z;

                            // The point number is the count of lines already written, so numbering
                            // starts at 0 and has no gaps when items are skipped; the third point
                            // emitted gets 2.
                            string line_out = MakePointLineREG(settingsM.PrecisionSelected, x, y, z, out_values.Count);
                            out_values.Add(line_out);
                        }
                        else if (objType == typeof(DBPoint))
                        {
                            DBPoint point = acObject as DBPoint;
                            if (point == null)
                                continue;

                            double x = point.Position.X;
                            double y = point.Position.Y;
                            double z = point.Position.Z;

                            string line_out = MakePointLineREG(settingsM.PrecisionSelected, x, y, z, out_values.Count);
                            out_values.Add(line_out);
                        }
                        else if (objType == typeof(CogoPoint))
                        {
                            CogoPoint point = acObject as CogoPoint;
                            if (point == null)
                                continue;

                            // COGO points expose Location rather than Position; the coordinates
                            // are used as stored.
                            double x = point.Location.X;
                            double y = point.Location.Y;
                            double z = point.Location.Z;

                            string line_out = MakePointLineREG(settingsM.PrecisionSelected, x, y, z, out_values.Count);
                            out_values.Add(line_out);
                        }
                    }
                }

                //Commit the transaction
                if (isNewTransaction)
                {
                    // Commits only when StartTransaction reports that it opened a new transaction.
                    tr.Commit();
                }
            }
            finally
            {
                //Always safely dispose of the transaction
                tr?.Dispose();
            }

            //Write all lines to a .dat or .txt file
            WriteAllLinesREG(out_values, settingsM.PathToReg);
        }
        /// <summary>
        /// Turns each selected 3D polyline, 2D polyline, lightweight polyline or feature line into
        /// one line per filtered vertex, tagged with a run number, then writes all lines to
        /// PathToDis.
        /// </summary>
        private void CreateDisFile(ExportRegDisSettingsM settingsM)
        {
            //Create Point
            List<string> out_values = new List<string>();

            //Try to open the objects safely within a transaction
            var tr = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);
            try
            {
                // Run number shared across all polyline kinds, counted per polyline that yields at
                // least one vertex.
                int dis = 0;
                string precision = settingsM.PrecisionSelected;
                foreach (SelectedElementItemM elementItem in settingsM.ElementsColl)
                {
                    if (elementItem.IsInUse)
                    {
                        if (settingsM.IsIgnoreZ && elementItem.MinElevation <= 0)
                            continue;

                        //covert to point3d
                        DBObject acObject = tr.GetObject(elementItem.AcadId, OpenMode.ForRead);
                        Type objectType = acObject.GetType();
                        //Polylines
                        if (objectType == typeof(Polyline3d ))
                        {
                            Polyline3d? polyline = acObject as Polyline3d;
                            if (polyline is null)
                                continue;

                            // The vertex list is already thinned of near-duplicates; a polyline
                            // left with no vertices does not consume a run number.
                            Point3dCollection ptsColl = GetPolylineVertices(tr, polyline);
                            if (ptsColl.Count == 0)
                                continue;

                            //increment dis
                            dis++;
                            // Run numbers wrap after 99: the 99th exported polyline gets 99 and
                            // the 100th gets 1, so numbers repeat in long exports.
                            if (dis > 99)
                                dis = 1;

                            foreach (Point3d pt in ptsColl)
                            {
                                // A closed polyline writes its run number negated on every vertex,
                                // so a closed third run gives -3 on each of its lines; no extra
                                // line repeats the first vertex to close the shape.
                                if(polyline.Closed)
                                {
                                    // The point number stays the running line count of the whole
                                    // file, so it keeps increasing across runs.
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, -1 * dis);
                                    out_values.Add(line_out);
                                }
                                else
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, dis);
                                    out_values.Add(line_out);
                                }
                            }
                        }
                        else if (objectType == typeof( Polyline2d))
                        {
                            // Same numbering and sign rule as the 3D branch; only the vertex
                            // reader differs.
                            Polyline2d? polyline = acObject as Polyline2d;
                            if (polyline is null)
                                continue;

                            Point3dCollection ptsColl = Get2DPolylineVertices(tr, polyline);
                            if (ptsColl.Count == 0)
                                continue;

                            //increment dis
                            dis++;
                            if (dis > 99)
                                dis = 1;

                            foreach (Point3d pt in ptsColl)
                            {
                                if (polyline.Closed)
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, -1 * dis);
                                    out_values.Add(line_out);
                                }
                                else
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, dis);
                                    out_values.Add(line_out);
                                }
                            }

                        }
                        else if (objectType == typeof(Polyline))
                        {
                            // Lightweight polylines take their vertices by index through
                            // GetPL2dVertices.
                            Polyline? polyline = acObject as Polyline;
                            if (polyline is null)
                                continue;

                            Point3dCollection ptsColl = GetPL2dVertices(tr, polyline);
                            if (ptsColl.Count == 0)
                                continue;

                            //increment dis
                            dis++;
                            if (dis > 99)
                                dis = 1;

                            foreach (Point3d pt in ptsColl)
                            {
                                if (polyline.Closed)
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, -1 * dis);
                                    out_values.Add(line_out);
                                }
                                else
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, dis);
                                    out_values.Add(line_out);
                                }
                            }
                        }
                        else if (objectType == typeof(FeatureLine))
                        {
                            // Feature lines use the Closed flag of the feature line itself for the
                            // sign of the run number.
                            FeatureLine? polyline = acObject as FeatureLine;
                            if (polyline is null)
                                continue;

                            Point3dCollection ptsColl = GetFLVertices(tr, polyline);
                            if (ptsColl.Count == 0)
                                continue;

                            //increment dis
                            dis++;
                            if (dis > 99)
                                dis = 1;

                            foreach (Point3d pt in ptsColl)
                            {
                                if (polyline.Closed)
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, -1 * dis);
                                    out_values.Add(line_out);
                                }
                                else
                                {
                                    string line_out = MakePointLineDis(precision, pt.X, pt.Y, pt.Z, out_values.Count, dis);
                                    out_values.Add(line_out);
                                }
                            }
                        }
                    }
                }

                // Commit the transaction
                if (isNewTransaction)
                {
                    tr.Commit();
                }
            }
            finally
            {
                // Always safely dispose of the transaction
                tr?.Dispose();
            }

            //Write all lines to a .dat or .txt file
            WriteAllLinesREG(out_values, settingsM.PathToDis);
        }
        /// <summary>
        /// Builds a "number,x,y,z;" line with every field right-aligned to 10 characters.
        /// PrecisionSelected is spliced in after "0.", so "00" gives the pattern {0:0.00}, and x =
        /// 12.3456 prints as "     12.35". InvariantCulture keeps a dot as the decimal mark, so the
        /// commas stay unambiguous field separators.
        /// </summary>
        private string MakePointLineREG(string format, double x, double y, double z, int numHouse)
        {
            string special_format = "{0:0." + format + "}";

            return string.Format("{0},{1},{2},{3};",
                                                FixtoRight(numHouse.ToString(), 10),
                                                FixtoRight(string.Format(CultureInfo.InvariantCulture, special_format, x), 10),
                                                FixtoRight(string.Format(CultureInfo.InvariantCulture, special_format, y), 10),
                                                FixtoRight(string.Format(CultureInfo.InvariantCulture, special_format, z), 10) );
        }
        /// <summary>
        /// Left-pads with spaces to width n. For example, "7" with n = 10 becomes nine spaces
        /// followed by "7".
        /// </summary>
        private string FixtoRight(string str, int n)
        {
            string fix = string.Empty;
            var len = str.Length;

            // A string already n characters or longer is returned unchanged, so a wide value makes
            // its line longer instead of being cut.
            if (len < n)
            {
                var count = n - len;
                string extra = " ";
                for (int i = 0; i < count; i++)
                {
                    fix += extra;
                }
            }

            fix += str;

            return fix;
        }
        /// <summary>
        /// Serves both files; File.WriteAllLines creates or overwrites the file at path and ends
        /// each entry with a line break.
        /// </summary>
        private void WriteAllLinesREG(List<string> values, string path)
        {
            File.WriteAllLines(path, values);
        }
        /// <summary>
        /// Reads each vertex entity of the 3D polyline through ObjectId.GetObject, which relies on
        /// the transaction already open, and then thins the list.
        /// </summary>
        private Point3dCollection GetPolylineVertices(Transaction tr, Polyline3d polyAcad)
        {
            Point3dCollection validPts = new Point3dCollection();

            PolylineVertex3d? v = null;
            var vertices = new Point3dCollection();
            foreach (ObjectId vId in polyAcad)
            {
                v = vId.GetObject(OpenMode.ForRead) as PolylineVertex3d;
                if (v == null)
                    continue;

                Point3d point = v.Position;
                vertices.Add(point);
            }

            // (π, π, π) marks that nothing has been kept yet, so the first vertex is always kept.
            Point3d prev = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d pnt in vertices)
            {
                if (prev.X == Math.PI && prev.Y == Math.PI && prev.Z == Math.PI)
                {
                    prev= pnt;
                    validPts.Add(pnt);
                    continue;
                }
                else
                {
                    double dis = CalculateDistance3d(prev, pnt);
                    // Each distance is measured to the last kept point, not to the previous raw
                    // vertex. From (0,0,0), a vertex at (0.005,0,0) is dropped and one at
                    // (0.02,0,0) is kept, because it lies 0.02 from the kept origin.
                    if (dis >= 0.01)
                    {
                        prev = pnt;
                        validPts.Add(pnt);
                    }
                }
            }
            return validPts;
        }
        /// <summary>
        /// Same read-then-thin steps as the 3D reader, for the Vertex2d entities of a 2D polyline.
        /// </summary>
        private Point3dCollection Get2DPolylineVertices(Transaction tr, Polyline2d polyAcad)
        {
            Point3dCollection validPts = new Point3dCollection();

            Vertex2d? v = null;
            var vertices = new Point3dCollection();
            foreach (ObjectId vId in polyAcad)
            {
                v = vId.GetObject(OpenMode.ForRead) as Vertex2d;
                if (v == null)
                    continue;

                Point3d point = v.Position;
                vertices.Add(point);
            }

            Point3d prev = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d pnt in vertices)
            {
                if (prev.X == Math.PI && prev.Y == Math.PI && prev.Z == Math.PI)
                {
                    prev = pnt;
                    validPts.Add(pnt);
                    continue;
                }
                else
                {
                    double dis = CalculateDistance3d(prev, pnt);
                    if (dis >= 0.01)
                    {
                        prev = pnt;
                        validPts.Add(pnt);
                    }
                }
            }
            return validPts;
        }
        /// <summary>
        /// Takes vertices by index from 0 to NumberOfVertices − 1 through GetPoint3dAt; arc bulges
        /// between vertices are not represented in the output.
        /// </summary>
        private Point3dCollection GetPL2dVertices(Transaction tr, Polyline plAcad)
        {
            Point3dCollection validPts = new Point3dCollection();

            var vertices = new Point3dCollection();
            for (int i = 0; i < plAcad.NumberOfVertices; i++)
            {
                Point3d point = plAcad.GetPoint3dAt(i);
                vertices.Add(point);
            }

            Point3d prev = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d pnt in vertices)
            {
                if (prev.X == Math.PI && prev.Y == Math.PI && prev.Z == Math.PI)
                {
                    prev = pnt;
                    validPts.Add(pnt);
                    continue;
                }
                else
                {
                    double dis = CalculateDistance3d(prev, pnt);
                    if (dis >= 0.01)
                    {
                        prev = pnt;
                        validPts.Add(pnt);
                    }
                }
            }
            return validPts;
        }
        /// <summary>
        /// Applies the same 0.01 thinning to the points returned by the feature line.
        /// </summary>
        private Point3dCollection GetFLVertices(Transaction tr, FeatureLine plAcad)
        {
            Point3dCollection validPts = new Point3dCollection();

            // All points of a feature line are read, both PI points and elevation points.
            Point3dCollection? ptCollection = plAcad.GetPoints(FeatureLinePointType.AllPoints);
            Point3d prev = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d pnt in ptCollection)
            {
                if (prev.X == Math.PI && prev.Y == Math.PI && prev.Z == Math.PI)
                {
                    prev = pnt;
                    validPts.Add(pnt);
                    continue;
                }
                else
                {
                    double dis = CalculateDistance3d(prev, pnt);
                    if (dis >= 0.01)
                    {
                        prev = pnt;
                        validPts.Add(pnt);
                    }
                }
            }
            return validPts;
        }
        /// <summary>
        /// Same layout as MakePointLineREG with a fifth field for the run number, right-aligned to
        /// 5 characters, so -3 prints as "   -3".
        /// </summary>
        private string MakePointLineDis(string format, double x, double y, double z, int numHouse, int numDis)
        {
            string special_format = "{0:0." + format + "}";

            return string.Format("{0},{1},{2},{3},{4};",
                                                FixtoRight(numHouse.ToString(), 10),
                                                FixtoRight(string.Format(CultureInfo.InvariantCulture, special_format, x), 10),
                                                FixtoRight(string.Format(CultureInfo.InvariantCulture, special_format, y), 10),
                                                FixtoRight(string.Format(CultureInfo.InvariantCulture, special_format, z), 10),
                                                FixtoRight(numDis.ToString(), 5));
        }
        /// <summary>
        /// Straight-line distance in 3D; from (0,0,0) to (3,4,0) it gives 5.
        /// </summary>
        private double CalculateDistance3d(Point3d pointA, Point3d pointB)
        {
            double distance = Math.Sqrt(
                Math.Pow(pointA.X - pointB.X, 2) +
                Math.Pow(pointA.Y - pointB.Y, 2) +
                Math.Pow(pointA.Z - pointB.Z, 2)
                );

            return distance;
        }
        private bool CanSearchReplace(object obj) => true;
        /// <summary>
        /// Closes the dialog window; any error is logged with the dialog title instead of being
        /// thrown.
        /// </summary>
        private void SearchReplace(object obj)
        {
            try
            {
                Close();
            }
            catch (System.Exception ex)
            {
                _logService.Err(_exportRegDisVM.GetDialogTitle() + SD.ERR_SPLIT + ex.Message + SD.NEW_LINE);
            }
        }
        private bool CanSaveAndClose(object obj) => true;
        /// <summary>
        /// Writes the view model's settings straight to the settings file through the data IO
        /// service and then closes the window; errors are logged and echoed to the command line,
        /// not rethrown.
        /// </summary>
        private void SaveSettingsAndClose(object obj)
        {
            try
            {
                if (!CanWork())
                    return;

                //Save Settings
                _dataIOService.Write(_exportRegDisVM.Settings, _addConvertExportRegDisModelFilePath);

                Close();
            }
            catch (System.Exception ex)
            {
                _logService.Err("Fail in selecting to save settings" + ": Error: " + ex.Message + SD.NEW_LINE);
                _editor.WriteMessage("Fail in selecting to save settings" + SD.NEW_LINE);
            }
        }
        private bool CanWork() => true;

        private void WriteSettings()
        {
            // Skipped when the command ended before the view model was created, for example when
            // the licence check failed, and after a cancel, which drops the settings.
            if(_exportRegDisVM?.Settings != null)
                _exportRegDisVM.WriteSettings();
        }
        /// <summary>
        /// Logs the exception message, shows an error dialog titled with the command banner and
        /// echoes the title to the command line.
        /// </summary>
        private void FailCommand(System.Exception ex, string errorTitle)
        {
            _logService.Err(errorTitle + SD.SPLIT + ex.Message);
            _dialogService.ShowErr($"{COMMAND_NAME_MSG}{SD.SPACE}{Version}", errorTitle);
            _editor.WriteMessage(errorTitle + SD.NEW_LINE);
        }
        
        private void Close()
        {
            if (_exportRegDisVM == null || _exportRegDisVM.Window == null)
                return;

            _exportRegDisVM.Window.Close();
        }
        #endregion
    }
}
