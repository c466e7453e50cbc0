/*
 * Reads fixed-width displacement and registration text files and turns their coordinates into
 * drawing objects in the active Civil 3D document. A view model supplies the file paths, the
 * chosen kind of output and the target layer. The import entry points call DisToObjects and
 * RegToObjects, which read each line, log and count malformed ones, gather points and hand them to
 * one of the object-creating helpers. Displacement lines are grouped into runs sharing a short
 * code so that each run becomes its own polyline, feature line or set of points, while
 * registration lines all form one set of points. Each helper opens its own transaction through the
 * data-access service and commits only when that service reports it should.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.ExportSurface;
using SyroVel.PL.Models.ImportDisReg;
using SyroVel.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using CivilApp = Autodesk.Civil.ApplicationServices.CivilApplication;
using CivilDb = Autodesk.Civil.DatabaseServices;

namespace SyroVel.C3DData.BL
{
    /// <summary>
    /// Counts of rejected lines flow back from the per-file imports into WrongFormattedLines.
    /// ParseDisFile and ParseRegFile read the same formats into point collections without touching
    /// the drawing.
    /// </summary>
    public class ImportDisRegBL
    {
        /// <summary>
        /// Code given to a displacement line too short to carry one, and the starting "previous
        /// code" of a parse, so grouping begins fresh at the first line.
        /// </summary>
        private const string DEFAULT_CODE = "zzzz";
        private const string ERROR_MESSAGE = "Failed while Importing Dis And Reg data: {0}";
        /// <summary>
        /// Formatted with the file path and the whole rejected line, and logged once for each
        /// rejected line.
        /// </summary>
        private const string LINE_ERROR = "Error in file {0}, faulty line: {1}";

        /// <summary>
        /// Source of every setting used by the imports and the target of the progress text.
        /// </summary>
        private PL.ViewModels.ImportDisRegVM _vm;

        /// <summary>
        /// allLinesCount adds up the line totals counted by SetImportDisData and SetImportRegData
        /// and is not reset, so on a reused instance the progress text keeps growing.
        /// </summary>
        private int currCount, allLinesCount;

        /// <summary>
        /// Running total of rejected lines over every import made through this instance.
        /// </summary>
        public int WrongFormattedLines { get; set; }
        /// <summary>
        /// Both services are resolved from the application container when the instance is built,
        /// before any import runs.
        /// </summary>
        private readonly IC3DDataAccess _c3dSrv = App.GetService<IC3DDataAccess>();
        private readonly ILogService _logSrv = App.GetService<ILogService>();
        public ImportDisRegBL(PL.ViewModels.ImportDisRegVM vm)
        {
            _vm = vm;
        }

        #region public methods
        /// <summary>
        /// Imports the displacement file and then the registration file, on the calling thread,
        /// in that order. It returns the running total of faulty lines, which is never reset, so
        /// repeated calls on the same instance keep adding to it.
        /// </summary>
        public async Task<int> SetImportDisRegData()
        {
            if (_vm.Settings.IsDisFile)
            {
                // Unlike SetImportDisData, nothing here catches an exception from the import, so a
                // failure reaches the caller and the registration file is then not imported.
                WrongFormattedLines += DisToObjects(_vm.Settings.DisFilePath, _vm.Settings.ImportDISFileOption, _vm.Settings.DisLayer);
            }

            if (_vm.Settings.IsRegFile)
            {
                WrongFormattedLines += RegToObjects(_vm.Settings.RegFilePath, _vm.Settings.ImportREGFileOption, _vm.Settings.RegLayer);
            }
            return WrongFormattedLines;
        }

        /// <summary>
        /// Counts the lines of the selected files for the progress text, then runs the displacement
        /// import; any exception becomes a false result, and the faulty-line count is added only
        /// when the import returns normally.
        /// </summary>
        public async Task<bool> SetImportDisData()
        {
            var settings = _vm.Settings;
            if (settings.IsDisFile)
                allLinesCount += System.IO.File.ReadAllLines(settings.DisFilePath).Length;
            if (settings.IsRegFile)
                allLinesCount += System.IO.File.ReadAllLines(settings.RegFilePath).Length;

            // For example, a 120-line displacement file and an 80-line registration file give "200
            // records 0" on a first call.
            _vm.ProgressBarText = $"{allLinesCount} records {currCount}";

            bool returnValue = true;
            try
            {
                WrongFormattedLines += DisToObjects(settings.DisFilePath, settings.ImportDISFileOption, settings.DisLayer);
            }
            catch (Exception)
            {
                // Objects made for groups handled before the failure are not removed here, since
                // each helper deals with its own transaction.
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Same pattern as SetImportDisData, but the import step is the registration file.
        /// </summary>
        public async Task<bool> SetImportRegData()
        {
            var settings = _vm.Settings;

            // Only the selected files are read to count lines, as in SetImportDisData.
            if (settings.IsDisFile)
                allLinesCount += System.IO.File.ReadAllLines(settings.DisFilePath).Count();
            if (settings.IsRegFile)
                allLinesCount += System.IO.File.ReadAllLines(settings.RegFilePath).Count();
            _vm.ProgressBarText = $"{allLinesCount} records {currCount}";

            bool returnValue = true;
            try
            {
                // Like the displacement path, a thrown exception yields false and the faulty lines
                // of this run are then not added.
                WrongFormattedLines += RegToObjects(settings.RegFilePath, settings.ImportREGFileOption, settings.RegLayer);
            }
            catch (Exception)
            {
                returnValue = false;
            }

            return returnValue;
        }
        /// <summary>
        /// Returns only the first point of each run of consecutive lines sharing a code, without
        /// creating objects; the error count comes back through the out parameter.
        /// </summary>
        public Point3dCollection ParseDisFile(string disFilePath, out int numOfDisErrors)
        {
            Point3dCollection poiC = new Point3dCollection();
            string prevCode = DEFAULT_CODE;
            numOfDisErrors = 0;
            string[] lines = System.IO.File.ReadAllLines(disFilePath);
            foreach (string line in lines)
            {
                // Fields are zero-based columns 11–20 (X), 21–30 (Y) and 31–40 (Z), parsed with
                // the current culture; blank lines are shorter than 41 characters, so here they
                // are counted as errors.
                if (line.Length < 41 ||
                    (!double.TryParse(line.Substring(11, 10).Trim(), out double xDis))
                    || (!double.TryParse(line.Substring(21, 10).Trim(), out double yDis))
                    || (!double.TryParse(line.Substring(31, 10).Trim(), out double zDis)))
                {
                    _logSrv.Err(string.Format(LINE_ERROR, disFilePath, line) + Environment.NewLine);
                    numOfDisErrors++;
                    continue;
                }
                var currCode = DEFAULT_CODE;

                // The code is the three characters from column 41, read only when the line has at
                // least 44 characters.
                if (line.Length > 43)
                {
                    currCode = line.Substring(41, 3).Trim();
                }
                // Because prevCode starts as DEFAULT_CODE, a first line with no code is not added:
                // with codes "zzzz", "A", "A", "B", only the second and fourth lines give points.
                if (currCode != prevCode)
                {
                    prevCode = currCode;
                    poiC.Add(new Point3d(xDis, yDis, zDis));
                }
            }
            return poiC;
        }

        /// <summary>
        /// Keeps every well-formed line whose measure type is 0 and returns those points, again
        /// without creating objects.
        /// </summary>
        public Point3dCollection ParseRegFile(string regFilePath, out int numOfRegErrors)
        {
            Point3dCollection poiC = new Point3dCollection();
            numOfRegErrors = 0;
            string[] lines = System.IO.File.ReadAllLines(regFilePath);
            foreach (string line in lines)
            {
                if (line.Length < 41 ||
                    (!double.TryParse(line.Substring(11, 10).Trim(), out double xReg))
                    || (!double.TryParse(line.Substring(21, 10).Trim(), out double yReg))
                    || (!double.TryParse(line.Substring(31, 10).Trim(), out double zReg)))
                {
                    _logSrv.Err(string.Format(LINE_ERROR, regFilePath, line) + Environment.NewLine);
                    numOfRegErrors++;
                    continue;
                }
                // The type is read from characters 1–2; if it fails to parse, measureType stays 0,
                // so a blank or non-numeric type still keeps the point.
                int.TryParse(line.Substring(1, 2).Trim(), out int measureType);
                if (measureType == 0)
                {
                    poiC.Add(new Point3d(xReg, yReg, zReg));
                }
            }
            return poiC;
        }
        #endregion
        #region private methods
        /// <summary>
        /// Builds groups of consecutive lines sharing a two-character code and turns each finished
        /// group into objects of the chosen kind. For example, codes 01, 01, 02, 02, 02 give one
        /// group of two points and one of three. The number of rejected lines is returned.
        /// </summary>
        private int DisToObjects(string disFilePath, ImportDisFileOption importDISFileOption, LayerM disLayer)
        {
            Point3dCollection poiC = new Point3dCollection();
            string prevCode = DEFAULT_CODE;
            int numOfDisErrors = 0;
            // disLayer is dereferenced here, so callers must pass a non-null layer model; an empty
            // name skips layer creation.
            if (!string.IsNullOrEmpty(disLayer.Name))
            {
                _c3dSrv.CreateLayer(disLayer.Name);
            }

            try
            {

                string[] lines = System.IO.File.ReadAllLines(disFilePath);
                foreach (string line in lines)
                {
                    //if there are blank lines in the file continue to next line
                    if (string.IsNullOrEmpty(line)) continue;
                    // A line is rejected when it is shorter than 41 characters or when any of the
                    // three fixed-width 10-character fields (columns 11, 21 and 31) fails to parse
                    // as a number. Rejected lines are logged and counted, and the import carries
                    // on with the next line.
                    if (line.Length < 41 ||
                    (!double.TryParse(line.Substring(11, 10).Trim(), out double xDis))
                    || (!double.TryParse(line.Substring(21, 10).Trim(), out double yDis))
                    || (!double.TryParse(line.Substring(31, 10).Trim(), out double zDis)))
                    {
                        _logSrv.Err(string.Format(LINE_ERROR, disFilePath, line));
                        numOfDisErrors++;
                        continue;
                    }
                    var currCode = DEFAULT_CODE;
                    // The code is the two characters from column 41 when the line has at least 43
                    // characters; shorter valid lines share the DEFAULT_CODE group.
                    if (line.Length > 42) currCode = line.Substring(41, 2).Trim();
                    // A code change closes the current group before the new line's point is added.
                    if (currCode != prevCode)
                    {
                        // On the first valid line the collection is still empty, so nothing is
                        // created.
                        if (poiC.Count > 0)
                        {
                            switch (importDISFileOption)
                            {
                                case ImportDisFileOption.ImportAs3DPolyline:
                                    // A one-point group makes no polyline, while the point options
                                    // below still create a point for it.
                                    if (poiC.Count > 1) CreatePolylineFromPoints(poiC, cLayer: disLayer);
                                    break;
                                case ImportDisFileOption.ImportAs2DPolyline:
                                    if (poiC.Count > 1) CreatePolyline2DFromPoints(poiC, false, disLayer);
                                    break;
                                case ImportDisFileOption.ImportAsFeatureLine:
                                    // The feature-line helper checks the point count itself.
                                    _CreateFeatureLineFromPoints(poiC, disLayer);
                                    break;
                                case ImportDisFileOption.ImportAsAutoCADPointObjects:
                                    CreatePointsByPointsCollection(poiC, disLayer);
                                    break;
                                case ImportDisFileOption.ImportAsCivil3DPointObjects:
                                    C3DPointsFromPointsCollection(poiC, disLayer);
                                    break;
                                default:
                                    break;
                            }
                        }
                        // A fresh collection starts the next group, leaving the one just passed to
                        // the helper as it was.
                        poiC = new Point3dCollection();
                    }
                    prevCode = currCode;
                    poiC.Add(new Point3d(xDis, yDis, zDis));

                }
                //make polyline from last bunch points
                if (poiC.Count > 0)
                {
                    // The same dispatch as inside the loop, needed because the final group is
                    // never followed by a code change.
                    switch (importDISFileOption)
                    {
                        case ImportDisFileOption.ImportAs3DPolyline:
                            if (poiC.Count > 1) CreatePolylineFromPoints(poiC, cLayer: disLayer);
                            break;
                        case ImportDisFileOption.ImportAs2DPolyline:
                            if (poiC.Count > 1) CreatePolyline2DFromPoints(poiC, false, disLayer);
                            break;
                        case ImportDisFileOption.ImportAsFeatureLine:
                            _CreateFeatureLineFromPoints(poiC, disLayer);
                            break;
                        case ImportDisFileOption.ImportAsAutoCADPointObjects:
                            CreatePointsByPointsCollection(poiC, disLayer);
                            break;
                        case ImportDisFileOption.ImportAsCivil3DPointObjects:
                            C3DPointsFromPointsCollection(poiC, disLayer);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, then rethrown as a new exception carrying only the message
                // text.
                _logSrv.Err(string.Format("Failed while importing displacemnt file") + ex.Message);
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }
            return numOfDisErrors;
        }

        /// <summary>
        /// Reads the whole registration file inside one transaction from GetTransaction_v2 and
        /// collects all parsed points into a single collection with no grouping and no measure-type
        /// filter. Only the two point options create anything; any other option leaves the drawing
        /// unchanged.
        /// </summary>
        private int RegToObjects(string regFilePath, ImportRegFileOption importREGFileOption, LayerM regLayer)
        {

            int numOfRegErrors = 0;
            if (!string.IsNullOrEmpty(regLayer.Name))
            {
                _c3dSrv.CreateLayer(regLayer.Name);
            }
            Point3dCollection poiC = new Point3dCollection();
            try
            {
                using (Transaction tr = _c3dSrv.GetTransaction_v2(out bool doCommit))
                {
                    string[] lines = System.IO.File.ReadAllLines(regFilePath);
                    foreach (string line in lines)
                    {
                        if (string.IsNullOrEmpty(line)) continue;

                        double xReg = 0, yReg = 0, zReg = 0;
                        try
                        {
                            // The return value is not read; a line counts as faulty only when this
                            // call throws.
                            _c3dSrv.TryParsRegImport(line, out xReg, out yReg, out zReg);
                        }
                        catch (Exception)
                        {
                            _logSrv.Err(string.Format(LINE_ERROR, regFilePath, line));
                            numOfRegErrors++;
                            continue;
                        }
                        poiC.Add(new Point3d(xReg, yReg, zReg));
                    }
                    if (poiC.Count > 0)
                    {
                       switch (importREGFileOption)
                        {
                            case ImportRegFileOption.ImportAsAutoCADPointObjects:
                                CreatePointsByPointsCollection(poiC, regLayer);
                                break;
                            case ImportRegFileOption.ImportAsCivil3DPointObjects:
                                C3DPointsFromPointsCollection(poiC, regLayer);
                                break;
                        } 
                    }
                    // The outer transaction is committed only when the service asked for it;
                    // otherwise the commit is left to the caller.
                    if (doCommit) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }

            return numOfRegErrors;
        }

        /// <summary>
        /// Ensures the layer exists, then adds one 2D polyline through the points with elevation 0,
        /// zero widths and no bulges.
        /// </summary>
        private void CreatePolyline2DFromPoints(Point3dCollection points, bool Closed, LayerM cLayer = null, bool Spline = false)
        {
            try
            {
                if (cLayer != null)
                {
                    // A layer named "area" in any letter case gets colour index 1, and others get
                    // 7; if CreateLayer fails it returns null, and the polyline then keeps the
                    // default layer.
                    cLayer = string.Equals(cLayer.Name, "area", StringComparison.OrdinalIgnoreCase)
                                        ? CreateLayer(cLayer, 1)    //create a red layer when cad,areas in layer
                                        : CreateLayer(cLayer);
                }
                ObjectId polyId = ObjectId.Null;
                using (Transaction tr = _c3dSrv.StartTransaction(out bool copyTransaction))
                {
                    BlockTable bt = (BlockTable)tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead);
                    // The block table record comes from the data-access service, and the new
                    // entity is appended to it and registered with the transaction.
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                    {
                        var spl = Spline
                            ? new Polyline2d(Poly2dType.SplineFit, points, 0, Closed, 0, 0, null)
                            : new Polyline2d(Poly2dType.SimplePoly, points, 0, Closed, 0, 0, null);
                        if (cLayer != null)
                        {
                            if (!string.IsNullOrEmpty(cLayer.Name))
                            {
                                spl.Layer = cLayer.Name;
                            }
                        }

                        btr.AppendEntity(spl);
                        tr.AddNewlyCreatedDBObject(spl, true);
                    }
                    if (copyTransaction) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Adds one 3D polyline through the points on the given layer; unlike the 2D helper it does
        /// not create the layer itself, relying on DisToObjects having done so.
        /// </summary>
        private void CreatePolylineFromPoints(Point3dCollection points, bool Closed = false, LayerM cLayer = null, bool Spline = false)
        {
            try
            {
                ObjectId polyId = ObjectId.Null;
                using (Transaction tr = _c3dSrv.StartTransaction(out bool copyTransaction))
                {
                    BlockTable bt = (BlockTable)tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead);
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                    {
                        var spl = Spline
                            ? new Polyline3d(Poly3dType.SplineFitPoly, points, Closed)
                            : new Polyline3d(Poly3dType.SimplePoly, points, Closed);
                        if (cLayer != null)
                        {
                            if (!string.IsNullOrEmpty(cLayer.Name))
                            {
                                spl.Layer = cLayer.Name;
                            }
                        }

                        btr.AppendEntity(spl);
                        tr.AddNewlyCreatedDBObject(spl, true);
                    }
                    if (copyTransaction) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }
        }
        /// <summary>
        /// A feature line needs at least two points, so, as for the polylines, a group with fewer
        /// makes none.
        /// </summary>
        private void _CreateFeatureLineFromPoints(Point3dCollection points, LayerM cLayer = null)
        {
            if (points.Count < 2)
            {
                return;
            }
            try
            {
                //using Polyline id and Feature Line.Create
                //create Autocad Pline then create FL from it, then erase the Polyline
                ObjectId polyId = ObjectId.Null;

                using (Transaction tr = _c3dSrv.StartTransaction(out bool copyTransaction))
                {
                    BlockTable bt = (BlockTable)tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead);
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                    {
                        // The temporary polyline carries the layer, and the feature line is built
                        // from its ObjectId.
                        Polyline3d newPl = new Polyline3d(Poly3dType.SimplePoly, points, false);
                        if (cLayer != null)
                        {
                            if (!string.IsNullOrEmpty(cLayer.Name))
                            {
                                newPl.Layer = cLayer.Name;
                            }
                        }
                        polyId = btr.AppendEntity(newPl);
                        tr.AddNewlyCreatedDBObject(newPl, true);

                        // The feature line is created with an empty name; the source polyline is
                        // then erased so only the feature line stays in the drawing.
                        ObjectId newFL = FeatureLine.Create("", polyId);
                        newPl.Erase(true);
                        FeatureLine newFLine = tr.GetObject(newFL, OpenMode.ForWrite) as FeatureLine;
                        // When no style named "_No display" exists, the feature line keeps the
                        // style it was created with.
                        ObjectId flStyle = GetFeatureLineStyleId(tr, "_No display");
                        if (flStyle != ObjectId.Null)
                        {
                            newFLine.StyleId = flStyle;
                        }
                    }
                    if (copyTransaction) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Scans the active document's feature-line styles in order and returns the first whose
        /// name matches exactly, case-sensitively, or ObjectId.Null when none does.
        /// </summary>
        private static ObjectId GetFeatureLineStyleId(Transaction tr, string styleName)
        {
            ObjectId id = ObjectId.Null;
            foreach (ObjectId fStyle in CivilApplication.ActiveDocument.Styles.FeatureLineStyles)
            {
                FeatureLineStyle fls = tr.GetObject(fStyle, OpenMode.ForRead) as FeatureLineStyle;
                if (fls != null && fls.Name == styleName)
                {
                    id = fStyle;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// Adds one AutoCAD DBPoint for each coordinate on the given layer; an empty collection
        /// returns at once.
        /// </summary>
        private void CreatePointsByPointsCollection(Point3dCollection points, LayerM cLayer = null, bool closed = false, bool spline = false)
        {
            if (points.Count == 0)
            {
                return;
            }
            try
            {
                if (cLayer != null)
                {
                    // Same layer rule as the 2D polyline: "area" in any letter case gets colour
                    // index 1, and a failed layer creation leaves cLayer null.
                    cLayer = string.Equals(cLayer.Name, "area", StringComparison.OrdinalIgnoreCase)
                                        ? CreateLayer(cLayer, 1)    //create a red layer when cad,areas in layer
                                        : CreateLayer(cLayer);
                }
                using (Transaction tr = _c3dSrv.StartTransaction(out bool copyTransaction, virtualTransaction: true))
                {
                    BlockTable bt = (BlockTable)tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead);
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                    {
                        foreach (Point3d photonIpoint in points)
                        {
                            try
                            {
                                DBPoint dbPoint = new DBPoint(photonIpoint);
                                if (cLayer != null)
                                {
                                    if (!string.IsNullOrEmpty(cLayer.Name))
                                    {
                                        dbPoint.Layer = cLayer.Name;
                                    }
                                }
                                btr.AppendEntity(dbPoint);
                                tr.AddNewlyCreatedDBObject(dbPoint, true);
                            }
                            catch (Exception)
                            {
                                // A point that fails is skipped silently, so the rest of the
                                // collection is still added and no count of the failures is kept.
                                continue;
                            }
                        }
                    }
                    if (copyTransaction) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Adds the layer with the given colour index and frozen state only if no layer of that
        /// name exists; an existing layer is left as it is. It returns a new model with the same
        /// name, or null on any exception.
        /// </summary>
        private LayerM CreateLayer(LayerM cLayer, short iColor = 7, bool isFrozen = false)
        {
            try
            {
                using (var tr = _c3dSrv.StartTransaction(out bool doCommit, virtualTransaction: true))
                {
                    var layerTable = tr.GetObject(AcAp.DocumentManager.MdiActiveDocument.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                    string layName = cLayer.Name;

                    if (!layerTable.Has(layName))
                    {
                        LayerTableRecord layr = new LayerTableRecord
                        {
                            Name = layName
                        };
                        //Set color
                        layr.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, iColor);

                        // The table is first opened for read and upgraded to write only when a
                        // layer has to be added.
                        layerTable.UpgradeOpen();
                        layerTable.Add(layr);
                        tr.AddNewlyCreatedDBObject(layr, true);

                        //Freeze layer
                        layr.IsFrozen = isFrozen;
                    }
                    if (doCommit) tr.Commit();
                }
                return new LayerM(cLayer.Name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds one Civil 3D COGO point for each coordinate and, when a layer name is given,
        /// reopens the point for write to set its layer; an empty collection makes the loop do
        /// nothing.
        /// </summary>
        private void C3DPointsFromPointsCollection(Point3dCollection points, LayerM cLayer = null)
        {
            try
            {
                using (Transaction tr = _c3dSrv.StartTransaction(out bool copyTransaction, virtualTransaction: true))
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;

                    for (var idx = 0; idx < points.Count; idx++)
                    {
                        //Create a new CogoPoint
                        try
                        {
                            var pt = points[idx];
                            var ptID = civDoc.CogoPoints.Add(pt, true);
                            if (cLayer != null)
                            {
                                if (!string.IsNullOrEmpty(cLayer.Name))
                                {
                                    CogoPoint cp = tr.GetObject(ptID, OpenMode.ForWrite) as CogoPoint;

                                    cp.Layer = cLayer.Name;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A failing point is skipped, so earlier and later points are still
                            // added.
                            continue;
                        }
                    }
                    if (copyTransaction) tr.Commit();
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-point loop, such as starting the transaction,
                // reach the caller.
                throw new Exception(string.Format("Failed while Importing: {0}", ex.Message));
            }
        }
        #endregion









    }
}
