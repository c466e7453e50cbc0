/*
 * Draws a labelled coordinate frame around a paper-space viewport in the active AutoCAD drawing.
 * PaperSpaceCoordGrid is the entry point: it erases entities that an earlier run tagged with the
 * viewport's handle, registers the XData application and creates three layers. It then maps the
 * viewport's paper corners into model space through ps2ms to get an outline polyline.
 * createMSRectLayout draws an outer paper-space frame, and createIntervalsCoordGrid walks grid
 * coordinates at multiples of dInterval across the outline, maps each crossing back to paper space
 * with ms2ps, and passes both ends to createBorderText for ticks and labels. The helpers read
 * fields that PaperSpaceCoordGrid fills first (x1 to y2, _duShift, vpPlancgk, buff), so they must
 * run after it, and a method that opens its own transaction through the data-access service
 * commits it only when the service reports it as new.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using SyroVel.Core.Factories;
using SyroVel.Core.MVVM;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using static SyroVel.Models.ImportExportOmTablesSite.ImportExportOMTablesSiteExtDataM;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SyroVel.PL.Models.ViewGridAnnot;

/// <summary>
/// Holds the options for one annotation run, set through the properties before PaperSpaceCoordGrid
/// is called, plus working state that the drawing helpers share during that call.
/// </summary>
public class ViewPortCoordsFrameM : BaseM
{
    /// <summary>
    /// Prefixes for the messages logged when DeleteObjectsByXData or createBorderText catch an
    /// exception; the exception message and a period are appended.
    /// </summary>
    private const string DeleteByXDataErrorPrefix = "Failed to delete by X data: ";
    private const string AnnotateLineErrorPrefix  = "Failed to annotate start end of line: ";
    /// <summary>
    /// Target viewport. When it is null, PaperSpaceCoordGrid returns before touching the drawing.
    /// </summary>
    private Viewport          _oVp;
    /// <summary>
    /// Grid spacing. PaperSpaceCoordGrid divides the stored value by the viewport's CustomScale and
    /// createIntervalsCoordGrid truncates it, so a second call on the same instance starts from the
    /// already changed value: 100 at scale 0.5 becomes 200, then 400.
    /// </summary>
    private double            _dInterval;
    private bool              _bDrawLines;
    private bool              _bDrawViewportGrid;
    private bool              _bDrawSymbols;
    private bool              _bDrawNortz;
    /// <summary>
    /// When true, PaperSpaceCoordGrid calls DrawPolyline so that a red copy of the model-space
    /// outline stays in model space.
    /// </summary>
    private bool              _bAddPortPaperSpaceToModelSpace;
    /// <summary>
    /// Label height. PaperSpaceCoordGrid also derives the frame gap _duShift from it.
    /// </summary>
    private double            _dTextSize;
    /// <summary>
    /// x1, x2, y1 and y2 hold the viewport's paper-space extents (min X, max X, min Y, max Y). They
    /// are written in PaperSpaceCoordGrid and read by createMSRectLayout, DrawPolyline and the
    /// north block placement.
    /// </summary>
    private double            x1;
    private double            x2;
    private double            y1;
    private double            y2;
    /// <summary>
    /// Gap between the viewport edge and the outer frame. It defaults to 10 and is recomputed as
    /// five text heights, so the default text size of 2 also gives 10.
    /// </summary>
    private double            _duShift;
    /// <summary>
    /// _lpoInt, _lpoSym and _lpoBorder serve as layer names. _lpoBorder is also the registered
    /// XData application, and _lpoSym is also the name of the north-arrow block.
    /// </summary>
    private string            _lpoInt;
    private string            _lpoSym;
    private string            _lpoBorder;
    /// <summary>
    /// Outer frame built by createMSRectLayout. createBorderText intersects its tick rays with this
    /// polyline, so it must be set before any labels are drawn.
    /// </summary>
    private Polyline2d        vpPlancgk;
    /// <summary>
    /// XData given to every entity this class creates: application name _lpoBorder (code 1001),
    /// then the viewport handle (code 1000). DeleteObjectsByXData relies on that order. The buffer
    /// is created once here and appended to on each PaperSpaceCoordGrid call.
    /// </summary>
    private ResultBuffer      buff;
    readonly ILogService      m_logger      = App.GetService<ILogService>();
    readonly IC3DDataAccess   _objectAccess = App.GetService<IC3DDataAccess>();
    public Viewport oVp
    {
        get => _oVp;
        set => _oVp = value;
    }

    public double dInterval
    {
        get => _dInterval;
        set => _dInterval = value;
    }

    public bool bDrawLines
    {
        get => _bDrawLines;
        set => _bDrawLines = value;
    }

    public bool bDrawViewportGrid
    {
        get => _bDrawViewportGrid;
        set => _bDrawViewportGrid = value;
    }

    public bool bDrawSymbols
    {
        get => _bDrawSymbols;
        set => _bDrawSymbols = value;
    }

    public bool bDrawNortz
    {
        get => _bDrawNortz;
        set => _bDrawNortz = value;
    }

    public bool bAddPortPaperSpaceToModelSpace
    {
        get => _bAddPortPaperSpaceToModelSpace;
        set => _bAddPortPaperSpaceToModelSpace = value;
    }

    public double dTextSize
    {
        get => _dTextSize;
        set => _dTextSize = value;
    }

    /// <summary>
    /// Sets defaults: interval 100, text height 2, gap 10, every drawing option off and no
    /// viewport. The layer and application names are fixed here.
    /// </summary>
    public ViewPortCoordsFrameM()
    {
        oVp = null;
        dInterval = 100;
        dTextSize = 2;
        _duShift = 10;
        _lpoInt = "BORDER_keyInt"+"_v3";
        _lpoSym = "BORDER_keySym"+"_v3";
        _lpoBorder = "BORDER_keyBox"+"_v3";
        vpPlancgk = null;
        bDrawLines = false;
        bDrawSymbols = false;
        bDrawNortz = false;
        buff = new ResultBuffer();
    }
    /// <summary>
    /// Removes entities that carry XData under appName and whose first value after the application
    /// name equals value, here a viewport handle. Entities tagged for other viewports are left
    /// alone. Failures are logged, not thrown.
    /// </summary>
    private void DeleteObjectsByXData(string value, string appName)
    {
        try
        {
            // Поиск всех объектов с указанным XData
            SelectionFilter filter = new SelectionFilter(new TypedValue[2]
            {
                new TypedValue(0, "*"),
                new TypedValue(1001, appName)
            });
            // The filter matches any entity type (DXF 0 "*") with XData registered under appName
            // (DXF 1001). Any status other than OK, such as an empty selection, ends the method
            // with nothing erased.
            PromptSelectionResult selection = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(filter);
            if(selection.Status != PromptStatus.OK) return;
            
            ObjectId[] ObjIds = selection.Value.GetObjectIds();
            Transaction acTrans = _objectAccess.StartTransaction(out var isNewTransaction);
            // Удаление найденных объектов
            using(isNewTransaction ? acTrans : null)
            {
                foreach(ObjectId id in ObjIds)
                {
                    // The third argument opens the object even if it is already erased, and write
                    // mode is needed for Erase.
                    var entity = acTrans.GetObject(id, OpenMode.ForWrite, true) as Entity;
                    // Index 0 is the application name and index 1 is the handle string, matching
                    // the layout that buff writes.
                    string xval = entity.XData.AsArray()[1].Value.ToString();

                    if(string.Equals(xval, value))
                    {
                        // The erase belongs to the transaction and takes effect only if that
                        // transaction is committed, here or by the caller that owns it.
                        entity.Erase(true);
                    }
                }
                if(isNewTransaction) acTrans.Commit();
            }
        }
        catch(System.Exception e)
        {
            m_logger.Err(DeleteByXDataErrorPrefix + e.Message + ".");
        }
    }

    /// <summary>
    /// Entry point. It clears the previous annotation for oVp, prepares the application name,
    /// layers and XData, builds the temporary model-space outline, then draws the frame, grid
    /// ticks, labels and optional symbols in one transaction.
    /// </summary>
    public void PaperSpaceCoordGrid()
    {
        // Nothing is drawn without a viewport.
        if(this.oVp==null) return;
            
            
        // Удаление объектов из модели и листа если они созданы ранее
        DeleteObjectsByXData(oVp.Handle.ToString(), _lpoSym);
        // Entities from an earlier run carry buff, whose application name is _lpoBorder, so this
        // call is the one that matches them. Both calls run before anything new is tagged, so the
        // new entities are not erased.
        DeleteObjectsByXData(oVp.Handle.ToString(), _lpoBorder);

        // Применить регистрационное имя
        WriteRegApp(_lpoBorder);
        // The application must be registered before any entity receives XData under it, which is
        // why WriteRegApp runs first.
        buff.Add(new TypedValue(1001, _lpoBorder));
        buff.Add(new TypedValue(1000, oVp.Handle.ToString()));
            
        //расчет отступа от рамки
        _duShift = dTextSize * 5;
            
        // Создание слоев
        CreateLayer(this._lpoInt, 7, false);
        // CreateLayer adds each layer only if it is missing, with color 7 and not frozen. An
        // existing layer keeps its settings.
        CreateLayer(this._lpoSym, 7, false);
        CreateLayer(this._lpoBorder, 7, false);

        // Делит интервал на масштабный фактор вида
        _dInterval /= oVp.CustomScale;

        // By this point _dInterval has been divided by CustomScale: an interval of 100 with
        // CustomScale 0.5 becomes 200.
        Transaction loTrans = _objectAccess.StartTransaction(out bool isNewTransaction);
        using(isNewTransaction ? loTrans : null)
        {
            // The outline polyline goes into the block record that GetBlockTableRec returns, which
            // must be writable for AppendEntity.
            var bt = loTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
            using(var btr = _objectAccess.GetBlockTableRec(loTrans, bt, OpenMode.ForWrite))
            {
                // Viewport extents in paper space. They are copied into x1 to y2 for the frame
                // helpers.
                var min = oVp.GeometricExtents.MinPoint;
                var max = oVp.GeometricExtents.MaxPoint;
                // pnMax is the lower-right corner and pnMin the upper-left, so the points below
                // run min, lower-right, max, upper-left around the rectangle.
                var pnMax = new Point3d(max.X, min.Y, 0);
                var pnMin = new Point3d(min.X, max.Y, 0);
                x1 = min.X;
                x2 = max.X;
                y1 = min.Y;
                y2 = max.Y;
                var pPoints = new Point3dCollection();
                // Each paper corner goes through the inverse of ms2ps, so the outline lies in
                // model coordinates where grid values are measured.
                pPoints.Add(min.TransformBy(ps2ms(oVp)));
                pPoints.Add(pnMax.TransformBy(ps2ms(oVp)));
                pPoints.Add(max.TransformBy(ps2ms(oVp)));
                pPoints.Add(pnMin.TransformBy(ps2ms(oVp)));

                // Создайте объект Polyline2d с закрытым контуром
                var vpp = new Polyline2d(Poly2dType.SimplePoly, pPoints, 0, true, 0, 0, null);
                // The outline must be database-resident for the transaction;
                // createIntervalsCoordGrid then reads its extents and intersects lines with it.
                btr.AppendEntity(vpp);
                loTrans.AddNewlyCreatedDBObject(vpp, true);
                //добавление объекта разметки
                createMSRectLayout(loTrans, bt); 
                // Must follow createMSRectLayout, because the labels need vpPlancgk to find where
                // their ticks meet the frame.
                createIntervalsCoordGrid(loTrans, vpp);
                if(this.bAddPortPaperSpaceToModelSpace)
                {
                    // DrawPolyline receives the model-space corners and keeps a red, XData-tagged
                    // copy of the outline.
                    DrawPolyline(pPoints);
                }
                // Удаление объекта чтобы он не мешался под розлиновкой
                vpp.Erase();
            }

            // The outline vpp has been erased after use. All new entities are committed together
            // only when this method opened the transaction.
            if(isNewTransaction) loTrans.Commit();
        }
    }

    /// <summary>
    /// Builds a closed model-space polyline through the points given. It commits only a
    /// transaction it opened itself.
    /// </summary>
    public void DrawPolyline(Point3dCollection pCol)
    {
        //https://adndevblog.typepad.com/autocad/2012/06/create-a-closed-polyline-using-net.html
        Transaction acTrans = _objectAccess.StartTransaction(out var isNewTransaction);
        // The transaction is disposed here only when it was newly started. Otherwise the caller
        // owns it and commits it.
        using(isNewTransaction ? acTrans : null)
        {
            
            
            var bt = acTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
            var editor = Application.DocumentManager.MdiActiveDocument.Editor;
            var p2dc = new Point3dCollection();
            p2dc.Add(new Point3d(x1 - _duShift, y1 - _duShift, 0));
            p2dc.Add(new Point3d(x2 + _duShift, y1 - _duShift, 0));
            p2dc.Add(new Point3d(x2 + _duShift, y2 + _duShift, 0));
            p2dc.Add(new Point3d(x1 - _duShift, y2 + _duShift, 0));
            // Model space is opened for write regardless of the record GetBlockTableRec returns
            // elsewhere.
            var btr = acTrans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            
            
            // Closed simple polyline through pCol with zero width. ColorIndex 1 overrides the
            // layer color.
            var poly = new Polyline2d(Poly2dType.SimplePoly, pCol, 0, true, 0, 0, null);
            poly.ColorIndex = 1;
            // Tagging with buff lets the next PaperSpaceCoordGrid run for this viewport erase this
            // copy.
            poly.XData = buff;
            btr.AppendEntity(poly);
            acTrans.AddNewlyCreatedDBObject(poly, true);
      
            if(isNewTransaction) acTrans.Commit();
        }
    }

    /// <summary>
    /// Ensures a layer named sName exists and returns that name, or an empty string if an exception
    /// occurs. An existing layer is left unchanged, so iColor and isFrozen apply only to a layer
    /// created here.
    /// </summary>
    public string CreateLayer(string sName, int iColor = 7, bool isFrozen = false)
    {
        try
        {
            // This uses GetTransaction_v2 rather than StartTransaction, and it still commits only
            // when isNew is true.
            Transaction acTrans = _objectAccess.GetTransaction_v2(out var isNew);
            using(isNew ? acTrans : null)
            {
                var acLyrTbl = acTrans.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.LayerTableId, OpenMode.ForRead) as LayerTable;

                // проверка существования слоя
                var sLayerName = sName;
            
                if(acLyrTbl.Has(sLayerName) == false)
                {
                    var acLyrTblRec = new LayerTableRecord();

                    // Assign the layer the ACI color 1 and a name
                    acLyrTblRec.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                    acLyrTblRec.Name = sLayerName;
                
                    // The layer table was opened for read, so it must be upgraded before Add.
                    acLyrTbl.UpgradeOpen();

                    // Append the new layer to the layer table and the transaction
                    acLyrTbl.Add(acLyrTblRec);
                    // The record is registered with the transaction before its color is
                    // reassigned.
                    acTrans.AddNewlyCreatedDBObject(acLyrTblRec, true);
                
                    //back color
                    acLyrTblRec.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)iColor);         // на всякий на случай, когда перекрашиваем созданный слой
                    // The layer's final color is iColor, not ACI 1: 7 for every call in this
                    // class.
                    acLyrTblRec.IsFrozen = isFrozen;
                }

                if(isNew) acTrans.Commit();
            }
            // sName is returned whether the layer was created or already existed.
            return sName;
        }
        catch(System.Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Adds cname to the registered application table if absent. Entities cannot receive XData
    /// under an application name that is not in this table.
    /// </summary>
    public void WriteRegApp(string cname)
    {
        Transaction trans = _objectAccess.GetTransaction_v2(out var isNew);
        using(isNew ? trans : null)
        {
            var regAppTbl = trans.GetObject(Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
            if(!regAppTbl.Has(cname))
            {
                // The table is opened for read, upgraded to add the record, and downgraded again
                // before the record is registered with the transaction.
                regAppTbl.UpgradeOpen();
                var regAppTblRcd = new RegAppTableRecord();
                regAppTblRcd.Name = cname;
                regAppTbl.Add(regAppTblRcd);
                regAppTbl.DowngradeOpen();
                trans.AddNewlyCreatedDBObject(regAppTblRcd, true);
            }
            if(isNew) trans.Commit();
        }
    }

    /// <summary>
    /// Draws the outer paper-space frame as the viewport rectangle grown by _duShift on every side:
    /// extents 0..400 by 0..280 with gap 10 give corners from (-10,-10) to (410,290). The frame
    /// goes on layer _lpoInt, is tagged with buff, and is kept in vpPlancgk.
    /// </summary>
    private void createMSRectLayout(Transaction acTrans, BlockTable bt)
    {
        // The record is taken from the block table's PaperSpace entry, so the frame goes into the
        // paper-space layout.
        using var btr = acTrans.GetObject(bt[BlockTableRecord.PaperSpace], OpenMode.ForWrite) as BlockTableRecord;

        var p2dc = new Point3dCollection();
        p2dc.Add(new Point3d(x1 - _duShift, y1 - _duShift, 0));
        p2dc.Add(new Point3d(x2 + _duShift, y1 - _duShift, 0));
        p2dc.Add(new Point3d(x2 + _duShift, y2 + _duShift, 0));
        p2dc.Add(new Point3d(x1 - _duShift, y2 + _duShift, 0));

        // Создайте объект Polyline2d с закрытым контуром
        var vpp = new Polyline2d(Poly2dType.SimplePoly, p2dc, 0, true, 0, 0, null);
        vpp.Layer = this._lpoInt;
        vpp.XData = buff;
        btr.AppendEntity(vpp);
        acTrans.AddNewlyCreatedDBObject(vpp, true);
        // createBorderText reads this field later in the same run.
        vpPlancgk = vpp;
    }

    /// <summary>
    /// Draws grid ticks along the model-space outline. Returns false when no vertical grid line
    /// fits between the outline's X extents. Lines are collected even when bDrawLines is off,
    /// because the optional cross symbols are placed at their intersections.
    /// </summary>
    private bool createIntervalsCoordGrid(Transaction acTrans, Polyline2d borderpolyline)
    {
        // Both block definitions are ensured before drawing. The later calls return the existing
        // ids.
        createCrossBlock();
        createNortzBlock();
        var min = borderpolyline.GeometricExtents.MinPoint;
        var max = borderpolyline.GeometricExtents.MaxPoint;
        // The spacing is cut to a whole number: 200.7 becomes 200.
        dInterval = Math.Truncate(dInterval);
        // The first vertical line sits at min.X plus coordRemain. If that already lies past max.X,
        // nothing is drawn. Only the X range is checked here.
        if(min.X + coordRemain(min.X, dInterval) > max.X)
            return false;

        // Проход по осям X и создание линий
        var bt = acTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
        var btr = acTrans.GetObject(bt[BlockTableRecord.PaperSpace], OpenMode.ForWrite) as BlockTableRecord;
        
        List<Line> vplinesX = new List<Line>();
        List<Line> vplinesY = new List<Line>();
        double ang = 0;

        // Линии вдоль оси X
        for(var x = min.X + coordRemain(min.X, dInterval); x <= max.X; x += dInterval)
        {
            // The test line reaches 1000 units past the outline's extents, and ExtendBoth treats
            // it as unbounded anyway.
            var p1 = new Point3d(x, min.Y - 1000, 0);
            var p2 = new Point3d(x, max.Y + 1000, 0);
            var line = new Line(p1, p2);
            var intpts = new Point3dCollection();
            line.IntersectWith(borderpolyline, Intersect.ExtendBoth, intpts, (IntPtr)0, (IntPtr)0);
            // A grid line that touches the outline at fewer than two points gets no tick or label.
            if(intpts.Count > 1)
            {
                Point3d p11, p22;
                // The crossings are ordered by Y so that p11 is the lower end, then both are
                // mapped to paper space.
                if(intpts[0].Y < intpts[1].Y)
                {
                    p11 = intpts[0].TransformBy(ms2ps(oVp));
                    p22 = intpts[1].TransformBy(ms2ps(oVp));
                }
                else
                {
                    p11 = intpts[1].TransformBy(ms2ps(oVp));
                    p22 = intpts[0].TransformBy(ms2ps(oVp));
                }
                
                // ang keeps the last grid line's direction turned back by 90 degrees. The Y loop
                // overwrites it, and the symbol blocks below use the final value.
                var lineAngle = MathUtils.AngleFromXaxis(p11, p22);
                ang = lineAngle-Math.PI/2;
                line = new Line(p11, p22);
                // The paper-space segment is kept on layer _lpoSym for the cross search and is
                // added to the drawing only when bDrawLines is set.
                line.Layer = this._lpoSym;
                vplinesX.Add(line);
                if(this.bDrawLines)
                {
                    line.XData = buff;
                    btr.AppendEntity(line);
                    acTrans.AddNewlyCreatedDBObject(line, true);

                }
                //Подписи на границах
                createBorderText(acTrans, btr, p11, p22, lineAngle, x, true);
                createBorderText(acTrans, btr, p11, p22, lineAngle, x, false);
            }
        }

        // Линии вдоль оси Y
        for(var y = min.Y + coordRemain(min.Y, dInterval); y <= max.Y; y += dInterval)
        {
            // Horizontal test lines are built the same way, 1000 units past the X extents.
            var p1 = new Point3d(min.X - 1000, y, 0);
            var p2 = new Point3d(max.X + 1000, y, 0);
            var line = new Line(p1, p2);
            var intpts = new Point3dCollection();
            line.IntersectWith(borderpolyline, Intersect.ExtendBoth, intpts, (IntPtr)0, (IntPtr)0);
            if(intpts.Count > 1)
            {
                Point3d p11, p22;
                double angl = 0;
                // Ordered by X, larger first, so p11 is the higher-X crossing before both are
                // mapped to paper space.
                if(intpts[0].X > intpts[1].X)
                {
                    p11 = intpts[0].TransformBy(ms2ps(oVp));
                    p22 = intpts[1].TransformBy(ms2ps(oVp));
                }
                else
                {
                    p11 = intpts[1].TransformBy(ms2ps(oVp));
                    p22 = intpts[0].TransformBy(ms2ps(oVp));
                }
                angl = MathUtils.AngleFromXaxis(p11, p22);
                // Unlike the X loop, ang takes the horizontal line's own angle.
                ang = angl;
                line = new Line(p11, p22);
                line.Layer  = this._lpoSym;
                vplinesY.Add(line);
                if(this.bDrawLines)
                {
                    line.XData = buff;
                    btr.AppendEntity(line);
                    acTrans.AddNewlyCreatedDBObject(line, true);
                }
                //Подписи на границах
                createBorderText(acTrans, btr, p11, p22, angl, y);
                createBorderText(acTrans, btr, p11, p22, angl, y, false);
            }
        }


        // A cross block is placed wherever a horizontal and a vertical segment actually meet.
        // OnBothOperands ignores extensions, so crossings outside either segment are skipped.
        if(bDrawViewportGrid)
        {
            var symblockId = createCrossBlock();
            // ObjectId.Null means the block could not be created, and then no crosses are placed.
            if(symblockId != ObjectId.Null)
            {
                foreach(var lv in vplinesY)
                {
                    foreach(var lh in vplinesX)
                    {
                        var bintereptionspoints = new Point3dCollection();
                        lh.IntersectWith(lv, Intersect.OnBothOperands, bintereptionspoints, (IntPtr)0, (IntPtr)0);
                        if(bintereptionspoints.Count > 0)
                        {
                            foreach(var bintereptionpoint in bintereptionspoints)
                            {
                                var br = new BlockReference((Point3d)bintereptionpoint, symblockId);
                                // Every cross uses the single angle ang left over from the loops.
                                br.Rotation = ang;
                                br.ScaleFactors = new Scale3d(1.0, 1.0, 1.0);
                                br.Layer = this._lpoSym;
                                br.XData = buff;
                                btr.AppendEntity(br);
                                acTrans.AddNewlyCreatedDBObject(br, true);
                            }
                        }
                    }
                }
            }
        }

        // The north block goes 50 units inside the viewport's top-right paper corner: extents up
        // to (400,280) place it at (350,230).
        if(bDrawNortz)
        {
            var nortzBlockId = createNortzBlock();
            if(nortzBlockId != ObjectId.Null)
            {
                var br = new BlockReference(new Point3d(x2 - 50, y2 - 50, 0), nortzBlockId);
                // It is turned half a turn from ang.
                br.Rotation = ang + Math.PI;
                br.ScaleFactors = new Scale3d(1.0, 1.0, 1.0);
                br.Layer = this._lpoSym;
                br.XData = buff;
                btr.AppendEntity(br);
                acTrans.AddNewlyCreatedDBObject(br, true);
            }
        }

        // True means the grid pass ran, even if no grid line crossed the outline.
        return true;
    }

    /// <summary>
    /// Draws one tick and its labels at a grid line's end. A ray of 1000 units is cast outward from
    /// pStart against the line direction, or from pEnd along it. Where the ray meets the frame
    /// vpPlancgk, a tick runs from the end to the frame and the labels sit at its midpoint. If the
    /// ray misses the frame, nothing is drawn. Exceptions are logged.
    /// </summary>
    private void createBorderText(Transaction acTrans, BlockTableRecord btr, Point3d pStart, Point3d pEnd, double ang, double x, bool isStart = true)
    {
        try
        {
            // x is split for display: for 12345.6, xstr is "012" and ystr is "345".
            var xstr = xval(x);
            var ystr = yval(x);
            // The origin is only a placeholder. Both branches below replace it.
            var tp = Point3d.Origin;
            if(isStart)
                tp = PolarPoint(pStart, ang + Math.PI, 1000);
            else
                tp = PolarPoint(pEnd, ang, 1000);
            var lv = new Point3dCollection();
            Line l;
            if(isStart)
                l = new Line(pStart, tp);
            else
                l = new Line(pEnd, tp);
            // Only actual crossings of the bounded ray with the frame count.
            l.IntersectWith(vpPlancgk, Intersect.OnBothOperands, lv, (IntPtr)0, (IntPtr)0);
            if(lv.Count > 0)
            {
                // The first crossing becomes the tick's outer end.
                tp = lv[0];
                var tp2 = Point3d.Origin;
                if(isStart)
                {
                    l = new Line(pStart, tp);
                    // Labels are anchored halfway along the tick: an end at (0,0) and a frame
                    // point at (0,10) give (0,5).
                    tp2 = pStart + pStart.GetVectorTo(tp) * 0.5;
                }
                else
                {
                    l = new Line(pEnd, tp);
                    tp2 = pEnd + pEnd.GetVectorTo(tp) * 0.5;
                }
                l.Layer = this._lpoInt;
                l.XData = buff;
                btr.AppendEntity(l);
                acTrans.AddNewlyCreatedDBObject(l, true);
                
                // AlignItem
                var plt = Matrix3d.Displacement(tp2.GetVectorTo(PolarPoint(tp2, ang - Math.PI / 2, dTextSize * 0.25)));
                // Ticks are drawn in every case. Texts are drawn only when bDrawSymbols is true.
                if(bDrawSymbols)
                {
                    var dbText = new DBText();
                    dbText.TextString = xstr;
                    dbText.Height = dTextSize;
                    // With baseline alignment plus the offset, the thousands part sits on one side
                    // of the tick.
                    dbText.VerticalMode = TextVerticalMode.TextBase;
                    dbText.HorizontalMode = TextHorizontalMode.TextCenter;
                    dbText.Position = tp2;
                    dbText.AlignmentPoint = tp2;
                    dbText.Rotation = ang + Math.PI;
                    dbText.Layer = this._lpoInt;
                    dbText.TransformBy(plt);
                    dbText.XData = buff;
                    btr.AppendEntity(dbText);
                    acTrans.AddNewlyCreatedDBObject(dbText, true);
                    dbText = new DBText();
                    dbText.TextString = ystr;
                    dbText.Height = dTextSize;
                    // Top alignment and the inverse offset put the remainder part on the opposite
                    // side.
                    dbText.VerticalMode = TextVerticalMode.TextTop;
                    dbText.HorizontalMode = TextHorizontalMode.TextCenter;
                    dbText.Position = tp2;
                    dbText.AlignmentPoint = tp2;
                    dbText.Rotation = ang + Math.PI;
                    dbText.TransformBy(plt.Inverse());
                    dbText.Layer = this._lpoInt;
                    dbText.XData = buff;
                    btr.AppendEntity(dbText);
                    acTrans.AddNewlyCreatedDBObject(dbText, true);
                }
            }
        }
        catch(System.Exception e)
        {
            m_logger.Err(AnnotateLineErrorPrefix + e.Message + ".");
        }
    }

    /// <summary>
    /// Returns the point at distance along angle (radians from +X) and keeps the base Z: (1,2,5) at
    /// π/2 and 10 gives (1,12,5).
    /// </summary>
    public Point3d PolarPoint(Point3d basepoint, double angle, double distance)
    {
        return new Point3d(basepoint.X + distance * Math.Cos(angle), basepoint.Y + distance * Math.Sin(angle), basepoint.Z);
    }

    /// <summary>
    /// Builds the matrix that takes model (WCS) points to the viewport's paper coordinates. It
    /// composes the view target, twist, view axes and view center into a display-to-world matrix,
    /// inverts it, applies the optional perspective matrix, then scales and shifts display units
    /// into paper units.
    /// </summary>
    public static Matrix3d ms2ps(Viewport pVp)
    {
        //https://www.cadtutor.net/forum/topic/98669-view-aligned-viewports/page/2/#comment-926598
        Vector3d viewDir = pVp.ViewDirection;
        Point3d viewCtr   = new Point3d(pVp.ViewCenter.X, pVp.ViewCenter.Y, 0d);
        Point3d tworTrg   = pVp.ViewTarget;
        Point3d vpCtr     = pVp.CenterPoint;
        double  twAng     = -pVp.TwistAngle;
        double  dViewH    = pVp.ViewHeight;
        double  dVpH      = pVp.Height;
        double  dVpW      = pVp.Width;
        // Model units per paper unit: a view height of 1000 shown in a viewport 100 high gives 10.
        double  mscale    = dViewH / dVpH;
        double  lens      = pVp.LensLength;
        Vector3d vdir = viewDir.GetNormal();
        // up is zero when the view direction is parallel to Z, as in a plan view, and then the
        // branches below substitute fixed axes.
        Vector3d up = Vector3d.ZAxis.CrossProduct(viewDir);
        Vector3d dirx, diry;
        if(!up.IsZeroLength())
        {
            up = up.GetNormal();
            // diry is completed from vdir and up, which gives the three axes of the display
            // system.
            diry = vdir.CrossProduct(up);
        }
        // If we are looking up or down we us the World
        // Y-Axis as the viewport y-axis
        else if(vdir.Z < 0)
        {
            // we are looking up
            up = Vector3d.XAxis * -1;
            diry = Vector3d.YAxis;
            vdir = Vector3d.ZAxis * -1;
        }
        else
        {
            up = Vector3d.XAxis;
            diry = Vector3d.YAxis;
            vdir = Vector3d.ZAxis;
        }

        {
            // Scaling by mscale about the viewport center and then shifting by minus that center
            // maps a paper point to its scaled offset. The inverse used at the end maps a display
            // offset of 50 with mscale 10 to 5 paper units from the viewport center.
            var Mcs2mcs = Matrix3d.Displacement(Point3d.Origin - vpCtr) *
                          Matrix3d.Scaling(mscale, vpCtr);
            var Mdcs2ucs = Matrix3d.Displacement(viewCtr - Point3d.Origin);
            // The view axes are aligned onto the world axes after ViewCenter has been added to the
            // display point.
            Mdcs2ucs = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, Point3d.Origin, up, diry, vdir) * Mdcs2ucs;
            var Mucs2wcs = Matrix3d.Displacement(tworTrg - Point3d.Origin);

            // Rotate around Z and viewDir

            Mucs2wcs = Matrix3d.Rotation(twAng, vdir, tworTrg) * Mucs2wcs;
            // Twist rotation about the view direction through the target, then the move to the
            // target, finish the display-to-world chain.
            Mdcs2ucs = Mucs2wcs * Mdcs2ucs;
            // Identity unless the viewport's perspective is on.
            Matrix3d viewAlign = Matrix3d.Identity;

            // Apply perspective distortion if required
            if(pVp.PerspectiveOn)
            {
                double vpH  = dViewH;                               // высота вида
                double vpW  = dVpW / dVpH;                          // соотношение сторон видового экрана
                double lensMm  = 1d / 42;
                double F    = vpH * lens * Math.Sqrt(1 + vpW * vpW) * lensMm;   // расстояние от наблюдателя до видовой плоскости
                
                double vdl  = viewDir.Length;                       // длина вдоль взгляда (без учета перспективы)
                double zmax = vdl;                                  // Максимальное расстояние от цели до наблюдателя (zmax)
                double zmin = vdl - F;                              // Минимальное расстояние от цели до наблюдателя (zmin)
                double D     = F;                                   // D = focal distance от наблюдателя до видовой плоскости

                double a11 = 1.0, a12 = 0.0, a13 = 0.0, a14 = 0.0;
                double a21 = 0.0, a22 = 1.0, a23 = 0.0, a24 = 0.0;
                double a31 = 0.0, a32 = 0.0, a33 = (D -  zmin) / D, a34 = -1.0 / D;
                double a41 = 0.0, a42 = 0.0, a43 = (zmin * (zmax - D)) / D, a44 = zmax / D;
                // The array lists the a-values column by column, in the order Matrix3d receives
                // them.
                double[] arr =
                {   a11, a21, a31, a41,
                    a12, a22, a32, a42,
                    a13, a23, a33, a43,
                    a14, a24, a34, a44 };

                viewAlign = new Matrix3d(arr);
            }
            

            // Applied right to left: world to display, perspective, then display to paper.
            var retmatrix = Mcs2mcs.Inverse() * viewAlign * Mdcs2ucs.Inverse();

            return retmatrix;
        }
    }

    /// <summary>
    /// Inverse of ms2ps, mapping paper points into model space. PaperSpaceCoordGrid uses it for the
    /// viewport corners.
    /// </summary>
    public static Matrix3d ps2ms(Viewport pVp)
    {
        // https://help.autodesk.com/view/ACD/2025/ENU/?guid=GUID-0F812A38-7544-4D2F-97D7-D8C393D1D9FC#GUID-0F812A38-7544-4D2F-97D7-D8C393D1D9FC__HELPS-GUID-93562393-37EC-4F7A-A0D1-4F7422085DEA__BODY
        // https://help.autodesk.com/view/ACAD/2024/ENU/?guid=GUID-GUID-17E38E6C-F329-4011-8994-8342DAEE2BF1__BODY__3458F2C2-5E5C-49FC-ACA5-9FF9D2424A52
        return ms2ps(pVp).Inverse();
    }
    /// <summary>
    /// Thousands, truncated as yval's units are and padded to three digits: 12345.6 gives "012",
    /// and 12600 gives "012".
    /// </summary>
    private string xval(double n)
    {
        // A cast truncates toward zero: -1500 gives -1, formatted "-001".
        var r = ((int)(n / 1000)).ToString("000");
        return r;
    }

    /// <summary>
    /// Units within the thousand, truncated: 12345.6 gives "345".
    /// </summary>
    private string yval(double n)
    {
        int thousands = (int)(n / 1000);
        // For -1500 this is -1500 minus -1000, formatted "-500".
        return ((int)n - thousands * 1000).ToString("000");
    }

    private double coordRemain(double n, double d)
    {
        // Distance from n up to the next multiple of d strictly above it: n 1234 and d 100 give 13
        // minus 12.34, times 100, which is 66, so the first line is at 1300. An exact multiple
        // such as 1200 gives 100. For -1234 the cast gives -12, so the result is 134 and the first
        // line is -1100.
        var r = (int)(n / d) + 1 - n / d;
        return r * d;
    }

    /// <summary>
    /// Check block with unique name in blocktable, if exise return BlockId
    /// if not exist create block with specifical layer and entity from coolection 
    /// return BlockID
    /// </summary>
    /// <returns></returns>
    private ObjectId createTestBlock()
    {
        var resultid = ObjectId.Null;
        try
        {
            Transaction acTrans = _objectAccess.StartTransaction(out var isNew);
            using(isNew ? acTrans : null)
            {
                var bt = acTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                var btblock = _objectAccess.GetBlockTableRec(acTrans, bt, OpenMode.ForWrite);
                btblock.Name = "TestCooBlock_v1";
                btblock.Origin = new Point3d(0, 0, 0);
                btblock.Units = UnitsValue.Undefined;
                btblock.Annotative = AnnotativeStates.True;
                // The lines are built only when no block named TestCooBlock_v1 exists. Otherwise
                // the existing id is returned.
                if(bt.Has("TestCooBlock_v1") == false)
                {
                    bt.UpgradeOpen();
                    bt.Add(btblock);
                    bt.DowngradeOpen();
                    var l1 = new Line(new Point3d(-5, 0, 0), new Point3d(5, 0, 0));
                    var l2 = new Line(new Point3d(0, -5, 0), new Point3d(0, 5, 0));
                    // BORDER_EquipmentOpenings comes from the static import. Color index 0 makes
                    // the lines take the color of the inserting reference.
                    l1.Layer = BORDER_EquipmentOpenings;
                    l2.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    l2.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);
                    btblock.AppendEntity(l2);
                    acTrans.AddNewlyCreatedDBObject(l2, true);
                    acTrans.AddNewlyCreatedDBObject(btblock, true);
                    resultid = btblock.ObjectId;
                }
                else
                {
                    //если уже существует
                    resultid = bt["TestCooBlock_v1"];
                }

                if(isNew) acTrans.Commit();
            }
        }
        catch(System.Exception e)
        {
            m_logger.Err("Failed to create block: " + e.Message);
            resultid = ObjectId.Null;
        }

        return resultid;
    }

    /// <summary>
    /// Returns the id of block TestCooBlock_v1, creating it if absent as an annotative cross of two
    /// 10-unit lines centered on the origin. Returns ObjectId.Null on any exception, which makes
    /// createIntervalsCoordGrid skip the cross symbols.
    /// </summary>
    private ObjectId createCrossBlock()
    {
        var resultid = ObjectId.Null;
        try
        {
            Transaction acTrans = _objectAccess.StartTransaction(out var isNew);
            using(isNew ? acTrans : null)
            {
                var bt = acTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                var btblock = new BlockTableRecord();
                btblock.Name = "TestCooBlock_v1";
                btblock.Origin = new Point3d(0, 0, 0);
                btblock.Units = UnitsValue.Undefined;
                btblock.Annotative = AnnotativeStates.True;
                if(bt.Has("TestCooBlock_v1") == false)
                {
                    bt.UpgradeOpen();
                    // The record is added to the table before entities are appended, so the lines
                    // go into a database-resident block.
                    bt.Add(btblock);
                    bt.DowngradeOpen();
                    var l1 = new Line(new Point3d(-5, 0, 0), new Point3d(5, 0, 0));
                    var l2 = new Line(new Point3d(0, -5, 0), new Point3d(0, 5, 0));
                    l1.Layer = BORDER_EquipmentOpenings;
                    l2.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    l2.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);
                    btblock.AppendEntity(l2);
                    acTrans.AddNewlyCreatedDBObject(l2, true);
                    // The block record is registered with the transaction after its contents.
                    acTrans.AddNewlyCreatedDBObject(btblock, true);
                    resultid = btblock.ObjectId;
                }
                else
                {
                    //если уже существует
                    resultid = bt["TestCooBlock_v1"];
                }

                if(isNew) acTrans.Commit();
            }
        }
        catch(System.Exception e)
        {
            m_logger.Err("Failed to create block: " + e.Message);
            resultid = ObjectId.Null;
        }

        return resultid;
    }

    /// <summary>
    /// Returns the id of a block named _lpoSym, built if absent from three lines and a filled
    /// triangle, or ObjectId.Null on an exception.
    /// </summary>
    private ObjectId createWestArrow()
    {
        var resultid = ObjectId.Null;
        try
        {
            Transaction acTrans = _objectAccess.StartTransaction(out var isNew);
            using(isNew ? acTrans : null)
            {
                var bt = acTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                var btblock = _objectAccess.GetBlockTableRec(acTrans, bt, OpenMode.ForRead);
                btblock.Name = _lpoSym;
                btblock.Origin = new Point3d(0, 0, 0);
                btblock.Units = UnitsValue.Undefined;
                btblock.Annotative = AnnotativeStates.True;
                if(bt.Has(_lpoSym) == false)
                {
                    bt.UpgradeOpen();
                    bt.Add(btblock);
                    bt.DowngradeOpen();
                    var l1 = new Line(new Point3d(0, -15, 0), new Point3d(-6, -25, 0));

                    l1.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);
                    l1 = new Line(new Point3d(-6, -25, 0), new Point3d(0, 25, 0));
                    l1.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);
                    l1 = new Line(new Point3d(-6, -25, 0), new Point3d(0, 25, 0));
                    l1.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);

                    // A Solid built from three points is a filled triangle.
                    var s1 = new Solid(new Point3d(0, 25, 0), new Point3d(0, -15, 0), new Point3d(6, -25, 0));
                    s1.Layer = BORDER_EquipmentOpenings;
                    s1.ColorIndex = 0;
                    btblock.AppendEntity(s1);
                    acTrans.AddNewlyCreatedDBObject(s1, true);

                    acTrans.AddNewlyCreatedDBObject(btblock, true);
                    resultid = btblock.ObjectId;
                }
                else
                {
                    //если уже существует
                    resultid = bt[_lpoSym];
                }

                if(isNew) acTrans.Commit();
            }
        }
        catch(System.Exception e)
        {
            m_logger.Err("Failed to create block: " + e.Message);
            resultid = ObjectId.Null;
        }

        return resultid;
    }

    /// <summary>
    /// Returns the id of the north-arrow block named _lpoSym, the same string as the symbol layer,
    /// creating it if absent. Its geometry spans about 50 units in Y (-25 to 25): outline lines on
    /// the left and a filled triangle on the right of the Y axis. Returns ObjectId.Null on an
    /// exception, which makes the north symbol skipped.
    /// </summary>
    private ObjectId createNortzBlock()
    {
        var resultid = ObjectId.Null;
        try
        {
            Transaction acTrans = _objectAccess.StartTransaction(out var isNew);
            using(isNew ? acTrans : null)
            {
                var bt = acTrans.GetObject(_objectAccess.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                var btblock = new BlockTableRecord();
                btblock.Name = _lpoSym;
                btblock.Origin = new Point3d(0, 0, 0);
                btblock.Units = UnitsValue.Undefined;
                btblock.Annotative = AnnotativeStates.True;
                if(bt.Has(_lpoSym) == false)
                {
                    bt.UpgradeOpen();
                    bt.Add(btblock);
                    bt.DowngradeOpen();
                    var l1 = new Line(new Point3d(0, -15, 0), new Point3d(-6, -25, 0));
                    l1.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);
                    l1 = new Line(new Point3d(-6, -25, 0), new Point3d(0, 25, 0));
                    l1.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);
                    l1 = new Line(new Point3d(-6, -25, 0), new Point3d(0, 25, 0));
                    l1.Layer = BORDER_EquipmentOpenings;
                    l1.ColorIndex = 0;
                    btblock.AppendEntity(l1);
                    acTrans.AddNewlyCreatedDBObject(l1, true);

                    // The filled half runs from the tip at (0,25) down to (6,-25).
                    var s1 = new Solid(new Point3d(0, 25, 0), new Point3d(0, -15, 0), new Point3d(6, -25, 0));
                    s1.Layer = BORDER_EquipmentOpenings;
                    s1.ColorIndex = 0;
                    btblock.AppendEntity(s1);
                    acTrans.AddNewlyCreatedDBObject(s1, true);

                    acTrans.AddNewlyCreatedDBObject(btblock, true);
                    resultid = btblock.ObjectId;
                }
                else
                {
                    //если уже существует
                    resultid = bt[_lpoSym];
                }

                // A block created here becomes visible to callers only after this commit, or after
                // the owning caller commits.
                if(isNew) acTrans.Commit();
            }
        }
        catch(System.Exception e)
        {
            m_logger.Err("Failed to create block: " + e.Message);
            resultid = ObjectId.Null;
        }

        return resultid;
    }
}
