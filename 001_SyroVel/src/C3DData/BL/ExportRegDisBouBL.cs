/*
 * Turns one selected Civil 3D TIN surface into fixed-width text lines and writes them to up to
 * three files. SetExportDisRegBouData is the entry point: it has LoadSummaryDataReg fill the
 * LinesReg, LinesDis and LinesBou lists of the selected SurfaceM, then passes each requested list
 * and its path to File.WriteAllLines. The surface's vertices go to LinesReg, its outer border to
 * LinesBou, and its data clips and some breakline types to LinesDis. The other private readers
 * walk the selected entries of SurfaceColl, either point-like objects or polylines and feature
 * lines, into local line lists, dropping polyline vertices that lie within 0.01 of the last kept
 * one. All text goes through LeftPad, which right-aligns each value in a fixed-width column. Each
 * reader opens its transaction through the data-access service and commits only when it created
 * that transaction.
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
using System.Linq;

namespace SyroVel.C3DData.BL
{
    public class ExportRegDisBouBL
    {
        /// <summary>
        /// Resolved once per instance from the app's service container; every reader gets its
        /// transaction from this service.
        /// </summary>
        private readonly IC3DDataAccess _c3DDataAccess = App.GetService<IC3DDataAccess>();
        private readonly ILogService _logService = App.GetService<ILogService>();

        /// <summary>
        /// Returns without opening the drawing when no output file is requested; otherwise the
        /// surface data is loaded once, and each flagged file is written from the same SurfaceM
        /// lists.
        /// </summary>
        public void SetExportDisRegBouData(ExportDisAndRegSettingsM settings)
        {
            if (settings.IsRegFile || settings.IsDisFile || settings.IsBouFile)
            {
                // All three lists are filled even when only one file is requested, because a
                // single pass over the surface produces all of them.
                LoadSummaryDataReg(settings.FindeOneSelected());
            }
            else
            {
                return;
            }

            if (settings.IsRegFile)
            {
                // WriteAllLines creates the file, or overwrites an existing one at this path.
                CreateRegDisBouFile(settings.FindeOneSelected().LinesReg, settings.RegFilePath);
            }
            if (settings.IsDisFile)
            {
                CreateRegDisBouFile(settings.FindeOneSelected().LinesDis, settings.DisFilePath);
            }
            if (settings.IsBouFile)
            {
                CreateRegDisBouFile(settings.FindeOneSelected().LinesBou, settings.BouFilePath);
            }
        }
        /// <summary>
        /// Appends to the three line lists of the given SurfaceM; nothing here clears them first.
        /// If the id does not resolve to a TinSurface, it returns early without committing, and the
        /// using block disposes the transaction.
        /// </summary>
        private void LoadSummaryDataReg(SurfaceM selectedSurface)
        {
            using Transaction transaction = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);

            if (transaction.GetObject(selectedSurface.AutocadId, OpenMode.ForRead) is not TinSurface surface)
                return;

            SurfaceDefinitionBoundaries sbnds = surface.BoundariesDefinition;
            SurfaceDefinitionBreaklines slnes = surface.BreaklinesDefinition;
            int jj = surface.Vertices.Count;
            int kk = sbnds.Count;
            int mm = slnes.Count;
            int ii = 0;
            int nrpn = 0;
            // Every surface vertex becomes one LinesReg line, written as index, X, Y, Z in 10-wide
            // columns.
            foreach (TinSurfaceVertex tsv in surface.Vertices)
            {
                // The index cycles 0 to 99: vertices 1 to 100 get 0 to 99, and the 101st starts
                // again at 0.
                if (nrpn > 99) nrpn = 0;
                string lst = "reqp";
                selectedSurface.LinesReg.Add(CreateStringPointForReg(lst, tsv.Location.X, tsv.Location.Y, tsv.Location.Z, nrpn));
                nrpn++;
                ii++;
            }
            int iii = 1;
            int i_cl = 1;

            // ExtractBorder adds border polylines to the drawing. Only the longest one is kept for
            // output, and all of them are erased further down.
            ObjectIdCollection orb = surface.ExtractBorder(SurfaceExtractionSettingsType.Model);
            double longestBoundary = 0;
            Polyline3d poly = null;

            foreach (ObjectId oi in orb)
            {
                Polyline3d po = oi.GetObject(OpenMode.ForRead) as Polyline3d;
                double ri = po.Length;
                // A strict comparison, so when two borders have equal length the first one found
                // wins. An empty collection leaves poly null.
                if (ri > longestBoundary)
                {
                    longestBoundary = ri;
                    poly = po;
                }
            }
            if (poly != null)
            {
                int ni = 0;
                // Enumerating a Polyline3d yields the ObjectIds of its vertices, each opened to
                // read its position.
                foreach (ObjectId oi in poly) 
                { 
                    PolylineVertex3d pt = oi.GetObject(OpenMode.ForRead) as PolylineVertex3d; 
                    Point3d pt3d = pt.Position;
                    string lst = "reqp";
                    // This overload writes X (20 wide), Y, Z and the line id iii (3 wide). The
                    // running ni is passed but does not appear in the text.
                    selectedSurface.LinesBou.Add(CreateStringPointForReg(lst, pt3d.X, pt3d.Y, pt3d.Z, ni++, iii));
                }
                // iii advances only when border points were written, so a later Outer boundary
                // fallback gets the next id.
                if (selectedSurface.LinesBou.Count > 0)
                {
                    iii++;
                }
            }
            // The extracted borders were added to the drawing only to be read here.
            foreach (ObjectId oi in orb)
            {
                // Erasing needs write access. It lasts only if the enclosing transaction is
                // committed, here or by the caller.
                oi.GetObject(OpenMode.ForWrite).Erase();
            }
            
            // Each entry of the boundaries definition is one boundary operation and may hold
            // several boundaries. Types other than DataClip and Outer produce no output.
            for (int i_lv_nos = 0; i_lv_nos < sbnds.Count; i_lv_nos++)
            {
                foreach (SurfaceBoundary sbdry in sbnds[i_lv_nos])
                {
                    switch (sbdry.BoundaryType)
                    {
                        case SurfaceBoundaryType.DataClip:
                            {
                                int ni = 0;
                                foreach (Point3d pt in sbdry.Vertices) 
                                {
                                    string lst = "reqp";
                                    // Data clip lines carry the negated id, so -1, -2 or -3 marks
                                    // a clip in LinesDis.
                                    selectedSurface.LinesDis.Add(CreateStringPointForReg(lst, pt.X, pt.Y, pt.Z, ni++,-1 * i_cl));
                                }
                                // Cycles the id 1, 2, 3, 1: from 1 the pre-increment gives 2, from
                                // 2 it gives 3, and from 3 it resets to 1.
                                i_cl = i_cl < 3 ? ++i_cl : 1;
                                break;
                            }
                        case SurfaceBoundaryType.Outer:
                            {
                                // Outer boundaries are used only when no extracted border was
                                // written. Once one outer boundary adds vertices, the check stops
                                // any others from being written.
                                if (selectedSurface.LinesBou.Count == 0)
                                {
                                    int ni = 0;
                                    foreach (Point3d pt in sbdry.Vertices) 
                                    { 
                                        string lst = "reqp";
                                        selectedSurface.LinesBou.Add(CreateStringPointForReg(lst, pt.X, pt.Y, pt.Z, ni++, iii));
                                    }
                                    iii++;
                                }
                                break;
                            }
                    }
                }
                ii++;
            }

            for (int i_lv_nos = 0; i_lv_nos < slnes.Count; i_lv_nos++)
            {
                // Only these three breakline types are exported; breaklines of any other type are
                // skipped.
                if (slnes[i_lv_nos].BreaklineType == SurfaceBreaklineType.ExcludeBreakline || slnes[i_lv_nos].BreaklineType == SurfaceBreaklineType.GridLine || slnes[i_lv_nos].BreaklineType == SurfaceBreaklineType.TriangulationOnly)
                {
                    foreach (SurfaceBreakline sbdry in slnes[i_lv_nos])
                    {
                        int ni = 0;
                        foreach (Point3d pt in sbdry.Vertices)
                        {
                            string lst = "reqp";
                            // Breaklines share the i_cl counter with the data clips but are
                            // written with a positive id. Within LinesDis the sign is what tells a
                            // breakline from a clip.
                            selectedSurface.LinesDis.Add(CreateStringPointForReg(lst, pt.X, pt.Y, pt.Z, ni++, i_cl));
                        }
                        i_cl = i_cl < 3 ? ++i_cl : 1;
                    }
                    ii++;
                }
            }

            // When the caller supplied the transaction, committing is left to the caller.
            if (isNewTransaction)
            {
                transaction.Commit();
            }
        }
        /// <summary>
        /// Right-aligns the index, X, Y and Z, each in a 10-wide column. double.ToString uses the
        /// current culture, so the decimal separator follows the system settings. Example: i=7,
        /// x=1234.5 gives "         7     1234.5 ...", with nine spaces before 7 and four before
        /// 1234.5.
        /// </summary>
        private string CreateStringPointForReg(string lst, double x, double y, double z, int i)
        {
            string big_generate_string = string.Empty;
            return string.Format(@"{0} {1} {2} {3}", LeftPad((i).ToString(), 10), LeftPad(x.ToString(), 10), LeftPad(y.ToString(), 10), LeftPad(z.ToString(), 10));
        }

        /// <summary>
        /// Column widths are 20, 10, 10 and 3. For nrLinii = -2 the last column is " -2". Text
        /// longer than its width is not cut, so columns can shift.
        /// </summary>
        private string CreateStringPointForReg(string lst, double x, double y, double z, int i, int nrLinii)
        {
            string big_generate_string = string.Empty;
            return string.Format(@"{0} {1} {2} {3}", LeftPad(x.ToString(), 20), LeftPad(y.ToString(), 10), LeftPad(z.ToString(), 10), LeftPad(nrLinii.ToString(), 3));
        }

        private void CreateRegDisBouFile(List<string> lines, string path)
        {
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Reads the selected point-like entities into linesPoints, one line each. Entries are
        /// skipped unless they are selected, have MinElv above zero, have a non-null id and resolve
        /// in the transaction.
        /// </summary>
        private void SetExportDataPointsData(ExportDisAndRegSettingsM settings)
        {
            List<string> linesPoints = new();

            using Transaction transaction = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);

            double x;
            double y;
            double z;
            foreach (SurfaceM surface in settings.SurfaceColl)
            {
                if (surface.IsSelected && surface.MinElv > 0 && surface.AutocadId != ObjectId.Null && transaction.GetObject(surface.AutocadId, OpenMode.ForRead) != null)
                {
                    DBObject dbObject = transaction.GetObject(surface.AutocadId, OpenMode.ForRead);
                    System.Type objType = dbObject.GetType();

                    // GetType is compared for exact equality, so an object whose runtime type
                    // derives from these classes matches no branch and is skipped.
                    if (objType == typeof(BlockReference))
                    {
                        BlockReference b = dbObject as BlockReference;
                        if (b == null) continue;
                        // For a block reference, its insertion point is the position written.
                        x = b.Position.X;
                        y = b.Position.Y;
                        z = b.Position.Z;
                        string blockcisvPoint = CreateString(x, y, z, linesPoints.Count);
                        linesPoints.Add(blockcisvPoint);
                        continue;
                    }
                    else if (objType == typeof(DBPoint))
                    {
                        DBPoint p = dbObject as DBPoint;
                        if (p == null) continue;
                        x = p.Position.X;
                        y = p.Position.Y;
                        z = p.Position.Z;
                        string blockcisvPoint = CreateString(x, y, z, linesPoints.Count);
                        linesPoints.Add(blockcisvPoint);
                        continue;
                    }
                    else if (objType == typeof(CogoPoint))
                    {
                        CogoPoint c = dbObject as CogoPoint;
                        if (c == null) continue;
                        // CogoPoint exposes its coordinates through Location rather than Position.
                        x = c.Location.X;
                        y = c.Location.Y;
                        z = c.Location.Z;
                        string blockcisvPoint = CreateString(x, y, z, linesPoints.Count);
                        linesPoints.Add(blockcisvPoint);
                        continue;
                    }
                }


            }

            if (isNewTransaction)
            {
                transaction.Commit();
            }
        }

        /// <summary>
        /// Produces the same four-column layout as CreateStringPointForReg with the index: index,
        /// X, Y and Z, each 10 wide.
        /// </summary>
        private string CreateString(double x, double y, double z, int i)
        {
            string big_generate_string = string.Empty;
            return string.Format(@"{0} {1} {2} {3}", LeftPad((i).ToString(), 10), LeftPad(x.ToString(), 10), LeftPad(y.ToString(), 10), LeftPad(z.ToString(), 10));
        }

        /// <summary>
        /// Prepends spaces until the text reaches the given width. Text already at or beyond the
        /// width comes back unchanged. Example: "-2" at width 5 becomes "   -2".
        /// </summary>
        private string LeftPad(string text, int pandWidht)
        {
            string big_generate_string = string.Empty;
            int textWidth = text.Length;

            string addString = " ";
            if (textWidth < pandWidht)
            {
                for (int iAdd = 0; iAdd < pandWidht - textWidth; iAdd++)
                {
                    big_generate_string = big_generate_string + addString;
                }
            };
            big_generate_string = big_generate_string + text;
            return big_generate_string;
        }

        /// <summary>
        /// Turns each selected polyline or feature line into one line per kept vertex. Each line
        /// carries a running index and a line id, and the id is negated for closed shapes.
        /// </summary>
        private void SetExportDataAlignmentData(ExportDisAndRegSettingsM settings)
        {
            List<string> linesPoints = new();

            using Transaction transaction = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);

            int nrLinii = 0;

            foreach (SurfaceM surface in settings.SurfaceColl)
            {
                if (surface.IsSelected && surface.MinElv > 0)
                {
                    DBObject dbObject = transaction.GetObject(surface.AutocadId, OpenMode.ForRead);
                    System.Type objType = dbObject.GetType();

                    if (objType == typeof(Polyline3d))
                    {
                        Polyline3d p3d = dbObject as Polyline3d;
                        if (p3d == null) continue;
                        var points = GetPointsFromPolyline3d(p3d);
                        // The empty check comes before the id increment, so lines that produce no
                        // points do not use up an id.
                        if (points.Count == 0) continue;
                        nrLinii++;
                        // Ids run 1 to 99: the 100th exported line increments to 100 and is reset
                        // to 1, so it shares an id with the first line.
                        if (nrLinii > 99) nrLinii = 1;
                        foreach (Point3d point in points)
                        {
                            if (p3d.Closed)
                            {
                                // A closed shape is marked only by the negative id; its first
                                // point is not repeated at the end.
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, (-1 * nrLinii)));
                            }
                            else
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, nrLinii));
                            }
                        }
                        continue;
                    }
                    else if (objType == typeof(Polyline2d))
                    {
                        Polyline2d p2d = dbObject as Polyline2d;
                        if (p2d == null) continue;
                        var points = GetPointsFromPolyline2d(p2d);
                        if (points.Count == 0) continue;
                        nrLinii++;
                        if (nrLinii > 99) nrLinii = 1;
                        foreach (Point3d point in points)
                        {
                            if (p2d.Closed)
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, (-1 * nrLinii)));
                            }
                            else
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, nrLinii));
                            }
                        }
                        continue;
                    }
                    else if (objType == typeof(Polyline))
                    {
                        Polyline p = dbObject as Polyline;
                        if (p == null) continue;
                        var points = GetPointsFromPolyline(p);
                        if (points.Count == 0) continue;
                        nrLinii++;
                        if (nrLinii > 99) nrLinii = 1;
                        foreach (Point3d point in points)
                        {
                            if (p.Closed)
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, (-1 * nrLinii)));
                            }
                            else
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, nrLinii));
                            }
                        }
                        continue;
                    }
                    else if (objType == typeof(FeatureLine))
                    {
                        FeatureLine fl = dbObject as FeatureLine;
                        if (fl == null) continue;
                        var points = GetPointsFromFeatureline(fl);
                        if (points.Count == 0) continue;
                        nrLinii++;
                        if (nrLinii > 99) nrLinii = 1;
                        foreach (Point3d point in points)
                        {
                            if (fl.Closed)
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, (-1 * nrLinii)));
                            }
                            else
                            {
                                linesPoints.Add(CreateString(point.X, point.Y, point.Z, linesPoints.Count, nrLinii));
                            }
                        }
                        continue;
                    }
                }
            }

            if (isNewTransaction)
            {
                transaction.Commit();
            }
        }
        /// <summary>
        /// AllPoints returns every point of the feature line. Points are kept only when they lie at
        /// least 0.01 from the last kept point, not from the previous raw point. Example along X:
        /// 0, 0.004, 0.008, 0.012 keeps 0 and 0.012. A vertexBase of (π, π, π) marks that no point
        /// has been kept yet.
        /// </summary>
        private Point3dCollection GetPointsFromFeatureline(FeatureLine featureline)
        {
            Point3dCollection linepts = new Point3dCollection();
            Point3dCollection FLV3dcoll = new Point3dCollection();
            Point3dCollection FPp3dcoll = featureline.GetPoints(FeatureLinePointType.AllPoints);
            Point3d vertexBase = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d p3Dv in FPp3dcoll)
            {
                if (vertexBase.X == Math.PI && vertexBase.Y == Math.PI && vertexBase.Z == Math.PI)
                {
                    vertexBase = p3Dv;
                    linepts.Add(p3Dv);
                }
                else
                {
                    if (GlueMath(vertexBase, p3Dv) >= 0.01)
                    {
                        vertexBase = p3Dv;
                        linepts.Add(p3Dv);
                    }
                }

            }
            return linepts;
        }
        private double GlueMath(Point3d a, Point3d b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));
        }

        /// <summary>
        /// Five columns: the index, X, Y and Z, each 10 wide, then the line id 5 wide. Example: id
        /// -3 is written as "   -3".
        /// </summary>
        private string CreateString(double x, double y, double z, int i, int nrLinii)
        {
            string big_generate_string = string.Empty;
            return string.Format(@"{0} {1} {2} {3} {4}", LeftPad((i).ToString(), 10), LeftPad(x.ToString(), 10), LeftPad(y.ToString(), 10), LeftPad(z.ToString(), 10), LeftPad(nrLinii.ToString(), 5));
        }
        /// <summary>
        /// GetPoint3dAt returns each vertex in world coordinates, with the polyline's elevation as
        /// Z. Arc bulges are ignored, so only the vertices are exported; they are then thinned at
        /// 0.01 like the feature line points.
        /// </summary>
        private Point3dCollection GetPointsFromPolyline(Polyline polyline)
        {
            Point3dCollection linepts = new Point3dCollection();
            Point3dCollection PVV3dcoll = new Point3dCollection();
            // For each vertex we create a Point3d object
            var vertexCount = polyline.NumberOfVertices;
            for (int i = 0; i < vertexCount; i++)
            {
                Point3d pt = polyline.GetPoint3dAt(i);
                PVV3dcoll.Add(pt);
            }

            Point3d vertexBase = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d p3Dv in PVV3dcoll)
            {
                if (vertexBase.X == Math.PI && vertexBase.Y == Math.PI && vertexBase.Z == Math.PI)
                {
                    vertexBase = p3Dv;
                    linepts.Add(p3Dv);
                }
                else
                {
                    if (GlueMath(vertexBase, p3Dv) >= 0.01)
                    {
                        vertexBase = p3Dv;
                        linepts.Add(p3Dv);
                    }
                }

            }
            return linepts;
        }

        private Point3dCollection GetPointsFromPolyline2d(Polyline2d polyline2d)
        {
            Point3dCollection linepts = new Point3dCollection();
            Point3dCollection PVV3dcoll = new Point3dCollection();
            // Enumerating a Polyline2d yields vertex ObjectIds. VertexPosition converts each
            // vertex to its world-coordinate point, and any entry that is not a Vertex2d is
            // skipped.
            foreach (ObjectId vId in polyline2d)
            {
                var vertex = vId.GetObject(OpenMode.ForRead) as Vertex2d;
                if (vertex == null) continue;
                var pt = polyline2d.VertexPosition(vertex);
                PVV3dcoll.Add(pt);
            }
            Point3d vertexBase = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d p3Dv in PVV3dcoll)
            {
                if (vertexBase.X == Math.PI && vertexBase.Y == Math.PI && vertexBase.Z == Math.PI)
                {
                    vertexBase = p3Dv;
                    linepts.Add(p3Dv);
                }
                else
                {
                    if (GlueMath(vertexBase, p3Dv) >= 0.01)
                    {
                        vertexBase = p3Dv;
                        linepts.Add(p3Dv);
                    }
                }

            }
            return linepts;
        }

        private Point3dCollection GetPointsFromPolyline3d(Polyline3d polyline3d)
        {
            Point3dCollection linepts = new Point3dCollection();
            Point3dCollection PVV3dcoll = new Point3dCollection();
            // Entries that are not PolylineVertex3d are skipped. The remaining positions are
            // thinned at 0.01 in the same way as the other polyline readers.
            foreach (ObjectId vId in polyline3d)
            {
                var vertex = vId.GetObject(OpenMode.ForRead) as PolylineVertex3d;
                if (vertex == null) continue;
                var pt = vertex.Position;
                PVV3dcoll.Add(pt);
            }
            Point3d vertexBase = new Point3d(Math.PI, Math.PI, Math.PI);
            foreach (Point3d p3Dv in PVV3dcoll)
            {
                if (vertexBase.X == Math.PI && vertexBase.Y == Math.PI && vertexBase.Z == Math.PI)
                {
                    vertexBase = p3Dv;
                    linepts.Add(p3Dv);
                }
                else
                {
                    if (GlueMath(vertexBase, p3Dv) >= 0.01)
                    {
                        vertexBase = p3Dv;
                        linepts.Add(p3Dv);
                    }
                }

            }
            return linepts;
        }

        /// <summary>
        /// Follows the same selection and exact-type rules as SetExportDataPointsData, but checks
        /// only IsSelected and MinElv before opening the id. The formatting goes through
        /// CreateStringPointGroup.
        /// </summary>
        private void SetExportDataPointsGroupsData(ExportDisAndRegSettingsM settings)
        {
            List<string> linesPoints = new();

            using Transaction transaction = _c3DDataAccess.StartTransaction(out bool isNewTransaction, false);

            double x;
            double y;
            double z;

            foreach (SurfaceM surface in settings.SurfaceColl)
            {
                if (surface.IsSelected && surface.MinElv > 0)
                {
                    DBObject dbObject = transaction.GetObject(surface.AutocadId, OpenMode.ForRead);
                    System.Type objType = dbObject.GetType();

                    if (objType == typeof(BlockReference))
                    {
                        BlockReference b = dbObject as BlockReference;
                        if (b == null) continue;
                        x = b.Position.X;
                        y = b.Position.Y;
                        z = b.Position.Z;
                        string blockcisvPoint = CreateStringPointGroup(x, y, z, linesPoints.Count);
                        linesPoints.Add(blockcisvPoint);
                        continue;
                    }
                    else if (objType == typeof(DBPoint))
                    {
                        DBPoint p = dbObject as DBPoint;
                        if (p == null) continue;
                        x = p.Position.X;
                        y = p.Position.Y;
                        z = p.Position.Z;
                        string blockcisvPoint = CreateStringPointGroup(x, y, z, linesPoints.Count);
                        linesPoints.Add(blockcisvPoint);
                        continue;
                    }
                    else if (objType == typeof(CogoPoint))
                    {
                        CogoPoint c = dbObject as CogoPoint;
                        if (c == null) continue;
                        x = c.Location.X;
                        y = c.Location.Y;
                        z = c.Location.Z;
                        string blockcisvPoint = CreateStringPointGroup(x, y, z, linesPoints.Count);
                        linesPoints.Add(blockcisvPoint);
                        continue;
                    }


                }
            }

            if (isNewTransaction)
            {
                transaction.Commit();
            }
        }

        /// <summary>
        /// Uses the same four-column layout as CreateString: the index, X, Y and Z, each
        /// right-aligned in 10 characters.
        /// </summary>
        private string CreateStringPointGroup(double x, double y, double z, int i)
        {
            string big_generate_string = string.Empty;
            return string.Format(@"{0} {1} {2} {3}", LeftPad((i).ToString(), 10), LeftPad(x.ToString(), 10), LeftPad(y.ToString(), 10), LeftPad(z.ToString(), 10));
        }
    }
}
