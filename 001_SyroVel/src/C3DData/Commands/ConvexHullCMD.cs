#region Autodesk.Civil.DatabaseServices Classes

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.Algorithms.ConcavityHull;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ACADApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AutoCADDocument = Autodesk.AutoCAD.ApplicationServices.Document;

#endregion Autodesk.Civil.DatabaseServices Classes

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// public class that serves as an entry point for executing Convex Hull algorithms.
    /// </summary>
    public class ConvexHullCMD : IC3DCMD
    {
        #region LISP COMMANDS

        private const string LispCommandName = "ELLERIA_ConvexHull";

        #endregion LISP COMMANDS

        #region ERROR MESSAGES

        private const string ErrorDrawingPolyline = "Error while drawing polyline: ";
        private const string ErrorParsingPoint = "[ERROR] - parsing point";
        private const string ErrorCommandFailed = "ERROR: Failed to complete this command.";

        #endregion ERROR MESSAGES

        #region STATIC MESSAGES

        private const string MessageLicenseNotFound = "a valid license not found, the command will be interrupted.";
        private const string MessageInvalidInput = "Invalid input.";
        private const string CommandTitle = "Convex Hull";

        #endregion STATIC MESSAGES

        #region FIELDS

        readonly ILogService _log = App.GetService<ILogService>();

        readonly ILicService _licService = App.GetService<ILicService>();

        readonly IC3DDataAccess _civil3dData = App.GetService<IC3DDataAccess>();

        readonly IDialogService _msgService = App.GetService<IDialogService>();

        #endregion FIELDS

        #region COMMAND SETTINGS UTILITIES

        /// <summary>
        /// The active document.
        /// </summary>
        private readonly CivilDocument _civilDocument;

        /// <summary>
        /// AutoCAD Editor instance.
        /// </summary>
        private readonly Editor _editor;

        /// <summary>
        /// AutoCAD database instance.
        /// </summary>
        private readonly Database _database;

        /// <summary>
        /// Gets the assembly directory.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                // UriBuilder turns the assembly location into a path whose special characters are
                // escaped, so it is unescaped before the directory name is taken.
                var builder = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(builder.Path));
            }
        }

        private Version _version = new Version(1, 0, 0, 2);

        /// <summary>
        /// Gets or sets the command version.
        /// </summary>
        public Version Version
        {
            get => _version;
            set => _version = value;
        }

        #endregion COMMAND SETTINGS UTILITIES

        #region COMMAND CONSTRUCTOR

        public ConvexHullCMD()
        {
            // The document, editor and database are taken from whichever drawing is active when
            // the command object is built, so later work always targets that drawing even if the
            // user switches.
            _civilDocument = CivilApplication.ActiveDocument;
            _editor = ACADApp.DocumentManager.MdiActiveDocument.Editor;
            _database = ACADApp.DocumentManager.MdiActiveDocument.Database;
        }

        #endregion COMMAND CONSTRUCTOR

        #region COMMAND EXECUTE

        public void Execute()
        {
            try
            {
                _log.Inf($"{SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}");

                // With no valid licence the command logs and returns before reading the drawing,
                // so nothing is drawn and no error is shown.
                if (!_licService.CheckLic())
                {
                    _log.Inf($"{SD.LOG_BEGIN_OF_COMMAND}: {SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}, {SD.MESSAGE_VALIDATE_LIC}, {SD.MESSAGE_LIC_INVALID}");
                    return;
                }

                // Collect the points of model space.
                var points = GetModelSpacePoints();

                // Print information in the command.
                _editor.WriteMessage(SD.VALMENO_MS_NUMBER_OF_POINTS + points.Count);

                // Execute the convex hull
                DrawConvexHull(points);
            }
            catch (System.Exception ex)
            {
                // Any failure while collecting points or drawing is logged, shown in a dialog and
                // echoed to the command line, and is not rethrown to AutoCAD.
                _log.Err(SD.ERROR_COMMAND_EXECUTION + ex.Message + SD.EXCEPTION_BREAK_LINE);
                _msgService.ShowErr(SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL, SD.ERROR_COMMAND_EXECUTION);
                _editor.WriteMessage(SD.LORRITO_CIVIL3DIL_CONVEX_HULL_ERROR);
            }
        }

        #endregion COMMAND EXECUTE

        #region HELPERS MAIN METHODS

        /// <summary>
        /// Writes in the document the points corresponding to the convex hull.
        /// </summary>
        /// <param name="inputPoints">The point cloud.</param>
        /// <returns>An empty list of points.</returns>
        private List<Point2d> DrawConvexHull(List<Point2d> inputPoints)
        {
            // This list is never filled, so callers always get an empty list back; the hull is
            // only drawn, not returned.
            List<Point2d> points = new List<Point2d>();

            try
            {
                // Execute the convex hull.
                var hullPoints = Main.Execute_cpp(inputPoints).Map();

                // Draw the convex hull
                DrawPolyline(hullPoints, "Civil3DIL_Convex_Hull", Color.Yellow);
            }
            catch (System.Exception ex)
            {
                // A failure here is reported on the command line and logged but not rethrown, so
                // the outer handler in Execute does not see it.
                _editor.WriteMessage($"* {SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}, {SD.LORRITO_CIVIL3DIL_CONVEX_HULL_ERROR}\n");
                _log.Err($"{SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}: {ex.Message}\n");
            }
            finally
            {
                _log.Inf($"{SD.LOG_END_OF_COMMAND}: {SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}");
            }

            return points;
        }

        #endregion HELPERS MAIN METHODS

        #region LISP COMMAND

        /// <summary>
        /// Exposed to AutoLISP under this name; it takes a list of 2D points and returns the hull
        /// vertices as 2D points, or nil.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("ELLERIA_ConvexHull")]
        public ResultBuffer GetPointsBoundary(ResultBuffer args)
        {
            ResultBuffer resultBuffer = new ResultBuffer();

            try
            {
                // Check if the argument passed is null.
                if (args == null)
                {
                    // A call with no arguments arrives as a null buffer; throwing here sends it to
                    // the general handler, which logs it and leads to a nil result.
                    throw new System.Exception("There is no data");
                }

                // in the two-dimensional array
                var usersPoints = args.AsArray();

                // Create a list to hold the points.
                List<Point2d> pointSet = new List<Point2d>();

                // Convert the ResultBuffer to a list and add the point.
                for (int i = 0; i < usersPoints.Length; i++)
                {
                    var pointValue = (TypedValue)usersPoints.GetValue(i);

                    // Only 2D point values are kept; 3D points, numbers, strings and other values
                    // in the argument list are skipped without a message.
                    if (pointValue.TypeCode == (int)LispDataType.Point2d)
                    {
                        try
                        {
                            // A value that fails to convert is logged with its index and skipped,
                            // so one bad point does not stop the hull of the others.
                            var point2d = (Point2d)pointValue.Value;
                            pointSet.Add(point2d);
                        }
                        catch (System.Exception ex)
                        {
                            _log.Err($"{SD.ERROR_PARSING_XPOINT} at index {i}: {ex}\n");
                            _editor.WriteMessage($"Failed to convert value: {pointValue.Value}\n");
                        }
                    }
                }

                // Compute the convex hull of the point cloud
                var boundaryPointSet = Main.Execute_cpp(pointSet).Map();

                // These are points.
                foreach (var boundaryPoint in boundaryPointSet)
                {
                    resultBuffer.Add(ToTypedValue(boundaryPoint));
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                _log.Err($"{SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}: {ex.Message}\n");
                _editor.WriteMessage($"* {SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version} FAILED == {SD.MESSAGE_LISP_CONVEX_HULL}\n");
            }
            catch (System.Exception ex)
            {
                _log.Err($"{SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}: {ex.Message}\n");
                _editor.WriteMessage($"* {SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version} FAILED == {SD.MESSAGE_LISP_CONVEX_HULL}\n");
            }
            finally
            {
                _log.Inf($"{SD.LOG_END_OF_COMMAND}: {SD.VALMENO_MS_LORRITO_CIVIL3DIL_CONVEX_HULL_VERSION}: {Version}");
            }

            // LISP callers get nil instead of an empty buffer whenever no hull points were
            // produced, including after an error.
            if (resultBuffer.AsArray().Length == 0)
            {
                resultBuffer.Add(new TypedValue((int)LispDataType.Nil));
            }

            return resultBuffer;
        }

        #endregion LISP COMMAND

        #region HELPERS METHOD

        /// <summary>
        /// Draw a polyline closed.
        /// </summary>
        /// <param name="points">The vertices of the polyline.</param>
        /// <param name="layerName">The layer of the polyline.</param>
        /// <param name="color">The color of the layer.</param>
        private void DrawPolyline(List<Point2d> points, string layerName, System.Drawing.Color color)
        {
            using (var transaction = _database.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)transaction.GetObject(_database.BlockTableId, OpenMode.ForRead);
                // Model space is opened for write because the new polyline is appended to it.
                var blockTableRecord = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                using (var polyline = new Polyline())
                {
                    // Add vertices to the polyline
                    for (int i = 0; i < points.Count; i++)
                    {
                        // Vertices are added in the order the hull returned them, with zero bulge
                        // and width, so each edge is a straight segment.
                        polyline.AddVertexAt(i, points.ElementAt(i), 0, 0, 0);
                    }

                    // Close the polyline
                    polyline.Closed = true;

                    // Ensure the layer exists and set the color
                    EnsureLayerExistsAndSetColor(_database, transaction, layerName, color);

                    // Set the layer of the polyline
                    polyline.Layer = layerName;

                    // Add the polyline to the block table record
                    blockTableRecord.AppendEntity(polyline);
                    // The new polyline must be registered with the transaction so it is committed
                    // with it; the using block disposes only the managed wrapper.
                    transaction.AddNewlyCreatedDBObject(polyline, true);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// The color is applied only when the layer is created; an existing layer keeps its current
        /// color.
        /// </summary>
        private void EnsureLayerExistsAndSetColor(Database database, Transaction transaction, string layerName, System.Drawing.Color color)
        {
            var layerTable = (LayerTable)transaction.GetObject(database.LayerTableId, OpenMode.ForRead);

            if (!layerTable.Has(layerName))
            {
                // The table is opened for read and upgraded only when a new layer must be added,
                // so an existing layer never needs write access.
                layerTable.UpgradeOpen();
                var layerRecord = new LayerTableRecord
                {
                    Name = layerName,
                    Color = Autodesk.AutoCAD.Colors.Color.FromColor(color)
                };
                layerTable.Add(layerRecord);
                transaction.AddNewlyCreatedDBObject(layerRecord, true);
            }
        }

        /// <summary>
        /// Collects the points of model space as AutoCAD 2D points.
        /// </summary>
        /// <returns>The 2D points of model space.</returns>
        private List<Point2d> GetModelSpacePoints()
        {
            List<Point2d> points2d = new List<Point2d>();

            List<Point3d> positions = new List<Point3d>();

            // Start the transaction.
            using (Transaction tr = _database.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable bt = (BlockTable)tr.GetObject(_database.BlockTableId, OpenMode.ForRead);

                // Only entities directly in model space are scanned; points inside block
                // references or on layouts are not collected.
                foreach (ObjectId msId in (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    DBObject curObj = tr.GetObject(msId, OpenMode.ForRead) as DBObject;

                    if (curObj is DBPoint)
                    {
                        positions.Add((curObj as DBPoint).Position);
                    }
                }
                tr.Commit();
            }

            // Convert the positions to Point2d
            foreach (var position in positions)
            {
                // Elevation is dropped; only X and Y feed the hull, so points at different heights
                // with the same X and Y count as the same location.
                points2d.Add(new Point2d(position.X, position.Y));
            }

            return points2d;
        }

        /// <summary>
        /// Returns the resulting Point2d class point as a TypedValue class point.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        /// <returns>The point as a LISP 2D point value.</returns>
        private TypedValue ToTypedValue(Point2d point)
        {
            return new TypedValue((int)LispDataType.Point2d, point);
        }

        #endregion HELPERS METHOD
    }
}
