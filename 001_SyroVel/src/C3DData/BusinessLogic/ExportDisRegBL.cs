/*
 * Writes two fixed-width text exports from the ticked entries of a surface collection. The point
 * file lists block, point and COGO point positions; the line file lists the vertices of 3D, 2D and
 * lightweight polylines and of feature lines. SetExportDisRegData picks which files to write from
 * the settings flags, and runs the point export before the line export. Each export reads the
 * entities inside a transaction from the data-access service and builds one padded row per point,
 * numbered by a running counter. It collects the text in a StringBuilder and writes it to the
 * target path. The vertex readers share one rule: a point closer than 0.01 to the last kept point
 * is dropped.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.ExportDisAndReg;
using SyroVel.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SyroVel.C3DData.BusinessLogic
{
    public class ExportDisRegBL
    {
        /// <summary>
        /// Both services are fetched from App when an instance is constructed, not when an export
        /// runs.
        /// </summary>
        private readonly IC3DDataAccess _acadUtils = App.GetService<IC3DDataAccess>();
        private readonly ILogService _logService = App.GetService<ILogService>();

        /// <summary>
        /// The two exports run one after the other; if writing the point file throws, the exception
        /// leaves this method and the line file is not written.
        /// </summary>
        public void SetExportDisRegData(ExportDisAndRegSettingsM settings, ExportDisAndRegCollectionsM collections)
        {
            if (settings.IsRegFile)
            {
                GetExportRegData(settings, collections);
            }
            if (settings.IsDisFile)
            {
                GetExportDisData(settings, collections);
            }
        }

        private void GetExportRegData(ExportDisAndRegSettingsM settings, ExportDisAndRegCollectionsM collections)
        {
            // The list only grows, and its Count is the zero-based number of the next row, so the
            // first point written is numbered 0 and numbers run on without gaps.
            List<string> list = [];
            StringBuilder stringBuilder = new();
            // ownsTransaction tells whether this call started the transaction. Only then does the
            // using block below dispose it and the code abort it after reading. A transaction that
            // belongs to a caller is left open.
            Transaction transaction = _acadUtils.StartTransaction(out bool ownsTransaction, false);
            using (ownsTransaction ? transaction : null)
            {
                double x = 0.0;
                double y = 0.0;
                double z = 0.0;
                foreach (SurfaceM surface in collections.SurfaceColl)
                {
                    // Entries that are not selected, or whose MinElv is zero or negative, are left
                    // out and take no row number.
                    if (!surface.IsSelected || surface.MinElv <= 0.0)
                    {
                        continue;
                    }
                    var objById = transaction.GetObject(surface.AutocadId, OpenMode.ForRead);
                    // The branches compare the exact runtime type, so a derived or other entity
                    // type gives an empty text and adds no row.
                    Type type = objById.GetType();
                    string text = string.Empty;
                    if (type == typeof(BlockReference))
                    {
                        var blkref = objById as BlockReference;
                        if (blkref == null)
                        {
                            continue;
                        }

                        x = blkref.Position.X;
                        y = blkref.Position.Y;
                        z = blkref.Position.Z;
                        // Example: the third accepted point at (10.5, 2, 0) becomes "         2"
                        // followed by its three padded coordinates.
                        text = Setup_one_line_in_regfile_forBlock_and_Point(x, y, z, list.Count);
                        list.Add(text);
                    }
                    else if (type == typeof(DBPoint))
                    {
                        var point = objById as DBPoint;
                        if (point == null)
                        {
                            continue;
                        }

                        x = point.Position.X;
                        y = point.Position.Y;
                        z = point.Position.Z;
                        text = Setup_one_line_in_regfile_forBlock_and_Point(x, y, z, list.Count);
                        list.Add(text);
                    }
                    else if (type == typeof(CogoPoint))
                    {
                        var cogoPoint = objById as CogoPoint;
                        if (cogoPoint == null)
                        {
                            continue;
                        }

                        x = cogoPoint.Location.X;
                        y = cogoPoint.Location.Y;
                        z = cogoPoint.Location.Z;
                        text = Setup_one_line_in_regfile_forBlock_and_Point(x, y, z, list.Count);
                        list.Add(text);
                    }

                    if (text != string.Empty)
                    {
                        stringBuilder.Append($"{text}{Environment.NewLine}");
                    }
                }
                if (ownsTransaction)
                {
                    // Nothing was changed, so an owned transaction is aborted rather than
                    // committed; the file is written afterwards from the text already collected.
                    transaction.Abort();
                }

                try
                {
                    using StreamWriter streamWriter = new(settings.RegFilePath);
                    streamWriter.Write(stringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    // Only the log gets the inner exception message; the exception thrown to the
                    // caller carries just the path.
                    _logService.Err($"Could not open a file for writing. Filepath : {settings.RegFilePath} Error : {ex.Message}. \n");
                    throw new Exception("Could not open a file for writing. Filepath : " + settings.RegFilePath + ". \n");
                }
            }
        }

        private string Setup_one_line_in_regfile_forBlock_and_Point(double x, double y, double z, int pointNr)
        {
            // Four right-aligned columns, each at least 10 characters wide and separated by single
            // spaces. Coordinates use double.ToString in the current culture, so a long value
            // widens its column instead of being cut.
            return string.Format("{0} {1} {2} {3}", PrependStr(pointNr.ToString(), 10), PrependStr(x.ToString(), 10), PrependStr(y.ToString(), 10), PrependStr(z.ToString(), 10));
        }

        private string PrependStr(string word, int size)
        {
            // Pads word on the left with spaces up to size characters; a word of size or more
            // characters is returned unchanged. Example: "42" with size 10 gives eight spaces then
            // "42".
            string empty = string.Empty;
            int length = word.Length;
            string empty2 = " ";
            if (length < size)
            {
                for (int i = 0;  i < size - length; i++)
                {
                    empty += empty2;
                }
            }

            empty += word;
            return empty;
        }

        private void GetExportDisData(ExportDisAndRegSettingsM settings, ExportDisAndRegCollectionsM collections)
        {
            List<string> list = [];
            Transaction transaction = _acadUtils.GetTransaction(out bool ownsTransaction, false);
            using (ownsTransaction ? transaction : null)
            {
                // num is the line code shared by every row of one shape. It counts 1 to 99 and
                // then wraps, so the 100th shape written gets code 1 again.
                int num = 0;
                StringBuilder stringBuilder = new();
                foreach (SurfaceM surface in collections.SurfaceColl)
                {
                    if (!surface.IsSelected || surface.MinElv <= 0.0)
                    {
                        continue;
                    }
                    var objById = transaction.GetObject(surface.AutocadId, OpenMode.ForRead);
                    Type type = objById.GetType();
                    string text2 = string.Empty;
                    // Marks where this entity's rows start in list, so that the loop below appends
                    // only the rows added for this entity.
                    int firstLineIndex = list.Count;
                    // As in the point export, exact runtime types are matched. Any other type adds
                    // no rows and does not advance num.
                    if (type == typeof(Polyline3d))
                    {
                        var line = objById as Polyline3d;
                        if (line == null)
                        {
                            continue;
                        }

                        Point3dCollection point3dCollection = GetPolyline3dPoints(line);
                        // A shape with no usable points is skipped before num advances, so it uses
                        // up no line code.
                        if (point3dCollection.Count == 0)
                        {
                            continue;
                        }

                        num++;
                        if (num > 99)
                        {
                            num = 1;
                        }

                        foreach (Point3d item in point3dCollection)
                        {
                            // A closed shape gets the negated code on every row. Example: the
                            // third shape written carries -3 if closed and 3 if open.
                            if (line.Closed)
                            {
                                // The point number is list.Count, so numbering runs on across
                                // shapes instead of restarting for each one.
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item.X, item.Y, item.Z, list.Count, -1 * num);
                                list.Add(text2);
                            }
                            else
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item.X, item.Y, item.Z, list.Count, num);
                                list.Add(text2);
                            }
                        }
                    }
                    else if (type == typeof(Polyline2d))
                    {
                        var line2 = objById as Polyline2d;
                        if (line2 == null)
                        {
                            continue;
                        }

                        Point3dCollection point3dCollection2 = GetPolyline2dPoints(line2);
                        if (point3dCollection2.Count == 0)
                        {
                            continue;
                        }

                        num++;
                        if (num > 99)
                        {
                            num = 1;
                        }

                        foreach (Point3d item2 in point3dCollection2)
                        {
                            if (line2.Closed)
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item2.X, item2.Y, item2.Z, list.Count, -1 * num);
                                list.Add(text2);
                            }
                            else
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item2.X, item2.Y, item2.Z, list.Count, num);
                                list.Add(text2);
                            }
                        }
                    }
                    else if(type == typeof(Polyline))
                    {
                        var poly = objById as Polyline;
                        if (poly == null)
                        {
                            continue;
                        }

                        Point3dCollection point3dCollection3 = GetPolylinePoints(poly);
                        if (point3dCollection3.Count == 0)
                        {
                            continue;
                        }

                        num++;
                        if (num > 99)
                        {
                            num = 1;
                        }

                        foreach (Point3d item3 in point3dCollection3)
                        {
                            if (poly.Closed)
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item3.X, item3.Y, item3.Z, list.Count, -1 * num);
                                list.Add(text2);
                            }
                            else
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item3.X, item3.Y, item3.Z, list.Count, num);
                                list.Add(text2);
                            }
                        }
                    }
                    else if (type == typeof(FeatureLine))
                    {
                        var fl = objById as FeatureLine;
                        if (fl == null)
                        {
                            continue;
                        }

                        Point3dCollection featureLinePoints = GetFeatureLinePoints(fl);
                        if (featureLinePoints.Count == 0)
                        {
                            continue;
                        }

                        num++;
                        if (num > 99)
                        {
                            num = 1;
                        }

                        foreach (Point3d item4 in featureLinePoints)
                        {
                            if (fl.Closed)
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item4.X, item4.Y, item4.Z, list.Count, -1 * num);
                                list.Add(text2);
                            }
                            else
                            {
                                text2 = Setup_one_line_in_disfile_forLines_and_FLs(item4.X, item4.Y, item4.Z, list.Count, num);
                                list.Add(text2);
                            }
                        }
                    }

                    // Copies only this entity's new rows, one per output line, so that rows are
                    // not appended twice.
                    for (int i = firstLineIndex; i < list.Count; i++)
                    {
                        stringBuilder.Append($"{list[i]}{Environment.NewLine}");
                    }
                }

                if (ownsTransaction)
                {
                    // Reading changed nothing, so an owned transaction is aborted before the file
                    // is written.
                    transaction.Abort();
                }

                try
                {
                    using StreamWriter streamWriter = new(settings.DisFilePath);
                    streamWriter.Write(stringBuilder.ToString());
                }
                catch (Exception ex)
                {
                    _logService.Err($"Could not open a file for writing. Filepath : {settings.DisFilePath} Error : {ex.Message}. \n");
                    throw new Exception("Could not open a file for writing. Filepath : " + settings.DisFilePath + ". \n");
                }
            }
        }

        /// <summary>
        /// Takes all of the feature line's points, PI and elevation, dropping any point within 0.01 of the last
        /// point kept.
        /// </summary>
        private Point3dCollection GetFeatureLinePoints(FeatureLine fl)
        {
            Point3dCollection point3dCollection = [];
            Point3dCollection allPoints = fl.GetPoints(FeatureLinePointType.AllPoints);
            // (π, π, π) stands for "nothing kept yet", so the first point is always kept.
            Point3d point3d = new(Math.PI, Math.PI, Math.PI);
            foreach (Point3d item in allPoints)
            {
                // Points are measured against the last kept point, not the last one seen. Example
                // along X: 0, 0.006, 0.012 keeps 0, drops 0.006 (0.006 < 0.01) and keeps 0.012
                // (0.012 from 0).
                if (point3d.X == Math.PI && point3d.Y == Math.PI && point3d.Z == Math.PI)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
                else if (CalculateDistanceBetweenPoints(point3d, item) >= 0.01)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
            }

            return point3dCollection;
        }

        private double CalculateDistanceBetweenPoints(Point3d point1, Point3d point2)
        {
            // Full 3D distance, so a change in Z alone counts. (0,0,0) and (0,0,0.02) are 0.02
            // apart, and both are kept.
            return Math.Sqrt(Math.Pow(point1.X - point2.X, 2.0) + Math.Pow(point1.Y - point2.Y, 2.0) + Math.Pow(point1.Z - point2.Z, 2.0));
        }

        private string Setup_one_line_in_disfile_forLines_and_FLs(double x, double y, double z, int pointNr, int lineCode)
        {
            // Same layout as a point row, plus a fifth column for the line code padded to 5
            // characters. Example: -12 becomes "  -12".
            return string.Format("{0} {1} {2} {3} {4}", PrependStr(pointNr.ToString(), 10), PrependStr(x.ToString(), 10), PrependStr(y.ToString(), 10), PrependStr(z.ToString(), 10), PrependStr(lineCode.ToString(), 5));
        }

        private Point3dCollection GetPolylinePoints(Polyline polyline)
        {
            Point3dCollection point3dCollection = [];
            Point3dCollection point3dCollection2 = [];
            // Vertices are read by index from 0 to NumberOfVertices - 1.
            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Point3d pointVertex = polyline.GetPoint3dAt(i);
                point3dCollection2.Add(pointVertex);
            }

            // Same spacing filter as for feature lines: the first vertex is kept, and later ones
            // only if at least 0.01 from the last kept vertex.
            Point3d point3d = new(Math.PI, Math.PI, Math.PI);
            foreach (Point3d item in point3dCollection2)
            {
                if (point3d.X == Math.PI && point3d.Y == Math.PI && point3d.Z == Math.PI)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
                else if (CalculateDistanceBetweenPoints(point3d, item) >= 0.01)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
            }

            return point3dCollection;
        }

        private Point3dCollection GetPolyline2dPoints(Polyline2d polyline)
        {
            Point3dCollection point3dCollection = [];
            Point3dCollection point3dCollection2 = [];
            // Each vertex id is opened ForRead; only Vertex2d objects contribute, and their point
            // comes from the polyline's VertexPosition.
            foreach (ObjectId item2 in polyline)
            {
                if (item2.GetObject(OpenMode.ForRead) is Vertex2d { } polylineVertex)
                {
                    Point3d pointVertex = polyline.VertexPosition(polylineVertex);
                    point3dCollection2.Add(pointVertex);
                }
            }

            // Same spacing filter, applied after all vertex positions have been gathered.
            Point3d point3d = new(Math.PI, Math.PI, Math.PI);
            foreach (Point3d item in point3dCollection2)
            {
                if (point3d.X == Math.PI && point3d.Y == Math.PI && point3d.Z == Math.PI)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
                else if (CalculateDistanceBetweenPoints(point3d, item) >= 0.01)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
            }

            return point3dCollection;
        }

        private Point3dCollection GetPolyline3dPoints(Polyline3d polyline)
        {
            Point3dCollection point3dCollection = [];
            Point3dCollection point3dCollection2 = [];
            foreach (ObjectId item2 in polyline)
            {
                // Only PolylineVertex3d objects contribute, and their Position is used as is.
                if (item2.GetObject(OpenMode.ForRead) is PolylineVertex3d { } polylineVertex)
                {
                    Point3d pointVertex = polylineVertex.Position;
                    point3dCollection2.Add(pointVertex);
                }
            }

            // Same spacing filter as the other readers, applied after all positions have been
            // gathered.
            Point3d point3d = new(Math.PI, Math.PI, Math.PI);
            foreach (Point3d item in point3dCollection2)
            {
                if (point3d.X == Math.PI && point3d.Y == Math.PI && point3d.Z == Math.PI)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
                else if (CalculateDistanceBetweenPoints(point3d, item) >= 0.01)
                {
                    point3d = item;
                    point3dCollection.Add(item);
                }
            }

            return point3dCollection;
        }
    }
}
