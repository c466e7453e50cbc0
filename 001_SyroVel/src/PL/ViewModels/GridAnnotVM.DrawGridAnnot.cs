using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.GridAnnot;
using System;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace SyroVel.PL.ViewModels
{
    /// <summary>Line breaks of the grid report's log messages.</summary>
    internal static class bs
    {
        public static readonly string NL = Environment.NewLine;
    }

    public partial class GridAnnotVM
    {
        /// <summary>
        /// Draws the grid report of a grid volume surface: its grid lines (dashed objects) with the
        /// row letters and column numbers at their ends, a block per node with the design, existing
        /// and difference elevations, a block per cell with its cut and fill, and the cell and node
        /// tables to the right of the grid. Cells are the surface's own grid (spacing and
        /// orientation); a cell whose centre is off the surface is left out.
        /// </summary>
        private void DrawGridAnnot_v2(string surfaceName)
        {
            if (GetSurfacebyName(surfaceName) is not GridVolumeSurface gridSurface)
                return;
            double scale = _c3dSrv.GetDrawingScale();
            string layer = CreateLayer(Settings.GridAnnotationLayer);
            CreateLayer("RED1CIRCLE", 1, false);

            ObjectId nodeBlk = CreateAnnotationBlock();
            ObjectId cellBlk = CreateVolumeCellBlock();
            ObjectId endBlk = CreateGridLinesEndAnnotationBlock();

            TVolumeCellM[,] vol;
            TGridNodeM[,] grd;
            Extents3d ext;
            // The surfaces are read and the report drawn in one transaction, started after the
            // blocks, whose helpers end their own transactions.
            Transaction tr = _c3dSrv.StartTransaction(out var closeTransaction);
            try
            {
                var cgsrf = (GridVolumeSurface)tr.GetObject(gridSurface.ObjectId, OpenMode.ForRead);
                var gridPro = cgsrf.GetGridProperties();
                var volPro = cgsrf.GetVolumeProperties();
                double dRotAng = gridPro.Orientation;
                double dx = gridPro.SpacingX, dy = gridPro.SpacingY;

                // The grid's extent in its own axes, which are turned by the grid orientation.
                ext = cgsrf.GeometricExtents;
                double c = Math.Cos(dRotAng), s = Math.Sin(dRotAng);
                double uMin = double.MaxValue, uMax = double.MinValue, vMin = double.MaxValue, vMax = double.MinValue;
                foreach (var p in new[] { ext.MinPoint, new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, 0), ext.MaxPoint, new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0) })
                {
                    double u = p.X * c + p.Y * s, v = -p.X * s + p.Y * c;
                    uMin = Math.Min(uMin, u); uMax = Math.Max(uMax, u); vMin = Math.Min(vMin, v); vMax = Math.Max(vMax, v);
                }
                double u0 = Math.Floor(uMin / dx) * dx, v0 = Math.Floor(vMin / dy) * dy;
                int cols = Math.Max(1, (int)Math.Ceiling((uMax - u0) / dx - 1e-9));
                int rows = Math.Max(1, (int)Math.Ceiling((vMax - v0) / dy - 1e-9));

                // Rows (letters) run along the grid's Y axis, columns (numbers) along its X axis.
                vol = ClearTableCells_clear(new TVolumeCellM[rows + 1, cols + 1]);
                grd = ClearTableCells_clear1(new TGridNodeM[rows + 2, cols + 2]);
                for (int a = 0; a < rows; a++)
                {
                    for (int b = 0; b < cols; b++)
                    {
                        var po = new Point3d(u0 + b * dx, v0 + a * dy, 0);
                        var p1 = new Point3d(u0 + (b + 1) * dx, v0 + a * dy, 0);
                        var p2 = new Point3d(u0 + (b + 1) * dx, v0 + (a + 1) * dy, 0);
                        var p3 = new Point3d(u0 + b * dx, v0 + (a + 1) * dy, 0);
                        int row = a, col = b;
                        SetGrid(ref row, ref col, ref po, ref p1, ref p2, ref p3, ref dRotAng, ref cgsrf, ref vol, ref grd);
                        vol[a, b].CRow = GetRowLetter(ref row);
                    }
                }

                var baseSurface = (Surface)tr.GetObject(volPro.BaseSurface, OpenMode.ForRead);
                var compSurface = (Surface)tr.GetObject(volPro.ComparisonSurface, OpenMode.ForRead);
                for (int a = 0; a <= rows; a++)
                {
                    for (int b = 0; b <= cols; b++)
                    {
                        var node = grd[a, b];
                        int row = a;
                        node.CRow = GetRowLetter(ref row);
                        if (!node.BExist)
                            continue;
                        node.DTopz = ElevationOrNone(compSurface, node.Po);
                        node.DBotZ = ElevationOrNone(baseSurface, node.Po);
                        node.DDiff = node.DTopz != -999.0 && node.DBotZ != -999.0 ? node.DTopz - node.DBotZ : -999.0;
                    }
                }

                // Each cell is split into two triangles whose Z is the difference at its corners;
                // a corner off either surface takes the difference at the cell's centre.
                var tri = new TINVolTriangM();
                var par = new TINVolRepParametersM();
                for (int a = 0; a < rows; a++)
                {
                    for (int b = 0; b < cols; b++)
                    {
                        var cell = vol[a, b];
                        if (!cell.BExist)
                            continue;
                        double centre = ElevationOrNone(cgsrf, cell.Po);
                        var corners = new[] { grd[a, b], grd[a, b + 1], grd[a + 1, b + 1], grd[a + 1, b] };
                        cell.DCut = 0;
                        cell.DFill = 0;
                        foreach (var t in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } })
                        {
                            ClearTINVolTiangle(ref tri);
                            tri.Dx1 = corners[t[0]].DX; tri.Dy1 = corners[t[0]].DY; tri.DZ1 = corners[t[0]].DDiff != -999.0 ? corners[t[0]].DDiff : centre;
                            tri.Dx2 = corners[t[1]].DX; tri.Dy2 = corners[t[1]].DY; tri.DZ2 = corners[t[1]].DDiff != -999.0 ? corners[t[1]].DDiff : centre;
                            tri.DX3 = corners[t[2]].DX; tri.DY3 = corners[t[2]].DY; tri.DZ3 = corners[t[2]].DDiff != -999.0 ? corners[t[2]].DDiff : centre;
                            CalcAreas(ref tri);
                            GetItemVolumes(ref tri, ref par);
                            cell.DCut += Math.Abs(tri.DCutVol);
                            cell.DFill += Math.Abs(tri.DFillVol);
                        }
                    }
                }

                var blockTable = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                var btr = _c3dSrv.GetBlockTableRec(tr, blockTable, OpenMode.ForWrite);
                for (int a = 0; a <= rows; a++)
                {
                    var verts = new Point3dCollection();
                    for (int b = 0; b <= cols; b++)
                        verts.Add(ToWorld(u0 + b * dx, v0 + a * dy, c, s));
                    DrawDelLine(tr, btr, verts, layer, ResultBuffer_ObjDash);
                    int row = a;
                    DrawKeyAnnotVer(tr, btr, verts, endBlk, dRotAng, GetRowLetter(ref row), layer, scale, ResultBuffer_Title);
                }
                for (int b = 0; b <= cols; b++)
                {
                    var verts = new Point3dCollection();
                    for (int a = 0; a <= rows; a++)
                        verts.Add(ToWorld(u0 + b * dx, v0 + a * dy, c, s));
                    DrawDelLine(tr, btr, verts, layer, ResultBuffer_ObjDash);
                    DrawKeyAnnotHor(tr, btr, verts, endBlk, dRotAng, b, layer, scale, ResultBuffer_Title);
                }
                for (int a = 0; a < rows; a++)
                    for (int b = 0; b < cols; b++)
                        DrawLayoutAnnot(tr, btr, vol[a, b], cellBlk, dRotAng, layer, scale, ref ResultBuffer_Title);
                for (int a = 0; a <= rows; a++)
                    for (int b = 0; b <= cols; b++)
                        DrawNodeAnnot(tr, btr, grd[a, b], nodeBlk, dRotAng, layer, scale, ref ResultBuffer_Title);
                if (closeTransaction) tr.Commit();
            }
            finally
            {
                if (closeTransaction) tr.Dispose();
            }

            // The tables go to the right of the grid, the node table beside the cell table.
            var position = new Point3d(ext.MaxPoint.X + 20.0 * scale, ext.MaxPoint.Y, 0);
            double width = DrawVolumeCellTable(surfaceName, vol, position, scale, ResultBuffer_Title);
            DrawGridNodeTable(surfaceName, grd, new Point3d(position.X + width + 10.0 * scale, position.Y, 0), scale, ResultBuffer_Title);
        }

        /// <summary>A point of the grid's own axes in the drawing.</summary>
        private static Point3d ToWorld(double u, double v, double c, double s) => new Point3d(u * c - v * s, u * s + v * c, 0);

        /// <summary>The surface's elevation at the point, or -999 when the point is off it.</summary>
        private double ElevationOrNone(Surface surface, Point3d p)
        {
            try
            {
                return surface.FindElevationAtXY(p.X, p.Y);
            }
            catch (System.Exception)
            {
                return -999.0;
            }
        }
    }
}
