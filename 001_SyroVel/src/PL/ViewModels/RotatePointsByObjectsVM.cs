/*
 * Sets the marker and label rotation of the COGO points in a chosen Civil 3D point group so that
 * each point lines up with curves the user picks in the drawing. The constructor creates the
 * commands, builds the settings file path, loads the UI collections from _c3dSrv and then restores
 * the saved point group through ReadSettings. That restore needs Collections to be filled first.
 * ExecuteExecute resolves the group by name inside a transaction, asks for curves once, and calls
 * RotateBoundedPnt for every point number in the group. On success the settings are saved and the
 * window closes with OK. Cancel closes without saving, and Help shows an RTF help file.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.RotatePointsByObjects;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Dialog view model: the property block feeds window bindings, and the command block reacts to
    /// the dialog buttons.
    /// </summary>
    public class RotatePointsByObjectsVM : BaseDialogVM, ICommandInfo
    {
        # region Properties
        /// <summary>By default - $"{SD.APP_NAME} - Rotate Points By Objects"</summary>
        public string Title 
        { 
            get => title; 
            set 
            { 
                // OnPropertyChanged runs after SetProperty whether or not the value changed, so
                // bindings on Title are refreshed on every assignment; the same pattern repeats in
                // every property below.
                SetProperty(ref title , value, nameof(Title));
                OnPropertyChanged(nameof(Title));
            }
        }
        /// <summary>
        /// Built at field initialisation from the const suffix, e.g. APP_NAME followed by " -
        /// Rotate Points By Objects".
        /// </summary>
        private string title = SD.APP_NAME + TITLE_LNG;

        /// <summary>Dialog version</summary>
        public Version Version 
        { 
            get => version; 
            set 
            {
                SetProperty(ref version , value, nameof(Version));
                OnPropertyChanged(nameof(Version));
            }
        }

        private Version version = new Version(2, 0, 0, 0);

        /// <summary>By default - 160d</summary>
        public double Height 
        { 
            get => height; 
            set 
            { 
                SetProperty(ref height , value, nameof(Height));
                OnPropertyChanged(nameof(Height));
            }
        }
        private double height = 160;

        /// <summary>By default - 350d</summary>
        public double Width 
        { 
            get => width; 
            set 
            { 
                SetProperty(ref width , value, nameof(Width));
                OnPropertyChanged(nameof(Width));
            }
        }
        private double width = 350;

        /// <summary>By default - 160d</summary>
        public double MinHeight 
        { 
            get => minHeight; 
            set 
            { 
                SetProperty(ref minHeight , value, nameof(MinHeight));
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        private double minHeight = 160;

        /// <summary>By default - 350d</summary>
        public double MinWidth 
        { 
            get => minWidth; 
            set 
            { 
                SetProperty(ref minWidth , value, nameof(MinWidth));
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        private double minWidth = 350;

        /// <summary>Property contains Collections of elements to build UI</summary>
        public RotatePointsByObjectsCollectionsM Collections 
        { 
            get => collections; 
            set 
            { 
                SetProperty(ref collections , value, nameof(Collections));
                OnPropertyChanged(nameof(Collections));
            }
        }
        /// <summary>
        /// Stays null until the constructor fills it, and ReadSettings looks up point groups in it.
        /// </summary>
        private RotatePointsByObjectsCollectionsM collections;

        public RotatePointsByObjectsSettingsM Settings
        {
            get => settings;
            set 
            { 
                SetProperty(ref settings , value, nameof(Settings));
                OnPropertyChanged(nameof(Settings));
            }
        }
        /// <summary>
        /// Starts as a fresh instance so Settings is non-null before ReadSettings runs;
        /// ReadSettings may replace it with defaults.
        /// </summary>
        private RotatePointsByObjectsSettingsM settings = new RotatePointsByObjectsSettingsM();

        /// <summary>
        /// By default - false. For help button processing.
        /// If <c>IsHelpEnabled == true</c> - help button becomes visible on top bar of <c>Title</c>
        /// </summary>
        public bool IsHelpEnabled
        {
            get => isHelpEnabled;
            set 
            { 
                SetProperty(ref isHelpEnabled , value, nameof(IsHelpEnabled));
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }
        private bool isHelpEnabled = false;
        #endregion

        #region Private fields
        private const string TITLE_LNG = " - Rotate Points By Objects";
        private const string FILE_NAME = "RotatePointsByObjectsSettings.data";
        private const string SELECT_PG = "Select Point Group first";
        /// <summary>
        /// Comma-separated DXF entity names for a type filter (group code 0), so the selection
        /// accepts any one of these curve kinds.
        /// </summary>
        private const string OBJ_CURVE = "LINE,ARC,CIRCLE,ELLIPSE,SPLINE,LWPOLYLINE,POLYLINE,AECC_ALIGNMENT,AECC_FEATURE_LINE";
        private const string TTL_HELP_CMD = "Help - ";
        private const string ERR_HELP_CMD = " - help not available";

        /// <summary>
        /// Assigned once in the constructor; ReadSettings, ExecuteExecute and WriteSettings all
        /// read and write this same file.
        /// </summary>
        private readonly string _fileName;
        #endregion
        public RotatePointsByObjectsVM()
        {
            // Commands are created before anything else so they exist before the window binds to
            // them.
            InitializeCmd();
            _fileName = System.IO.Path.Combine(AppPath.AppDataC3DILDir, FILE_NAME) ?? "";
            WindowTitle = GetDialogTitle();
            // Assigned to the field, bypassing the setter, so no change notification is raised;
            // this must come before ReadSettings.
            collections = _c3dSrv.GetRotatePointsByObjectsData();
            ReadSettings();
            IsHelpEnabled = false;
        }
        /// <summary>
        /// Restores only the selected point group from the settings file, keeping it only if a
        /// group of that name still exists in Collections; otherwise it falls back to GetDefaults.
        /// </summary>
        private void ReadSettings()
        {
            string fn = _fileName;
            System.IO.FileInfo fi = new System.IO.FileInfo(fn);
            RotatePointsByObjectsSettingsM rslt = new RotatePointsByObjectsSettingsM();
            
            // When the file is absent, rslt stays a new instance and goes through the same checks
            // below.
            if (fi.Exists)
            {
                rslt = _ioSrv.Read<RotatePointsByObjectsSettingsM>(fn);
            }
            // A saved entry with no group or no group name gives the defaults, as does a name no
            // longer found in the drawing.
            if (rslt.SelectedPointGroup == null || rslt.SelectedPointGroup.Name == null)
            {
                Settings = RotatePointsByObjectsSettingsM.GetDefaults(Collections);
            }
            else if (!RotatePointsByObjectsSettingsM.IsPointGroupExist(Collections, rslt.SelectedPointGroup.Name))
            {
                Settings = RotatePointsByObjectsSettingsM.GetDefaults(Collections);
            }
            else
            {
                // The group is taken again from Collections by name rather than from the file
                // object, so the selection is an item of the current list; other saved values from
                // rslt are not applied.
                Settings.SelectedPointGroup = RotatePointsByObjectsSettingsM
                    .GetPointGroupByName(Collections,rslt.SelectedPointGroup.Name);
            }
            // Written back in every branch, so the file is created on first use and always
            // reflects the settings in effect.
            _ioSrv.Write(Settings, fn);
        }
        #region Commands
        public RelayCommand<object> ExecuteCmd { get; private set; }
        public RelayCommand<object> CancelCmd { get; private set; }
        public override RelayCommand<object> HelpCmd { get; set; }
        public override RelayCommand<object> UrlOpenCmd { get; set; }

        private void InitializeCmd()
        {
            ExecuteCmd = new RelayCommand<object>(ExecuteExecute, ExecuteCanExecute);
            CancelCmd = new RelayCommand<object>(CancelExecute, CancelCanExecute);
            HelpCmd = new RelayCommand<object>(HelpExecute, HelpCanExecute);
        }
        private void ExecuteExecute(object obj)
        {
            // Without a selected group nothing is opened; the dialog stays open after the message.
            if (Settings.SelectedPointGroup is null)
            {
                _dlgSrv.ShowMsg(Title, SELECT_PG);
                return;
            }
            try
            {
                Transaction tr;
                bool selfOpenned;
                // selfOpenned tells whether this call started the transaction, and only then is it
                // committed below.
                tr = _c3dSrv.GetTransaction_v2(out selfOpenned);
                using (tr)
                {
                    CivilDocument cd = CivilApplication.ActiveDocument;
                    ObjectId idPG = ObjectId.Null;
                    // PointGroups is indexed by the saved group name to get its ObjectId.
                    idPG = cd.PointGroups[Settings.SelectedPointGroup.Name];

                    if (idPG != ObjectId.Null)
                    {
                        PointGroup pg = idPG.GetObject(OpenMode.ForRead) as PointGroup;
                        if (pg is not null)
                        {
                            uint[] pnts = pg.GetPointNumbers();
                            // An empty group skips the curve prompt, yet the settings are still
                            // saved and the dialog still closes with OK.
                            if (pnts.Count() > 0)
                            {
                                PromptSelectionResult pr = GetCurveSelection();
                                if (pr.Status != PromptStatus.OK)
                                {
                                    // A cancelled or failed selection throws inside the using
                                    // block, so the commit is skipped, and the catch below logs
                                    // and rethrows the message.
                                    throw new Exception("Operation is cancelled");
                                }
                                // The count check above matters: with an empty array, the uint
                                // expression pnts.Count() - 1 would not give a negative bound.
                                for (uint i = 0; i <= pnts.Count() - 1; i++)
                                {
                                    ObjectId pid = cd.CogoPoints.GetPointByPointNumber(pnts[i]);
                                    // Opened for write, since its rotation properties are set.
                                    CogoPoint cgpnt = tr.GetObject(pid, OpenMode.ForWrite) as CogoPoint;
                                    Point3d mip = cgpnt.GeometricExtents.MinPoint;
                                    Point3d map = cgpnt.GeometricExtents.MaxPoint;
                                    mip = new Point3d(mip.X, mip.Y, 0.0);
                                    map = new Point3d(map.X, map.Y, 0.0);
                                    Point3d pos = new Point3d(cgpnt.Easting, cgpnt.Northing, 0.0);
                                    // The same picked curves are used for every point.
                                    ObjectId[] ids = pr.Value.GetObjectIds();
                                    // A point for which no curve yields a direction keeps its
                                    // current rotation.
                                    RotateBoundedPnt(tr, ref cgpnt, ids);
                                }
                            }
                        }
                    }
                    if(selfOpenned)
                    {
                        tr.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the method name and rethrown with only its message, so
                // the window stays open.
                _logSrv.Err($"{nameof(RotatePointsByObjectsVM)}.ExecuteExecute ex: {ex.Message}");
                throw new Exception(ex.Message);
            }
            // Settings are saved only after the transaction block finishes without an exception.
            _ioSrv.Write(Settings, _fileName);
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Window.Close();
        }
        /// <summary>
        /// Prompts the user for curves, filtered to the entity types in OBJ_CURVE.
        /// </summary>
        private Autodesk.AutoCAD.EditorInput.PromptSelectionResult GetCurveSelection()
        {
            Autodesk.AutoCAD.EditorInput.Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            SelectionFilter filter = new SelectionFilter(new TypedValue[] { new TypedValue(0, OBJ_CURVE) });
            // SingleOnly ends the prompt after one selection pass, and SelectEverythingInAperture
            // takes every object under the pick box.
            PromptSelectionOptions prs = new PromptSelectionOptions() 
            {
                MessageForAdding = "Please select objects:",
                SelectEverythingInAperture = true,
                SingleOnly = true,
                
            };
            var sss = Application.GetSystemVariable("PICKFIRST");
            Application.SetSystemVariable("PICKFIRST", 0);
            return ed.GetSelection(prs, filter);
        }
        
        /// <summary>
        /// Sets the current view to a square of side thickness centred on the XY of center.
        /// </summary>
        private void ZoomTo(Point3d center, double thickness)
        {
            ViewTableRecord view = new ViewTableRecord();
            // CenterPoint property is a Point2d because that's all a view needs to know.
            view.CenterPoint = new Point2d(center.X, center.Y);
            view.Height = thickness;
            view.Width = thickness;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.Editor.SetCurrentView(view);
        }
        /// <summary>
        /// For each picked curve, finds the spot nearest the point and the curve's direction there,
        /// and sets both rotations to that angle. Every curve that gives a direction overwrites the
        /// previous one, so the last one wins. Returns true if any rotation was set. Errors are
        /// logged, not thrown, and the result reached so far is returned.
        /// </summary>
        private bool RotateBoundedPnt(Transaction t, ref CogoPoint pnt, ObjectId[] idarr)
        {
            bool rslt = false;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Point3d center = pnt.Location;

            try
            {
                foreach (ObjectId id in idarr)
                {
                    Curve cur = t.GetObject(id, OpenMode.ForRead) as Curve;
                    if (cur != null)
                    {
                        // Projecting along the Z axis makes the point's elevation irrelevant, and
                        // extend false keeps the result on the curve itself.
                        Point3d intersectPoint = cur.GetClosestPointTo(center, Vector3d.ZAxis, false);
                        double distAtMin = cur.GetDistAtPoint(intersectPoint);

                        // The point is recomputed from the distance so that it and east1 come from
                        // the same distance measure.
                        Point3d intersectPoint2 = cur.GetPointAtDist(distAtMin);
                        Point3d east1 = intersectPoint2;
                        try
                        {
                            // The direction comes from a point 0.001 further along. Example: a
                            // line from (0,0) to (10,0) and a point at (3,2) give the closest
                            // point (3,0), distance 3, east1 (3.001,0) and angle 0.
                            east1 = cur.GetPointAtDist(distAtMin + 0.001);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // At the curve end the forward step throws, so a point 0.001 back
                                // is used; the direction then points the other way, and the flip
                                // below can bring it back to a readable angle.
                                east1 = cur.GetPointAtDist(distAtMin - 0.001);
                            }
                            catch (Exception eex)
                            {
                                _logSrv.Err($"{nameof(RotatePointsByObjectsVM)}.ExecuteExecute 2ex: {eex.Message}");
                            }
                        }
                        
                        // The points stay equal only if both steps failed, and then this curve
                        // leaves the point unchanged.
                        if (intersectPoint2 != east1)
                        {
                            double kat = Math.Atan2(east1.Y - intersectPoint2.Y, east1.X - intersectPoint2.X);
                            // Atan2 gives (-π, π]; it is moved into [0, 2π), as in
                            // RotatePointsByAlignmentVM, and angles in (π/2, 3π/2] are turned by π
                            // so labels never read upside down; e.g. 2.5 rad becomes about
                            // -0.64 rad and -2.5 rad about 0.64 rad.
                            if (kat < 0) kat += 2 * Math.PI;
                            if (!(kat > Math.PI * 1.5) && kat > (Math.PI * 0.5))
                            {
                                kat -= Math.PI;
                            }
                            pnt.MarkerRotation = kat;
                            pnt.LabelRotation = kat;
                            rslt = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logSrv.Err($"{nameof(RotatePointsByObjectsVM)}.ExecuteExecute 3ex: {ex.Message}");
            }
            return rslt;
        }
        /// <summary>
        /// Always enabled; the missing-group case is handled inside ExecuteExecute instead.
        /// </summary>
        private bool ExecuteCanExecute(object obj)
        {
            return true;
        }
        /// <summary>
        /// Closes without writing the settings file, so the choices made in this session are lost.
        /// </summary>
        private void CancelExecute(object obj)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }
        private bool CancelCanExecute(object obj)
        {
            return true;
        }
        private void HelpExecute(object obj)
        {
            try
            {
                // Help text comes from ReadMe.rtf. Any failure is logged and shown as a warning
                // rather than passed on.
                HelpCmdVM vm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("ReadMe.rtf"));
                vm.Title = TTL_HELP_CMD + GetDialogTitle();
                _plSrv.ShowHelpCmd(vm);
            }
            catch (Exception ex)
            {
                _logSrv.Err($"{ex.Message} : {nameof(RotatePointsByObjectsVM)}.HelpExecute");
                _dlgSrv.ShowWrn($"{GetDialogTitle()}{ERR_HELP_CMD}", ex.Message ?? "");
            }
        }
        private bool HelpCanExecute(object obj)
        {
            return true;
        }
        #endregion
        #region Public part

        public override string GetDialogTitle()
        {
            return $"{Title} - {Version}";
        }


        /// <summary>
        /// Saves the current Settings to the same file that ReadSettings uses.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write<RotatePointsByObjectsSettingsM>(Settings, _fileName);
        }
        #endregion
    }
}
