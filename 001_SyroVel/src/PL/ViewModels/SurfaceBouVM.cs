/*
 * Runs a Civil 3D dialog that adds the drawing objects the user selects as boundaries to a chosen
 * TIN surface. The constructor loads saved settings, or writes defaults when no settings file
 * exists, then fills them with the drawing's current TIN surfaces and layers. Execute checks the
 * input and closes the window so the drawing can take picks. ExecuteAction then collects object
 * ids, either picked by hand or every object on a layer, and passes them to AddBou inside a
 * transaction. AddBou may first strip existing boundaries and then rebuilds the surface; the
 * settings are saved after every run.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil;
using SyroVel.Core.MVVM;
using SyroVel.PL.Models.SurfaceBou;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace SyroVel.PL.ViewModels
{
    public partial class SurfaceBouVM : BaseDialogVM, PL.Core.Interfaces.ICommandInfo
    {
        /// <summary>
        /// Appended to SD.APP_NAME to form the initial Title, which GetDialogTitle and the help
        /// window title build on.
        /// </summary>
        private const string _vmTopic = " - Multiple Surface Boundary";
        private const string _settingsFile = "SurfaceBouSettings.data";

        //LOGS
        private const string logPickFail = "Failed Picking base: {0}";
        private const string logFillSurfaceFail = "Failed Filling surface: {0}";
        private const string logPickSelectionFail = "Failed creating selection set: {0}";
        private const string logMakeBoundariesFail = "Failed make boundaries: {0}";
        private const string logAddBoundariesFail = "Failed adding boundaries: {0}";

        //VIEW LOGS
        private const string logViewSurfaceEmpty = "Source Surface Name not specified!";
        private const string logViewSurfaceCaption = "Missing Surfase Name";
        private const string logViewBoundaryObjectsLayerEmpty = "Boundary Objects Layer Name not specified !";
        private const string logViewLayerCaption = "Missing Layer";
        private const string logViewNoObjectsinLayer = "Not found any object(s) on Boundary layer";
        private const string logViewSelectionCaption = "Missing Selection Set";



        /// <summary>
        /// Assigned once in the constructor and used for both reading and writing the settings
        /// model.
        /// </summary>
        private readonly string filepath;
        private Version _version;

        private string _title = SD.APP_NAME + _vmTopic;
        public string Title
        {
            get => _title;
            set { _ = SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); }
        }


        public Version Version
        {
            get => _version;
            set { _ = SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); }
        }

        private double height = 520;
        public double Height
        {
            get => height;
            set { _ = SetProperty(ref height, value); OnPropertyChanged(nameof(Height)); }
        }
        private double width = 800;
        public double Width
        {
            get => width;
            set { _ = SetProperty(ref width, value); OnPropertyChanged(nameof(Width)); }
        }
        private double minHeight = 520;
        public double MinHeight
        {
            get => minHeight;
            set { _ = SetProperty(ref minHeight, value); OnPropertyChanged(nameof(MinHeight)); }
        }
        private double minWidth = 600;
        public double MinWidth
        {
            get => minWidth;
            set { _ = SetProperty(ref minWidth, value); OnPropertyChanged(nameof(MinWidth)); }
        }

        private SurfaceBouM settings;
        public SurfaceBouM Settings
        {
            get => settings;
            set { _ = SetProperty(ref settings, value); OnPropertyChanged(nameof(Settings)); }
        }



        


        private bool isHelpEnabled;
        public bool IsHelpEnabled
        {
            get => isHelpEnabled;
            set { _ = SetProperty(ref isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); }
        }

        /// <summary>
        /// The order matters: _version is set before GetDialogTitle reads Version, and filepath is
        /// set before ReadSettings opens it. Because pgMonitorH is set false here and later passed
        /// as AddBou's bCreatBackup, the backup branch there is not taken.
        /// </summary>
        public SurfaceBouVM(Version version)
        {


            _version = version;
            InitializeCommands();
            pgMonitorH = false;
            filepath = Path.Combine(AppPath.AppDataC3DILDir, _settingsFile) ?? "";
            this.WindowTitle = GetDialogTitle();
            ReadSettings();
            this.IsHelpEnabled = false;

        }




        /// <summary>
        /// These three fields carry the dialog choices into ExecuteAction's AddBou call as
        /// bCreatBackup, bRemoveExisting and dMidOrd. Only ExecuteCmdAction sets the last two, so
        /// they hold whatever the latest Execute stored.
        /// </summary>
        private bool pgMonitorH;
        private bool stripFlag;
        private double pgMinOffset;

        public RelayCommand<object> PickBaseCmd { get; private set; }
        public RelayCommand<object> ExecuteCmd { get; set; }
        public RelayCommand<object> CancelCmd { get; set; }
        public override RelayCommand<object> HelpCmd { get; set; }
        public override RelayCommand<object> UrlOpenCmd { get; set; }

        private void InitializeCommands()
        {
            this.ExecuteCmd = new RelayCommand<object>(ExecuteCmdAction, CanExecuteCmdAction);
            this.CancelCmd = new RelayCommand<object>(CancelCmdAction, CanCancelCmdAction);
            this.PickBaseCmd = new RelayCommand<object>(PickBase);
            this.HelpCmd = new RelayCommand<object>(HelpCmdAction, CanHelpCmdAction);
        }



        /// <summary>
        /// Runs when the user confirms the dialog. Returning early on a failed check leaves the
        /// window open so the input can be corrected.
        /// </summary>
        private void ExecuteCmdAction(object a)
        {
            if (Settings.SelectedGround == null)
            {
                _dlgSrv.ShowMsg(logViewSurfaceEmpty, logViewSurfaceCaption);
                return;
            }
            // A layer is required only in by-layer mode; manual picking ignores SelectedLayer.
            if (Settings.IsByLayer && Settings.SelectedLayer == null)
            {
                _dlgSrv.ShowMsg(logViewBoundaryObjectsLayerEmpty, logViewLayerCaption);
                return;
            }

            stripFlag = Settings.IsRemove;
            pgMinOffset = 0.01;
            // The entries are written with a dot, so they are read in the invariant culture. An
            // entry that does not parse leaves the 0.01 used before any choice. For example,
            // "0.050" gives 0.05, while an empty entry gives 0.01.
            if (double.TryParse(Settings.SelectedMidOrdinateDistance, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double num))
            {
                pgMinOffset = num;
            }

            ((System.Windows.Window)this.Window).Close();
            // The window is closed first because ExecuteAction may prompt for a selection in the
            // drawing editor.
            bool executed = ExecuteAction();

            // Settings are saved whether or not the run succeeded, so the next dialog reopens with
            // the same choices.
            WriteSettings(Settings);

            // OK only when ExecuteAction returned true; a missing layer selection or a logged
            // exception gives Cancel.
            this.DialogResult = executed ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
        }

        private bool CanExecuteCmdAction(object a) => true;
        private void CancelCmdAction(object a)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            ((System.Windows.Window)this.Window).Close();
        }
        private bool CanCancelCmdAction(object a) => true;
        



        /// <summary>
        /// Hides the dialog so the user can pick a surface in the drawing, then reopens the same
        /// view model through _plSrv. The read-only transaction is disposed without a commit. Any
        /// exception while picking or reading is logged, and the dialog still comes back.
        /// </summary>
        private void PickBase(object a)
        {
            ((System.Windows.Window)this.Window).Close();
            try
            {
                Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                PromptEntityOptions opts = new PromptEntityOptions("\n Pick the base size to copy.");
                ObjectId id = editor.GetEntity(opts).ObjectId;
                Transaction t = _c3dSrv.StartTransaction(out bool _, false);
                using (t)
                {
                    // A picked entity that is not a surface leaves SelectedGround unchanged; a
                    // surface replaces it with a new model built from its name.
                    if (t.GetObject(id, OpenMode.ForRead) is Surface surf)
                    {
                        Settings.SelectedGround = new Models.Common.SurfaceM(surf.Name);
                    }
                }
            }
            catch (Exception e)
            {
                _logSrv.Err(String.Format(logPickFail, e.Message) + Environment.NewLine);
            }
            _plSrv.ShowSurfaceBou(this);
        }

        /// <summary>
        /// Loads the help text from SurfaceBou.rtf through _ioSrv. A failure is logged and also
        /// shown as a warning titled after the dialog.
        /// </summary>
        private void HelpCmdAction(object a)
        {
            try
            {
                HelpCmdVM vm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("SurfaceBou.rtf"));
                vm.Title = "Help - " + GetDialogTitle();
                _plSrv.ShowHelpCmd(vm);
            }
            catch (Exception e)
            {
                _logSrv.Err(e.Message + Environment.NewLine);
                _dlgSrv.ShowWrn(GetDialogTitle() + " - Help", e.Message ?? "");
            }
        }
        private bool CanHelpCmdAction(object a) => true;

        /// <summary>
        /// For example, Version 1.2 gives the current Title followed by " - Version 1.2".
        /// </summary>
        public override string GetDialogTitle() => $"{this.Title} - Version {this.Version}";



        public void WriteSettings(SurfaceBouM surfaceBouM)
        {
            _ioSrv.Write(surfaceBouM, this.filepath);
        }
        /// <summary>
        /// A missing file is created at once from the defaults, so a later run reads it. Either way
        /// GetSettings then refreshes the loaded model against the open drawing.
        /// </summary>
        private void ReadSettings()
        {
            FileInfo fInfo = new FileInfo(this.filepath);
            SurfaceBouM input;
            if (fInfo.Exists)
            {
                input = _ioSrv.Read<SurfaceBouM>(path: this.filepath);
            }
            else
            {
                input = GetDefaultSettings();
                WriteSettings(input);
            }
            Settings = GetSettings(input);
        }

        /// <summary>
        /// The distance choices are written with a dot so the invariant-culture parse in
        /// ExecuteCmdAction reads them; "0.000" parses to 0. Grounds set here is replaced by
        /// GetSettings before the dialog uses it.
        /// </summary>
        private SurfaceBouM GetDefaultSettings()
        {
            return new SurfaceBouM()
            {
                IsShow = false,
                IsManualy = true,
                Grounds = _c3dSrv.GetSurfaceBouData(),
                MidOrdinateDistanceColl = new ObservableCollection<string>
                {
                    "1.000", "0.100", "0.050", "0.020", "0.010", "0.005", "0.002", "0.001", "0.000"
                }
            };
        }

        /// <summary>
        /// Whatever was saved, IsShow and IsManualy are reset, so each dialog opens in manual mode
        /// with Show boundaries. When the drawing has no TIN surface, SelectedGround keeps its
        /// saved value.
        /// </summary>
        private SurfaceBouM GetSettings(SurfaceBouM input)
        {
            input.IsShow = false;
            input.IsManualy = true;
            
            FillSurfacesCombo(ref input, Autodesk.Civil.SurfaceType.Tin);
            if (input.Grounds.Count > 0) { input.SelectedGround = input.Grounds[0]; }
            // A fresh collection is needed because FillLayersList only appends; this also drops
            // layers saved from an earlier drawing.
            input.Layers = new ObservableCollection<LayerM>();
            FillLayersList(ref input);
            return input;
        }

        /// <summary>
        /// Lists the drawing's surfaces of the given type; an existing list is replaced.
        /// </summary>
        public void FillSurfacesCombo(ref SurfaceBouM surfaceBouM, SurfaceType surfaceType)
        {
            surfaceBouM.Grounds = new ObservableCollection<Models.Common.SurfaceM>();
            foreach (Surface surface in _c3dSrv.GetSurfaces())
            {
                // Patterns are tried in order, so both volume cases are checked before the
                // TinSurface case. Anything not matched is counted as Grid.
                SurfaceType type = surface switch
                {
                    Autodesk.Civil.DatabaseServices.TinVolumeSurface => SurfaceType.TinVolume,
                    Autodesk.Civil.DatabaseServices.GridVolumeSurface => SurfaceType.GridVolume,
                    Autodesk.Civil.DatabaseServices.TinSurface => SurfaceType.Tin,
                    _ => SurfaceType.Grid,
                };
                if (type == surfaceType) { surfaceBouM.Grounds.Add(new Models.Common.SurfaceM(surface.Name)); }
            }
        }

        /// <summary>
        /// Appends every non-null layer the service returns. surfaceBouM.Layers must already exist.
        /// </summary>
        public void FillLayersList(ref SurfaceBouM surfaceBouM, string Filter = "*")
        {
            foreach (LayerM layer in _c3dSrv.GetDrawingLayers())
            {
                if (layer != null) { surfaceBouM.Layers.Add(layer); }
            }
        }



        /// <summary>
        /// Returns false when the by-layer selection finds nothing or an exception escapes; a
        /// manual pick that yields no ids still returns true without adding anything.
        /// </summary>
        private bool ExecuteAction()
        {
            //Selection Set 
            string surfaceName = string.Empty;
            ObjectId[] ids = null;
            // IsManualy is tested first, so manual picking wins when both modes are set.
            if (Settings.IsManualy)
            {
                // Both wildcards let the user pick any object type on any layer.
                ids = CreateSelectionSet("Select Boundary Objects", "*", "*");
            }
            else if (Settings.IsByLayer)
            {
                // "Select All" makes CreateSelectionSet take every matching object in the drawing
                // without prompting, filtered to the chosen layer's name.
                ids = CreateSelectionSet("Select All", "*", this.Settings.SelectedLayer.Name);
                if (ids == null || ids.Length == 0)
                {
                    _dlgSrv.ShowMsg(logViewNoObjectsinLayer, logViewSelectionCaption);
                    return false;
                }
            }

            try
            {
                //Start Transaction
                Transaction t = _c3dSrv.StartTransaction(out bool startTransaction, false);
                using (t)
                {
                    if(ids != null)
                    {
                        ObjectIdCollection coll = new ObjectIdCollection();
                        foreach(var id in ids) { coll.Add(id); }

                        SurfaceBoundaryType itype = SurfaceBoundaryType.Show;
                        // IsShow chooses Hide boundaries; otherwise Show boundaries are added.
                        itype = Settings.IsShow ? SurfaceBoundaryType.Hide : SurfaceBoundaryType.Show;

                        AddBou(Settings.SelectedGround.Name, coll, pgMinOffset, itype,
                                this.pgMonitorH, this.stripFlag, surfaceName, true
                            );
                    }
                    
                    // Commits only when this call opened the transaction; when the service reports
                    // an existing one, that owner ends it.
                    if(startTransaction) { t.Commit(); }
                }
            }
            catch (Exception e)
            {
                // AddBou logs and rethrows its own failures, so this catch is reached after they
                // are logged there too, and one failure can leave several log lines.
                _logSrv.Err(String.Format(logFillSurfaceFail, e.Message) + Environment.NewLine);
                return false;
            }
            return true;
        }


        /// <summary>
        /// The filter matches DXF entity type name and layer name, where "*" matches anything. The
        /// prompt text doubles as the mode switch: "Select All", compared case-insensitively, takes
        /// every matching object without asking, and any other text starts an interactive pick. A
        /// non-OK status, such as a cancelled pick or no match, returns null, as does a logged
        /// exception.
        /// </summary>
        public ObjectId [] CreateSelectionSet(string cMessage, string ObjName = "*", string ClayName = "*") 
        {
            try
            {
                SelectionFilter filter = new SelectionFilter(
                    new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.Start, ObjName),
                        new TypedValue((int)DxfCode.LayerName, ClayName)
                    });
                PromptSelectionOptions opList = new PromptSelectionOptions
                {
                    MessageForAdding = cMessage,
                    AllowDuplicates = true
                };
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

                PromptSelectionResult acSSPrompt;
                if (String.Equals(cMessage, "Select All", StringComparison.OrdinalIgnoreCase))
                {
                    acSSPrompt = ed.SelectAll(filter);
                }
                else
                {
                    acSSPrompt = ed.GetSelection(opList, filter);
                }


                if (acSSPrompt.Status == PromptStatus.OK)
                {
                    return acSSPrompt.Value.GetObjectIds();
                }
            }
            catch (Exception e)
            {
                _logSrv.Err(String.Format(logPickSelectionFail, e.Message) + Environment.NewLine);
            }
            return null;
        }






        /// <summary>
        /// Adds oobColl as boundaries of type itype to the surface named SurfName, with dMidOrd as
        /// the mid-ordinate distance. Optionally it first clones the surface as a backup and
        /// removes existing boundaries.
        /// </summary>
        public void AddBou(string SurfName, ObjectIdCollection oobColl,
                    double dMidOrd, SurfaceBoundaryType itype, bool bCreatBackup, bool bRemoveExisting, string sFrozenLayer, bool bTwoTypes
                )
        {
            if (oobColl == null) { return; }
            if (oobColl.Count < 0) { return; }
            try
            {
                //Start Transaction
                Transaction t = _c3dSrv.StartTransaction(out bool startFlag, false);
                // ExecuteAction's transaction, handed back here, is left for it to end.
                using (startFlag ? t : null)
                {
                    BlockTable bt = t.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(t, bt, OpenMode.ForWrite))
                    {
                        // The surface is opened through _c3dSrv by name, so SurfName must match an
                        // existing surface.
                        Surface surf = _c3dSrv.OpenSurface(SurfName, OpenMode.ForWrite);
                        // A failed backup is only logged, and the boundary work below still runs.
                        if (bCreatBackup)
                        {
                            try
                            {
                                //Create Surf Nrder Backup
                                if (surf.Clone() is Surface backSurf)
                                {
                                    // For example, a surface named "EG" gets a backup named "EG
                                    // (backup)", which is added to the block table record and
                                    // registered with the transaction.
                                    backSurf.Name = surf.Name + " (backup)";
                                    ObjectId oId = btr.AppendEntity(backSurf);
                                    t.AddNewlyCreatedDBObject(backSurf, true);
                                    Entity entity = oId.GetObject(OpenMode.ForRead) as Entity;
                                    if (sFrozenLayer != "") { entity.Layer = sFrozenLayer; }
                                }
                            }
                            catch (Exception e)
                            {
                                _logSrv.Err(String.Format(logAddBoundariesFail, e.Message) + Environment.NewLine);
                            }
                        }

                        try
                        {
                            //Upgrade surf to write 
                            surf.UpgradeOpen();
                            if (bRemoveExisting == true)
                            {
                                int num = 0;
                                // With bTwoTypes, every Hide boundary goes first, whatever itype
                                // is. For example, boundary types [Hide, Show, Hide] with itype
                                // Show lose both Hides here and then the Show below, so num is 3.
                                if (bTwoTypes == true)
                                {
                                    for (int i = 0; i < surf.BoundariesDefinition.Count; i++)
                                    {
                                        if (surf.BoundariesDefinition[i].BoundaryType == SurfaceBoundaryType.Hide)
                                        {
                                            surf.BoundariesDefinition.RemoveAt(i);
                                            // RemoveAt shifts the next boundary into index i, so
                                            // the index is stepped back to examine it.
                                            i--;
                                            num++;
                                        }
                                    }
                                }
                                for (int i = 0; i < surf.BoundariesDefinition.Count; i++)
                                {
                                    if (surf.BoundariesDefinition[i].BoundaryType == itype)
                                    {
                                        surf.BoundariesDefinition.RemoveAt(i);
                                        i--;
                                        num++;
                                    }
                                }
                                // The surface is rebuilt after removals only when something was
                                // actually removed.
                                if (num > 0) { surf.Rebuild(); }
                            }

                            // The mid-ordinate distance is the value passed by the caller as dMidOrd.
                            surf.BoundariesDefinition.AddBoundaries(oobColl, dMidOrd, itype, true);
                            surf.Rebuild();

                            surf.Dispose();
                        }
                       
                        catch (Exception e)
                        {
                            _logSrv.Err(String.Format(logAddBoundariesFail, e.Message) + Environment.NewLine);
                            // Rethrown so the outer catch, and then ExecuteAction, also see the
                            // failure and the commit below is skipped.
                            throw;
                        }

                    }
                    if (startFlag) { t.Commit(); }
                }
            }
            catch (Exception e)
            {
                _logSrv.Err(String.Format(logAddBoundariesFail, e.Message) + Environment.NewLine);
                throw;
            }


        }


    }
}
