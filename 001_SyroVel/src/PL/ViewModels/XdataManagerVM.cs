/*
 * Drives an AutoCAD dialog that lists the drawing's entities carrying extended data, one row per
 * registered application name, and lets the user select and zoom to a row's entities or erase
 * them. The constructor binds to the active document, builds the commands and runs a refresh at
 * once, so the collection and its filtered view exist before any binding or FilterText change
 * touches them. A refresh scans either model space or paper space, depending on which is current,
 * groups the entities by their first 1001 entry and stores each group's ids and count in an
 * XdataElementM. Selection reads the space flag left by the last refresh to decide whether to
 * zoom, and removal erases the ids captured by that refresh and then refreshes again.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.XdataManager;
using SyroVel.PL.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;


namespace SyroVel.PL.ViewModels
{
    public class XdataManagerVM : BaseDialogVM, ICommandInfo
    {
        #region Private fields

        /// <summary>
        /// Captured once in the constructor from the active MDI document, so the dialog keeps
        /// working on that drawing even if another document becomes active while it is open.
        /// </summary>
        private readonly Document m_acadDoc;
        private readonly Autodesk.AutoCAD.DatabaseServices.Database m_acadDb;
        private readonly Editor m_acEditor;
        private string _Title;

        private double _Height = 600.0;
        private double _Width = 700.0;
        private double _MinHeight = 600.0;
        private double _MinWidth = 700.0;

        private Version _Version;

        /// <summary>
        /// Holds one row per registered application name; refreshes clear and refill this same
        /// instance rather than replacing it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<XdataElementM> _XdataSingleElmentsCollM
            = new System.Collections.ObjectModel.ObservableCollection<XdataElementM>();

        /// <summary>
        /// WPF's default view over the row collection, with GetSearchFilter attached; FilterText
        /// calls Refresh on it, so it must be assigned before FilterText is first set.
        /// </summary>
        private ICollectionView _FilteredXdataSingleElmentsCollM;

        private bool _IsSelectButonEnabled = true;
        private string _FilterText = string.Empty;

        private RelayCommand<object> _RefreshXElementsCmd;
        private RelayCommand<object> _SelectElementsCmd;
        private RelayCommand<object> _CloseCmd;
        private RelayCommand<object> _RemoveElementsCmd;

        /// <summary>
        /// Set by every refresh: false when the current space is model space, true otherwise.
        /// SelectElementsByXdata zooms only while it is false.
        /// </summary>
        private bool m_isAllInModelSpace;

        #endregion

        #region Constructors

        public XdataManagerVM() : base()
        {
            // Runs before any command exists; if there is no active document the later member
            // accesses throw a NullReferenceException.
            m_acadDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            m_acadDb = m_acadDoc.Database;
            m_acEditor = m_acadDoc.Editor;
            CreateCommands();
            // Must follow CreateCommands, because the command property is null until then; it
            // fills the collection and creates the filtered view.
            RefreshXElementsCmd.Execute(null);
        }

        #endregion

        #region Properties



        public string Title
        {
            get { return _Title; }
            set
            {
                SetProperty(ref _Title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Passes the settings object and CmdSettingFilePath to _ioSrv.Write; nothing in this class
        /// reads them back.
        /// </summary>
        public void WriteSettings(SyroVel.PL.Models.Templates.TemplatesSettingsM templateSettingsM)
        {
            _ioSrv.Write(templateSettingsM, CmdSettingFilePath);
        }

        public Version Version
        {
            get { return _Version; }
            set
            {
                SetProperty(ref _Version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get { return _Height; }
            set { SetProperty(ref _Height, value); OnPropertyChanged(nameof(Height)); }
        }

        public double Width
        {
            get { return _Width; }
            set { SetProperty(ref _Width, value); OnPropertyChanged(nameof(Width)); }
        }

        public double MinHeight
        {
            get { return _MinHeight; }
            set { SetProperty(ref _MinHeight, value); OnPropertyChanged(nameof(MinHeight)); }
        }

        public double MinWidth
        {
            get { return _MinWidth; }
            set { SetProperty(ref _MinWidth, value); OnPropertyChanged(nameof(MinWidth)); }
        }

        public System.Collections.ObjectModel.ObservableCollection<XdataElementM> XdataSingleElmentsCollM
        {
            get { return _XdataSingleElmentsCollM; }
            set { SetProperty(ref _XdataSingleElmentsCollM, value); OnPropertyChanged(nameof(XdataSingleElmentsCollM)); }
        }

        /// <summary>
        /// The setter raises no change notification; binding still sees the right view because WPF
        /// returns the same default view for the same collection instance, and the collection is
        /// never replaced.
        /// </summary>
        public ICollectionView FilteredXdataSingleElmentsCollM
        {
            get { return _FilteredXdataSingleElmentsCollM; }
            set { _FilteredXdataSingleElmentsCollM = value; }
        }

        public bool IsSelectButonEnabled
        {
            get { return _IsSelectButonEnabled; }
            set { SetProperty(ref _IsSelectButonEnabled, value); OnPropertyChanged(nameof(IsSelectButonEnabled)); }
        }

        public string FilterText
        {
            get { return _FilterText; }
            set
            {
                SetProperty(ref _FilterText, value);
                OnPropertyChanged(nameof(FilterText));
                // Re-runs GetSearchFilter over every row, so the grid narrows as the text is
                // typed.
                FilteredXdataSingleElmentsCollM.Refresh();
            }
        }

        public RelayCommand<object> RefreshXElementsCmd
        {
            get { return _RefreshXElementsCmd; }
            set { _RefreshXElementsCmd = value; }
        }

        public RelayCommand<object> SelectElementsCmd
        {
            get { return _SelectElementsCmd; }
            set { _SelectElementsCmd = value; }
        }

        public RelayCommand<object> CloseCmd
        {
            get { return _CloseCmd; }
            set { _CloseCmd = value; }
        }

        public RelayCommand<object> RemoveElementsCmd
        {
            get { return _RemoveElementsCmd; }
            set { _RemoveElementsCmd = value; }
        }

        #endregion

        #region Private & Protected Methods

        /// <summary>
        /// The can-execute delegates always return true, so every command is enabled regardless of
        /// the parameter.
        /// </summary>
        private void CreateCommands()
        {
            RefreshXElementsCmd = new RelayCommand<object>(
                param => this.RefreshXElements(param),
                canExecute => this.CanRefreshXElements((object)canExecute));

            SelectElementsCmd = new RelayCommand<object>(
                param => this.SelectElements(param),
                canExecute => this.CanSelectElements((object)canExecute));

            CloseCmd = new RelayCommand<object>(
                param => this.Close(param),
                canExecute => this.CanClose((object)canExecute));

            RemoveElementsCmd = new RelayCommand<object>(
                param => this.RemoveElements(param),
                canExecute => this.CanRemoveElements((object)canExecute));

        }

        #region Commands execute method

        private void RefreshXElements(object param)
        {
            RefreshSingleXElementsCollection();
            // The view is fetched only after the collection has been refilled; setting Filter
            // again on the same view re-applies GetSearchFilter to the new rows.
            FilteredXdataSingleElmentsCollM = CollectionViewSource.GetDefaultView(XdataSingleElmentsCollM);
            FilteredXdataSingleElmentsCollM.Filter = GetSearchFilter;
        }

        private bool CanRefreshXElements(object param) { return true; }

        /// <summary>
        /// Expects the bound row as the parameter; any other value, null included, does nothing and
        /// leaves the dialog open.
        /// </summary>
        private void SelectElements(object param)
        {
            var l_XdataElementM = param as XdataElementM;
            if (l_XdataElementM == null)
                return;

            SelectElementsByXdata(l_XdataElementM);

            // Selection ends the dialog: Close sets an OK result before closing the window.
            CloseCmd.Execute(null);
        }

        private bool CanSelectElements(object param) { return true; }

        private void Close(object param)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Window.Close();
        }

        private bool CanClose(object param) { return true; }


        /// <summary>
        /// Erases the entities recorded in the row at the last refresh, then refreshes so the
        /// emptied group disappears from the list.
        /// </summary>
        private void RemoveElements(object param)
        {
            var l_XdataElementM = param as XdataElementM;
            if (l_XdataElementM == null)
                return;

            RemoveXdataElement1(l_XdataElementM);

            RefreshXElementsCmd.Execute(null);
        }

        private bool CanRemoveElements(object param) { return true; }


        #endregion

        #region 2-nd level methods

        /// <summary>
        /// Clearing comes first, so if grouping throws below the list is left empty rather than
        /// stale.
        /// </summary>
        private void RefreshSingleXElementsCollection()
        {
            var l_list = new List<KeyValuePair<Autodesk.AutoCAD.DatabaseServices.ObjectId, Autodesk.AutoCAD.DatabaseServices.TypedValue[]>>();
            XdataSingleElmentsCollM.Clear();

            var l_ms_id = m_acadDb.CurrentSpaceId;
            var l_space_id = Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(m_acadDb);
            // CurrentSpaceId equals the model space id only while model space is active; in a
            // layout tab, including inside a viewport, the ids differ and the paper-space branch
            // runs.
            if (l_space_id == l_ms_id)
            {
                //we at ModelSpace
                m_isAllInModelSpace = false;

                var l_currViewPc_id = m_acEditor.CurrentViewportObjectId;
                // Only this branch sets the flag, and nothing in this class sets it to false.
                IsSelectButonEnabled = true;

                // Opens everything for read; the transaction is committed only when the out flag
                // asks for it.
                using (var l_tr = _c3dSrv.StartTransaction(out bool l_NeedCommit, false))
                {
                    var l_acBlkTbl = l_tr.GetObject(m_acadDb.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTable;

                    var l_bt_rec = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)l_tr.GetObject(l_acBlkTbl[Autodesk.AutoCAD.DatabaseServices.BlockTableRecord.ModelSpace],
                                                                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                    foreach (var item in (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)l_bt_rec)
                    {
                        var l_ent = l_tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                        // Keeps only entities with a non-empty XData array and stores the entity
                        // id together with the whole array, every application's entries included.
                        if (l_ent != null && l_ent.XData != null && l_ent.XData.AsArray().Length != 0)
                            l_list.Add(new KeyValuePair<Autodesk.AutoCAD.DatabaseServices.ObjectId, Autodesk.AutoCAD.DatabaseServices.TypedValue[]>(l_ent.Id, l_ent.XData.AsArray()));
                    }

                    if (l_NeedCommit)
                        l_tr.Commit();
                }
            }
            else
            {
                //we at PaperSpace

                m_isAllInModelSpace = true;

                using (var l_tr = _c3dSrv.StartTransaction(out bool l_NeedCommit, false))
                {
                    var l_acBlkTbl = l_tr.GetObject(m_acadDb.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTable;

                    // BlockTableRecord.PaperSpace names a single layout's block record, so only
                    // entities in that record are scanned.
                    var l_bt_rec = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)l_tr.GetObject(l_acBlkTbl[Autodesk.AutoCAD.DatabaseServices.BlockTableRecord.PaperSpace],
                                                                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                    foreach (var item in (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)l_bt_rec)
                    {
                        var l_ent = l_tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                        // Viewport entities are skipped, so a viewport carrying extended data
                        // never appears as a row.
                        if (!(l_ent is Autodesk.AutoCAD.DatabaseServices.Viewport) && l_ent != null && l_ent.XData != null && l_ent.XData.AsArray().Length != 0)
                            l_list.Add(new KeyValuePair<Autodesk.AutoCAD.DatabaseServices.ObjectId, Autodesk.AutoCAD.DatabaseServices.TypedValue[]>(l_ent.Id, l_ent.XData.AsArray()));
                    }

                    if (l_NeedCommit)
                        l_tr.Commit();
                }

            }

            //группируем по имени Xdata
            var l_fullList = l_list.GroupBy(grp => GetFirstOccurrenceOfXdataId(grp.Value))
                .Select(grp =>
                {
                    return grp.ToList();

                }).ToList();

            foreach (var item in l_fullList)
            {
                // The row is built from the first entity's data; for example three entities under
                // app A and two under app B give two rows with ElementCount 3 and 2 and their ids
                // in scan order.
                var l_newXEM = new XdataElementM(item[0].Value);
                l_newXEM.ElementCount = item.Count;
                l_newXEM.ObjectIds = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
                foreach (var itemEnt in item)
                {
                    l_newXEM.ObjectIds.Add(itemEnt.Key);
                }
                XdataSingleElmentsCollM.Add(l_newXEM);
            }
        }



        /// <summary>
        /// Returns the first entry with type code 1001; an array without one throws, which aborts
        /// the whole refresh.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.TypedValue GetFirstOccurrenceOfXdataId(Autodesk.AutoCAD.DatabaseServices.TypedValue[] a)
        {
            foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue item in a)
            {
                if (item.TypeCode == 1001)
                    return item;
            }
            throw new Exception(@"Лажа! Не найден Xdata Type 1001 в элементе");
        }


        /// <summary>
        /// Same search as the array overload but reads the entity's XData directly, so the entity
        /// must carry extended data.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.TypedValue GetFirstOccurrenceOfXdataId(Autodesk.AutoCAD.DatabaseServices.Entity a)
        {
            foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue item in a.XData.AsArray())
            {
                if (item.TypeCode == 1001)
                    return item;
            }
            throw new Exception(@"Лажа! Не найден Xdata Type 1001 в элементе");
        }

        /// <summary>
        /// Returns null when reading GeometricExtents throws for an entity, letting callers leave
        /// it out instead of failing.
        /// </summary>
        private Nullable<Autodesk.AutoCAD.DatabaseServices.Extents3d> GetExtents3d(Autodesk.AutoCAD.DatabaseServices.Entity a)
        {
            try
            {
                return a.GeometricExtents;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Adds the row only when no existing row has the same application name as judged by
        /// IsRegAppNameEquals; otherwise the call has no effect.
        /// </summary>
        private void RefreshSingleXElements(XdataElementM a)
        {
            foreach (var item in XdataSingleElmentsCollM)
            {
                if (item.IsRegAppNameEquals(a))
                    return;
            }
            XdataSingleElmentsCollM.Add(a);
        }

        /// <summary>
        /// 1 select objects and zoom
        /// only select objects which are in the model space 
        /// as paper space object are already zoomed
        /// 2 select objects as act selected
        /// </summary>
        /// <param name="a"></param>
        private void SelectElementsByXdata(XdataElementM a)
        {
            try
            {
                // A filter on DXF code 1001 with the row's application name matches every entity
                // carrying that application's data.
                var acTypValAr = new Autodesk.AutoCAD.DatabaseServices.TypedValue[] {
                    new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ExtendedDataRegAppName,
                    a.GetXdataAppName()) };

                var acSelFtr = new Autodesk.AutoCAD.EditorInput.SelectionFilter(acTypValAr);

                // SelectAll searches the whole drawing, not only the space scanned by the refresh,
                // so the count may differ from the row's ElementCount.
                var l_sel_res = m_acEditor.SelectAll(acSelFtr);

                // A status other than OK, as when nothing matches, returns quietly without a
                // message and without zooming.
                if (l_sel_res.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                    return;

                var l_ids = l_sel_res.Value.GetObjectIds();

                // Makes the ids the editor's current selection, so a command run after the dialog
                // closes can act on them.
                Autodesk.AutoCAD.Internal.Utils.SelectObjects(l_ids);
                var l_IsGeometryExtents = GetSelectionExtentPoints(l_ids, out Point3d minPt, out Point3d maxPt);
                // Zooms only when at least one extents box was found and the last refresh ran in
                // model space; in paper space the view is left unchanged.
                if (l_IsGeometryExtents && !m_isAllInModelSpace)
                {
                    SetViewBoundaries(m_acEditor, minPt, maxPt);
                }

                // The count is the number of ids SelectAll returned.
                m_acEditor.WriteMessage($"{Environment.NewLine}::ID::{l_ids.Length.ToString()} объектов выбрано.");
            }
            catch (Exception roEx)
            {
                _logSrv.Err("SelectElementsByXdata exception: " + roEx.Message);
                // The logged error is rethrown as a plain Exception carrying only the message, so
                // the original exception type and stack are not passed on.
                throw new Exception(roEx.Message);
            }

        }

        /// <summary>
        /// Unlike RemoveXdataElement1, it finds the entities afresh with a SelectAll filter on the
        /// application name instead of using the ids stored in the row.
        /// </summary>
        private void RemoveXdataElement(XdataElementM a)
        {
            var acTypValAr = new Autodesk.AutoCAD.DatabaseServices.TypedValue[] {
                    new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ExtendedDataRegAppName,
                    a.GetXdataAppName()) };

            var acSelFtr = new Autodesk.AutoCAD.EditorInput.SelectionFilter(acTypValAr);

            var l_sel_res = m_acEditor.SelectAll(acSelFtr);

            if (l_sel_res.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;

            var l_ids = l_sel_res.Value.GetObjectIds();

            using (var l_tr = _c3dSrv.StartTransaction(out bool l_NeedCommit, false))
            {
                foreach (var item in l_ids)
                {
                    // Ids that do not open as entities are skipped; the message below still counts
                    // every selected id.
                    var l_ent = l_tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    if (l_ent != null)
                        l_ent.Erase();
                }
                if (l_NeedCommit)
                    l_tr.Commit();
            }

            m_acEditor.WriteMessage($"{Environment.NewLine}ID::{l_ids.Length.ToString()} объектов удалены");
        }
        private void RemoveXdataElement1(XdataElementM a)
        {
            // Erases exactly the ids gathered at the last refresh, all within one transaction, so
            // they are committed together.
            using (var l_tr = _c3dSrv.StartTransaction(out bool l_NeedCommit, false))
            {
                foreach (var item in a.ObjectIds)
                {
                    var l_ent = l_tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    if (l_ent != null)
                        l_ent.Erase();
                }
                if (l_NeedCommit)
                    l_tr.Commit();
            }

            // Reports ObjectIds.Count, not how many ids actually opened as entities and were
            // erased.
            m_acEditor.WriteMessage($"{Environment.NewLine}ID::{a.ObjectIds.Count.ToString()} объектов удалены");
        }
        /// <summary>
        ///  для paperspace
        ///  не используется но может пригодиться в будушем
        /// </summary>
        /// <param name="a"></param>
        private void SelectElements(Autodesk.AutoCAD.DatabaseServices.ObjectId[] a)
        {
            using (var l_tr = _c3dSrv.StartTransaction(out bool l_NeedCommit,false))
            try
            {
                // Stays null until the first entity with computable extents arrives; later boxes
                // are merged into it with AddExtents.
                Nullable<Extents3d> l_ext = null;
                foreach (var item in a)
                {
                    var l_ent = l_tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    if (l_ent != null)
                    {
                        try
                        {
                            var l_extInner = l_ent.GeometricExtents;
                            if (l_ext == null)
                                l_ext = l_extInner;
                            else
                            {
                                var l_extSum = l_ext.Value;
                                // Extents3d is a struct, so the sum is built on a copy and written
                                // back into the nullable.
                                l_extSum.AddExtents(l_extInner);
                                l_ext = l_extSum;
                            }
                        }
                        catch (Exception roEx)
                        {
                            _logSrv.Err("SelectElements exception: " + roEx.Message);
                        }
                    }
                }
                if (l_ext != null)
                    _c3dSrv.Zoom(l_ext.Value.MinPoint, l_ext.Value.MaxPoint);

                if (l_NeedCommit)
                    l_tr.Commit();
                else
                    m_acEditor.WriteMessage("Объекты не найдены.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fits the view to the box from a to b with a 5 percent margin, e.g. a (0,0) and b
        /// (100,50) give center (50,25), width 105 and height 52.5; Z is ignored and a must hold
        /// the smaller X and Y for positive sizes.
        /// </summary>
        private void ZoomToPoints(Point3d a, Point3d b)
        {
            using (var l_tr = m_acadDb.TransactionManager.StartTransaction())
            {
                var l_ons = m_acadDoc.Editor.GetCurrentView();
                double l_zoomFactor = 1.05;

                double l_width = (b.X - a.X) * l_zoomFactor;
                double l_height = (b.Y - a.Y) * l_zoomFactor;

                Point2d l_center = new Point2d(
                    (a.X + b.X) / 2.0,
                    (a.Y + b.Y) / 2.0);

                l_ons.CenterPoint = l_center;
                l_ons.Height = l_height;
                l_ons.Width = l_width;

                // Only the view record's center, width and height change; the rest of the current
                // view record is kept.
                m_acEditor.SetCurrentView(l_ons);

                l_tr.Commit();
            }
        }

        /// <summary>
        /// Only sets the editor selection; no zoom or view change follows.
        /// </summary>
        private void HighlightObjects(Autodesk.AutoCAD.DatabaseServices.ObjectId[] a)
        {
            Autodesk.AutoCAD.Internal.Utils.SelectObjects(a);
        }

        /// <summary>
        /// Same 5 percent fit as ZoomToPoints but read from an Extents3d; e.g. extents
        /// (10,10)-(30,20) give center (20,15), width 21 and height 10.5.
        /// </summary>
        private void ZoomToExtents(Extents3d a)
        {
            using (var l_tr = _c3dSrv.StartTransaction(out bool l_NeedCommit, false))
            try
            {
                var l_ons = m_acadDoc.Editor.GetCurrentView();
                double l_zoomFactor = 1.05;

                double l_width = (a.MaxPoint.X - a.MinPoint.X) * l_zoomFactor;
                double l_height = (a.MaxPoint.Y - a.MinPoint.Y) * l_zoomFactor;

                Point2d l_center = new Point2d(
                    (a.MinPoint.X + a.MaxPoint.X) / 2.0,
                    (a.MinPoint.Y + a.MaxPoint.Y) / 2.0);

                l_ons.CenterPoint = l_center;
                l_ons.Height = l_height;
                l_ons.Width = l_width;

                m_acadDoc.Editor.SetCurrentView(l_ons);

                if (l_NeedCommit)
                    l_tr.Commit();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Rows that are not XdataElementM are hidden; a blank or whitespace filter shows every
        /// row, otherwise AppName must contain the text case-insensitively, e.g. "pipe" matches
        /// "MYPIPE_DATA".
        /// </summary>
        private bool GetSearchFilter(object obj)
        {
            var l_item = obj as XdataElementM;

            return l_item != null
                   && (string.IsNullOrWhiteSpace(FilterText) || l_item.AppName.ToLower().Contains(FilterText.ToLower()));
        }

        /// <summary>
        /// Builds a fresh view record with no margin, so the box touches the window edges; e.g. min
        /// (10,20) and max (30,60) give center (20,40), height 40 and width 20, while a single
        /// point gives zero width and height.
        /// </summary>
        private void SetViewBoundaries(Editor ed, Point3d minPt, Point3d maxPt)
        {
            // Collapse points to 2D for AutoCAD
            var min = new Point2d(minPt.X, minPt.Y);
            var max = new Point2d(maxPt.X, maxPt.Y);

            var v = new ViewTableRecord();
            v.CenterPoint = min + (max - min) / 2d;
            v.Height = max.Y - min.Y;
            v.Width = max.X - min.X;
            ed.SetCurrentView(v);
        }

        /// <summary>
        /// Like SetViewBoundaries but adds a 10 percent margin; e.g. extents (0,0)-(100,40) give
        /// width 110 and height 44 centred at (50,20).
        /// </summary>
        private void PerformZoom(Editor ed,Extents3d ent)
        {
            var l_zoomDelta = 1.1; // Just to give us a little edge
            var l_center = new Point3d(
              (ent.MinPoint.X + ent.MaxPoint.X) / 2,
              (ent.MinPoint.Y + ent.MaxPoint.Y) / 2,
              0
            );
            var l_width = (ent.MaxPoint.X - ent.MinPoint.X) * l_zoomDelta;
            var l_height = (ent.MaxPoint.Y - ent.MinPoint.Y) * l_zoomDelta;

            var l_newView = new ViewTableRecord() { CenterPoint = new Point2d(l_center.X, l_center.Y), Width = l_width, Height = l_height };
            ed.SetCurrentView(l_newView);


        }
        /// <summary>
        /// Merges the extents of every id that opens as an entity with computable extents and returns false when none did,
        /// in which case both points stay at the origin.
        /// </summary>
        private bool GetSelectionExtentPoints(Autodesk.AutoCAD.DatabaseServices.ObjectId[] obj, out Point3d minPt, out Point3d maxPt)
        {
            // The out points must be assigned on every path, so both start at the origin and stay
            // there when no entity contributes.
            minPt = Point3d.Origin;
            maxPt = Point3d.Origin;
            // The first usable box seeds both points directly; merging it with the origin instead
            // would stretch every result to include (0,0,0).
            var l_IsInitial = true;

            using (var tr = _c3dSrv.StartTransaction(out bool l_NeedCommit, false))
            try
            {
                foreach (var item in obj)
                {
                    var l_ent = tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    if (l_ent == null)
                        continue;


                    // An entity whose extents cannot be computed is left out of the merged box.
                    var l_extN = GetExtents3d(l_ent);
                    if (l_extN == null)
                        continue;
                    var l_ext = l_extN.Value;

                    if (l_IsInitial)
                    {
                        minPt = l_ext.MinPoint;
                        maxPt = l_ext.MaxPoint;
                        l_IsInitial = false;
                    }
                    else
                    {
                        // Each axis is merged on its own; e.g. boxes (0,0,0)-(2,2,0) and
                        // (5,1,0)-(7,4,0) yield (0,0,0)-(7,4,0).
                        minPt = new Point3d(
                           Math.Min(minPt.X, l_ext.MinPoint.X),
                           Math.Min(minPt.Y, l_ext.MinPoint.Y),
                           Math.Min(minPt.Z, l_ext.MinPoint.Z)
                           );
                        maxPt = new Point3d(
                           Math.Max(maxPt.X, l_ext.MaxPoint.X),
                           Math.Max(maxPt.Y, l_ext.MaxPoint.Y),
                           Math.Max(maxPt.Z, l_ext.MaxPoint.Z)
                           );
                    }


                }
                if (l_NeedCommit)
                    tr.Commit();
                // True only if at least one entity supplied extents, which is how
                // SelectElementsByXdata knows whether the points can be used for zooming.
                return !l_IsInitial;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

    }
}
