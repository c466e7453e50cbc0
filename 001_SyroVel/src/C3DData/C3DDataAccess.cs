/*
 * Gives the plug-in's dialogs and commands access to the drawing that is active in the running
 * AutoCAD/Civil 3D session. Many methods run their work through InTransaction. It reuses the top
 * transaction of the active database's transaction manager when one is open, and otherwise starts,
 * commits and disposes its own, so callers can nest these methods inside their own transaction or
 * call them alone. Layer, text style and registered-application lookups create table records on
 * demand, and the xdata built by CreateXData is what DeleteByXData later matches. The Get...Data
 * methods gather surface, alignment, profile, layer and block names into dialog models, with
 * export paths derived from the drawing's file name.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using System.Globalization;
using System.Runtime.CompilerServices;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.DisAndRegToDrawing;
using System.Collections.ObjectModel;
using SyroVel.Services;
using SyroVel.PL.Models.ExportDisAndReg;
using SyroVel.PL.Models.Surface2Dis;

namespace SyroVel.C3DData
{
    /// <summary>
    /// The plug-in's access to the active drawing: transactions, tables, layers, xdata and the
    /// Civil 3D objects, opened by name.
    /// </summary>
    public partial class C3DDataAccess : IC3DDataAccess
    {
        /// <summary>
        /// With virtualTransaction a new transaction is started even when one is open.
        /// </summary>
        public Transaction StartTransaction(out bool isNew, bool virtualTransaction = false) => GetTransaction(out isNew, virtualTransaction);

        /// <summary>
        /// Same as GetTransaction without forcing. isTCommit is true only when a new transaction
        /// was started, and then the caller must commit and dispose it.
        /// </summary>
        public Transaction GetTransaction_v2(out bool isTCommit) => GetTransaction(out isTCommit);

        /// <summary>
        /// Resolved at each call, so every table lookup here follows whichever drawing is active at
        /// that moment.
        /// </summary>
        public Database GetDatabase() => GetDocument().Database;

        public Document GetDocument() => Application.DocumentManager.MdiActiveDocument;

        /// <summary>
        /// Nested calls share the top transaction. isTCommit tells the caller whether it owns the
        /// returned transaction and so must commit and dispose it. forceCommit starts a new nested
        /// transaction even when one is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Transaction GetTransaction(out bool isTCommit, bool forceCommit = false)
        {
            TransactionManager tMngr = GetActiveDocTransactionMngr();
            Transaction tCurrent = tMngr.TopTransaction;
            // With no open transaction, or forceCommit true, a new one is started and isTCommit is
            // true. Otherwise the open transaction is handed back and isTCommit is false.
            if (tCurrent == null || forceCommit)
            {
                isTCommit = true;
                return tMngr.StartTransaction();
            }
            isTCommit = false;
            return tCurrent;
        }

        /// <summary>Runs work in the caller's open transaction, else in one of its own that is committed
        /// after it, or ended without commit when the work throws.</summary>
        private T InTransaction<T>(Func<Transaction, T> work)
        {
            // own is true only when no transaction was open, so only then does this helper end the
            // transaction.
            Transaction t = GetTransaction(out bool own);
            try
            {
                T result = work(t);
                // A caller's transaction is left for that caller to commit. If work throws, Commit
                // is skipped and the own transaction is disposed uncommitted, which drops its
                // changes.
                if (own) t.Commit();
                return result;
            }
            finally
            {
                if (own) t.Dispose();
            }
        }

        /// <summary>
        /// Wraps the action in a function that returns null so the generic helper can run it.
        /// </summary>
        private void InTransaction(Action<Transaction> work) => InTransaction<object?>(t => { work(t); return null; });

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BlockTable GetBlockTable(Transaction t, OpenMode mode)
        {
            // Opened through the given transaction, so it stays valid only while that transaction
            // lives.
            return (BlockTable)t.GetObject(GetActiveDocBlockTableId(), mode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BlockTableRecord GetBlockTableRec(Transaction t, BlockTable bt, OpenMode mode)
        {
            // Always resolves the active drawing's model space. The result is null if the id does
            // not open as a BlockTableRecord.
            ObjectId blTblRecId = SymbolUtilityServices.GetBlockModelSpaceId(Application.DocumentManager.MdiActiveDocument.Database);
            return t.GetObject(blTblRecId, mode) as BlockTableRecord;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SettingsSurface GetCivilSurfaceSettings()
        {
            return CivilApplication.ActiveDocument.Settings.GetSettings<SettingsSurface>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Surface OpenSurface(string surfaceName, OpenMode mode)
        {
            // The Select is lazy, so surfaces are opened in the given mode only up to the first
            // exact, case-sensitive name match. The result is null when no surface has that name.
            return InTransaction(t => CivilApplication.ActiveDocument.GetSurfaceIds().Cast<ObjectId>().Select(id => (Surface)t.GetObject(id, mode)).FirstOrDefault(s => s.Name == surfaceName)!);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectId Create3DPoly(Point3dCollection points, string? layerName = null)
        {
            return InTransaction(t =>
            {
                // A simple 3D polyline through the points in order; false leaves it open.
                var poly = new Polyline3d(Poly3dType.SimplePoly, points, false);
                // CreateLayer joins this open transaction, so the layer exists before the polyline
                // is assigned to it.
                if (layerName != null) poly.Layer = CreateLayer(layerName);
                // Appended to model space, opened for write only for this append.
                ObjectId id = GetBlockTableRec(t, GetBlockTable(t, OpenMode.ForRead), OpenMode.ForWrite).AppendEntity(poly);
                // Registers the new polyline with the transaction so that the commit keeps it in
                // the drawing.
                t.AddNewlyCreatedDBObject(poly, true);
                return id;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Zoom(Point3d min, Point3d max, Point3d center = default, double factor = 1)
        {
            // Without an extent the view is centred on center; the factor shrinks the view, so
            // 2 shows the drawing twice as large.
            Editor ed = GetDocument().Editor;
            using ViewTableRecord view = ed.GetCurrentView();
            // With an extent, the view fits it. For example, min (0,0) and max (100,50) give
            // centre (50,25), width 100 and height 50. Factor 2 then makes it 50 by 25. When min
            // equals max, the current size is kept and only re-centred.
            if (min != max)
            {
                center = new Point3d((min.X + max.X) / 2, (min.Y + max.Y) / 2, 0);
                view.Width = max.X - min.X;
                view.Height = max.Y - min.Y;
            }
            view.CenterPoint = new Point2d(center.X, center.Y);
            view.Width /= factor;
            view.Height /= factor;
            // The view record is a copy. Nothing on screen changes until it is set back on the
            // editor.
            ed.SetCurrentView(view);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectId GetActiveDocBlockTableId()
        {
            // The id of the active drawing's block table, used by GetBlockTable.
            return GetDatabase().BlockTableId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TransactionManager GetActiveDocTransactionMngr()
        {
            return GetDatabase().TransactionManager;
        }

        /// <summary>Creates the layer when the drawing lacks it; gives its name back.</summary>
        public string CreateLayer(string sName, int iColor = 7, bool isFrozen = false)
        {
            return InTransaction(t =>
            {
                // Opened for read; UpgradeOpen follows only when a record must be added.
                var lt = (LayerTable)t.GetObject(GetDatabase().LayerTableId, OpenMode.ForRead);
                if (!lt.Has(sName))
                {
                    // iColor is an AutoCAD Color Index narrowed to short. The default 7 is the
                    // index that shows white or black depending on the background.
                    var ltr = new LayerTableRecord { Name = sName, Color = Color.FromColorIndex(ColorMethod.ByAci, (short)iColor), IsFrozen = isFrozen };
                    lt.UpgradeOpen();
                    lt.Add(ltr);
                    t.AddNewlyCreatedDBObject(ltr, true);
                }
                // Returns the given name whether the layer was just created or already existed, so
                // callers can assign it straight to Entity.Layer.
                return sName;
            });
        }

        public ObjectId GetOrCreateLayer(string name)
        {
            // Runs first so the layer table indexer on the next line finds the record. With no
            // open transaction, the two steps run in two separate transactions.
            CreateLayer(name);
            return InTransaction(t => ((LayerTable)t.GetObject(GetDatabase().LayerTableId, OpenMode.ForRead))[name]);
        }

        public List<LayerM> GetDrawingLayers()
        {
            return InTransaction(t =>
            {
                var layers = new List<LayerM>();
                // Lists every layer record in layer table order, by name only.
                foreach (ObjectId id in (LayerTable)t.GetObject(GetDatabase().LayerTableId, OpenMode.ForRead))
                    layers.Add(new LayerM(((LayerTableRecord)t.GetObject(id, OpenMode.ForRead)).Name));
                return layers;
            });
        }

        /// <summary>Unlocks every locked layer and gives back those it unlocked.</summary>
        public List<ObjectId> UnlockAllLayers(Database db, Transaction t)
        {
            var unlocked = new List<ObjectId>();
            foreach (ObjectId id in (LayerTable)t.GetObject(db.LayerTableId, OpenMode.ForRead))
            {
                var ltr = (LayerTableRecord)t.GetObject(id, OpenMode.ForRead);
                // Layers already unlocked are not touched and not listed, so restoring later
                // relocks only what this call changed.
                if (!ltr.IsLocked) continue;
                ltr.UpgradeOpen();
                ltr.IsLocked = false;
                unlocked.Add(id);
            }
            return unlocked;
        }

        public void RestoreLayerLockState(List<ObjectId> layerIds, Transaction t)
        {
            // Relocks exactly the given layers. The ids must still be valid in the database the
            // transaction belongs to.
            foreach (ObjectId id in layerIds)
                ((LayerTableRecord)t.GetObject(id, OpenMode.ForWrite)).IsLocked = true;
        }

        /// <summary>ObjectId.Null when the drawing has no text style of that name.</summary>
        public ObjectId TextStyleID(string name)
        {
            return InTransaction(t =>
            {
                var tst = (TextStyleTable)t.GetObject(GetDatabase().TextStyleTableId, OpenMode.ForRead);
                // Has is checked first, so a missing name yields ObjectId.Null instead of going
                // through the table's indexer.
                ObjectId id = tst.Has(name) ? tst[name] : ObjectId.Null;
                return id;
            });
        }

        /// <summary>
        /// The database's current text style, not looked up by name.
        /// </summary>
        public ObjectId GetCurrentTestStyleID() => GetDatabase().Textstyle;

        /// <summary>Registers the application name when needed and gives the xdata for an entity.</summary>
        public ResultBuffer CreateXData(string appName, string value)
        {
            return InTransaction(t =>
            {
                // The application name must be in the RegApp table before xdata under that name
                // can be attached to an entity. It is added only when missing.
                var rat = (RegAppTable)t.GetObject(GetDatabase().RegAppTableId, OpenMode.ForRead);
                if (!rat.Has(appName))
                {
                    var app = new RegAppTableRecord { Name = appName };
                    rat.UpgradeOpen();
                    rat.Add(app);
                    t.AddNewlyCreatedDBObject(app, true);
                }
                // Two values: the registered application name (DXF 1001), then the string (DXF
                // 1000). This is the layout DeleteByXData searches.
                return new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName), new TypedValue((int)DxfCode.ExtendedDataAsciiString, value));
            });
        }

        /// <summary>Erases the model space entities whose xdata of appName holds value; gives their count.</summary>
        public int DeleteByXData(string appName, string value)
        {
            return InTransaction(t =>
            {
                int count = 0;
                // Walks all of model space. Each entity is opened for read, and only matches are
                // upgraded.
                foreach (ObjectId id in GetBlockTableRec(t, GetBlockTable(t, OpenMode.ForRead), OpenMode.ForRead))
                {
                    var ent = (Entity)t.GetObject(id, OpenMode.ForRead);
                    using ResultBuffer? rb = ent.GetXDataForApplication(appName);
                    // Every value of the buffer is compared, the application name included. With
                    // CreateXData("APP", "X"), the entity is erased by DeleteByXData("APP", "X").
                    // Entities with no xdata for appName are skipped.
                    if (rb == null || !rb.AsArray().Any(v => value.Equals(v.Value))) continue;
                    ent.UpgradeOpen();
                    ent.Erase();
                    // Counts only the erased entities. The count is 0 when nothing matched.
                    count++;
                }
                return count;
            });
        }

        /// <summary>The metric scale is Civil 3D's drawing scale: 500 stands for 1:500.</summary>
        public void SetMetricScale(double scale)
        {
            // Writes Civil 3D's drawing scale setting for the active document.
            CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale = scale;
        }

        public double GetDrawingScale() => CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;

        /// <summary>
        /// A REG line holds a point number, X, Y and Z, split by blanks, tabs or commas. A line
        /// with fewer fields or a value that is not a number throws FormatException.
        /// </summary>
        public bool TryParsRegImport(string line, out double x, out double y, out double z)
        {
            // Blanks, tabs and commas all split fields, and empty fields are dropped. For example,
            // "12 100.5,200.25\t30" gives ["12","100.5","200.25","30"]. The first field is not
            // read.
            string[] f = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 4) throw new FormatException("REG line needs a number, X, Y and Z: " + line);
            // The invariant culture is used, so the decimal separator is a point. "100,5" would be
            // split into two fields at the comma.
            x = double.Parse(f[1], CultureInfo.InvariantCulture);
            y = double.Parse(f[2], CultureInfo.InvariantCulture);
            z = double.Parse(f[3], CultureInfo.InvariantCulture);
            // The only return is true. Bad input ends in an exception rather than false.
            return true;
        }

        public IEnumerable<Surface> GetSurfaces() => GetSurfaces(OpenMode.ForRead);

        /// <summary>
        /// Every surface of the active document is opened in the given mode, and the list is filled
        /// before the transaction ends.
        /// </summary>
        private IEnumerable<Surface> GetSurfaces(OpenMode mode)
        {
            return InTransaction(t =>
            {
                var surfaces = new List<Surface>();
                foreach (ObjectId id in CivilApplication.ActiveDocument.GetSurfaceIds())
                    surfaces.Add((Surface)t.GetObject(id, mode));
                return surfaces;
            });
        }

        /// <summary>
        /// Null both when no surface has the name and when the named surface is not a TIN volume
        /// surface.
        /// </summary>
        public TinVolumeSurface? OpenTinVolumeSurface(string surfaceName, OpenMode mode) => OpenSurface(surfaceName, mode) as TinVolumeSurface;

        public Alignment? ReadAlignment(string name, OpenMode mode)
        {
            // Only objects that open as alignments are compared by exact name. The result is null
            // when none matches.
            return InTransaction(t => CivilApplication.ActiveDocument.GetAlignmentIds().Cast<ObjectId>().Select(id => t.GetObject(id, mode)).OfType<Alignment>().FirstOrDefault(al => al.Name == name));
        }

        public Profile? ReadProfile(ref Alignment alignment, string name, OpenMode mode)
        {
            // The profile ids are read from the alignment before the transaction starts, so the
            // alignment must already be open. The ref parameter is not reassigned.
            ObjectIdCollection profileIds = alignment.GetProfileIds();
            return InTransaction(t => profileIds.Cast<ObjectId>().Select(id => t.GetObject(id, mode)).OfType<Profile>().FirstOrDefault(p => p.Name == name));
        }

        /// <summary>
        /// Read straight from the corridor collection, without opening a transaction.
        /// </summary>
        public List<ObjectId> GetAllCorridors() => CivilApplication.ActiveDocument.CorridorCollection.Cast<ObjectId>().ToList();

        public List<ObjectId> GetAllSectionViews() => ModelSpaceIds<SectionView>();

        public List<ObjectId> GetAllProfileViews() => ModelSpaceIds<ProfileView>();

        /// <summary>
        /// Returns the ids of model space entities whose object is of type T. Each entity is opened
        /// for read to test its type.
        /// </summary>
        private List<ObjectId> ModelSpaceIds<T>() where T : DBObject
        {
            return InTransaction(t =>
            {
                var ids = new List<ObjectId>();
                foreach (ObjectId id in GetBlockTableRec(t, GetBlockTable(t, OpenMode.ForRead), OpenMode.ForRead))
                    if (t.GetObject(id, OpenMode.ForRead) is T) ids.Add(id);
                return ids;
            });
        }

        public bool SelectGridBasePoint(out double x, out double y)
        {
            // x and y are copied from Value whatever the status, so they are meaningful only when
            // true is returned.
            PromptPointResult res = GetDocument().Editor.GetPoint("\nSelect the grid base point: ");
            x = res.Value.X;
            y = res.Value.Y;
            return res.Status == PromptStatus.OK;
        }

        /// <summary>The angle from the base point to the picked point, in degrees.</summary>
        public bool SelectGridBaseAngle(double x, double y, out double angle)
        {
            // The base point makes the editor draw a rubber band line from the grid base point
            // while picking.
            var opt = new PromptPointOptions("\nSelect the grid direction: ") { BasePoint = new Point3d(x, y, 0), UseBasePoint = true };
            PromptPointResult res = GetDocument().Editor.GetPoint(opt);
            // The result is in degrees from -180 to 180. From base (0,0), a pick at (1,1) gives 45
            // and a pick at (-1,0) gives 180.
            angle = Math.Atan2(res.Value.Y - y, res.Value.X - x) * 180 / Math.PI;
            return res.Status == PromptStatus.OK;
        }

        /// <summary>One row per profile of every alignment of the drawing.</summary>
        public PL.Models.CLElev.CLElevCollectionsM GetCLElevData()
        {
            // Filled inside the transaction, so every alignment and profile is opened only for
            // reading names.
            var colls = new PL.Models.CLElev.CLElevCollectionsM();
            return InTransaction(t =>
            {
                foreach (ObjectId id in CivilApplication.ActiveDocument.GetAlignmentIds())
                {
                    var al = (Alignment)t.GetObject(id, OpenMode.ForRead);
                    foreach (ObjectId pid in al.GetProfileIds())
                        colls.AxisAndProfileColl.Add(new PL.Models.CLElev.CLElevProfileM { Title = al.Name, Text = ((Profile)t.GetObject(pid, OpenMode.ForRead)).Name });
                }
                return colls;
            });
        }

        public PL.Models.CompVolAnnot.CompVolAnnotCollectionsM GetCompVolAnnotData()
            => new() { TINVolumeColl = new(GetSurfaces().OfType<TinVolumeSurface>().Select(s => new PL.Models.Common.SurfaceM(s.Name))) };

        public PL.Models.CompVolGridAnnot.CompVolGridAnnotCollectionsM GetCompVolGridAnnotData()
            => new() { TINVolumeColl = new(GetSurfaces().OfType<TinVolumeSurface>().Select(s => new PL.Models.Common.SurfaceM(s.Name))) };

        /// <summary>The names of the drawing's point groups, alignments and surfaces.</summary>
        public PL.Models.PointsVSSurfaceCompare.PointsVSSurfaceCompareCollectionsM GetPointsVSSurfaceCompareData()
        {
            var colls = new PL.Models.PointsVSSurfaceCompare.PointsVSSurfaceCompareCollectionsM();
            return InTransaction(t =>
            {
                // Point groups, alignments and surfaces share one transaction. GetSurfaces joins
                // it rather than starting its own.
                foreach (ObjectId id in CivilApplication.ActiveDocument.PointGroups)
                    colls.PointGroupColl.Add(((PointGroup)t.GetObject(id, OpenMode.ForRead)).Name);
                foreach (ObjectId id in CivilApplication.ActiveDocument.GetAlignmentIds())
                    colls.AlignmentColl.Add(((Alignment)t.GetObject(id, OpenMode.ForRead)).Name);
                foreach (Surface surface in GetSurfaces())
                    colls.SurfaceColl.Add(surface.Name);
                return colls;
            });
        }

        /// <summary>The drawing's layers, block definitions (no layouts, anonymous or external ones),
        /// the profiles of every alignment and the surfaces.</summary>
        public PL.Models.Objects2Sections.Objects2SectionsCollectionsM GetObjects2SectionsData()
        {
            var colls = new PL.Models.Objects2Sections.Objects2SectionsCollectionsM { LayerColl = new(GetDrawingLayers()) };
            return InTransaction(t =>
            {
                // Only ordinary block definitions are listed. Layout records such as model and
                // paper space, anonymous blocks and external reference blocks are skipped.
                foreach (ObjectId id in GetBlockTable(t, OpenMode.ForRead))
                    if (t.GetObject(id, OpenMode.ForRead) is BlockTableRecord btr && !btr.IsLayout && !btr.IsAnonymous && !btr.IsFromExternalReference)
                        colls.BlockColl.Add(new PL.Models.Objects2Sections.BlockM(btr.Name));
                foreach (ObjectId id in CivilApplication.ActiveDocument.GetAlignmentIds())
                {
                    var al = (Alignment)t.GetObject(id, OpenMode.ForRead);
                    foreach (ObjectId pid in al.GetProfileIds())
                        colls.ProfileColl.Add(new PL.Models.Common.ProfileM(((Profile)t.GetObject(pid, OpenMode.ForRead)).Name) { AlignmentName = al.Name });
                }
                foreach (Surface surface in GetSurfaces())
                    colls.SurfaceColl.Add(new PL.Models.Common.SurfaceM(surface.Name));
                return colls;
            });
        }

        /// <summary>The default category and palette of the plug-in's tool palette.</summary>
        public PL.Models.TP.TPM GetTPData() => new() { CatName = SD.TP_CATEGORY_NAME, PalName = SD.TP_PALETTE_NAME };

        /// <summary>The default palette of ELLERIA_ADD_PKT; the file dialog first opens the settings folder.</summary>
        public PL.Models.AddPkt.AddPktM GetAddPktData() => new() { CatName = SD.TP_CATEGORY_NAME, PalName = SD.TP_PALETTE_NAME, PktPath = Utils.AppPath.AppDataC3DILDir };

        /// <summary>No remote file known yet; the server is the SYROVEL_PKT_SERVER setting.</summary>
        public PL.Models.Pkt.PktUpdateM GetPktData() => new() { BaseURL = Environment.GetEnvironmentVariable("SYROVEL_PKT_SERVER") ?? SD.PKT_SERVER_DEFAULT };

        /// <summary>The tool catalog (ATC) of the plug-in's tool palettes.</summary>
        public string GetAtcFile() => Path.Combine(Utils.AppPath.ToolPaletteDir, SD.ATC_FILE_NAME);
        /// <summary>
        /// The model space's points (block references, points, COGO points) and lines (polylines,
        /// 2D/3D polylines, feature lines) with their elevation range; export paths beside the drawing.
        /// </summary>
        public ExportDisAndRegCollectionsM GetExportDisRegData()
        {
            // Lists model space entities for export. Each item holds its id, a name, a point count
            // and its lowest and highest Z.
            return InTransaction(t =>
            {
                var items = new ObservableCollection<PL.Models.ExportDisAndReg.SurfaceM>();
                foreach (ObjectId id in GetBlockTableRec(t, GetBlockTable(t, OpenMode.ForRead), OpenMode.ForRead))
                {
                    var e = (Entity)t.GetObject(id, OpenMode.ForRead);
                    // Type name plus handle, used as the display name for entities other than
                    // block references.
                    string name = $"{e.GetType().Name} {e.Handle}";
                    switch (e)
                    {
                        // Point-like entities count as one point, and their minimum and maximum Z
                        // are the same value.
                        case BlockReference br: items.Add(new(id, br.Name, 1, br.Position.Z, br.Position.Z)); break;
                        case DBPoint pt: items.Add(new(id, name, 1, pt.Position.Z, pt.Position.Z)); break;
                        case CogoPoint cp: items.Add(new(id, name, 1, cp.Location.Z, cp.Location.Z)); break;
                        // For line-like entities, the Z range comes from their geometric extents.
                        case Polyline3d or Polyline2d or Polyline or FeatureLine:
                            Extents3d ext = e.GeometricExtents;
                            // A Polyline reports its vertex count. A FeatureLine counts all its
                            // points. Polyline2d and Polyline3d are enumerated as vertex ids, so a
                            // 3D polyline with 5 vertices counts 5.
                            int count = e is Polyline pl ? pl.NumberOfVertices : e is FeatureLine fl ? fl.GetPoints(FeatureLinePointType.AllPoints).Count : ((System.Collections.IEnumerable)e).Cast<ObjectId>().Count();
                            items.Add(new(id, name, count, ext.MinPoint.Z, ext.MaxPoint.Z));
                            break;
                    }
                }
                // Other entity types are left out. The export path is the drawing's path without
                // extension.
                return new ExportDisAndRegCollectionsM { SurfaceColl = items, CurExportFullName = ExportFullName() };
            });
        }

        /// <summary>The drawing's TIN surfaces with their point count and elevation range.</summary>
        public ExportDisAndRegCollectionsM GetExportRegDisBouData()
        {
            var items = new ObservableCollection<PL.Models.ExportDisAndReg.SurfaceM>();
            foreach (TinSurface s in GetSurfaces().OfType<TinSurface>())
            {
                // The point count and the elevation range come from the surface's TIN properties.
                TinSurfaceProperties p = s.GetTinProperties();
                items.Add(new(s.ObjectId, s.Name, p.NumberOfPoints, p.MinimumElevation, p.MaximumElevation));
            }
            return new ExportDisAndRegCollectionsM { SurfaceColl = items, CurExportFullName = ExportFullName() };
        }

        /// <summary>The drawing's TIN surfaces; REG and DIS files named after the drawing.</summary>
        public Surface2DisCollectionsM GetSurface2DisData()
        {
            // For a saved drawing plan.dwg, the files become plan.reg and plan.dis in the
            // drawing's folder.
            string name = ExportFullName();
            return new Surface2DisCollectionsM
            {
                SurfaceColl = new(GetSurfaces().OfType<TinSurface>().Select(s => new PL.Models.Common.SurfaceM(s.Name))),
                CurrRegFullName = name + ".reg",
                CurrDisFullName = name + ".dis",
            };
        }

        /// <summary>Every surface of the drawing, by name.</summary>
        public ObservableCollection<PL.Models.Common.SurfaceM> GetSurfaceBouData()
            => new(GetSurfaces().Select(s => new PL.Models.Common.SurfaceM(s.Name)));

        /// <summary>The drawing's path without extension; an unsaved drawing exports to the application data folder.</summary>
        private string ExportFullName()
        {
            // Filename is empty for a drawing that has never been saved.
            string dwg = GetDatabase().Filename;
            return string.IsNullOrEmpty(dwg)
                ? Path.Combine(SyroVel.Utils.PathUtils.GetAppDataFolder(), "Export")
                : Path.Combine(Path.GetDirectoryName(dwg) ?? "", Path.GetFileNameWithoutExtension(dwg));
        }

        /// <summary>The drawing's layers, offered as targets of the DIS and REG import.</summary>
        public DisAndRegToDrawingCollectionsM GetImportDisRegData()
        {
            // Layers are read through GetDrawingLayers, in layer table order.
            return new DisAndRegToDrawingCollectionsM { LayerColl = new ObservableCollection<LayerM>(GetDrawingLayers()) };
        }
    }
}
