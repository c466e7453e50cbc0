/*
 * Builds Civil 3D profiles from 3D polylines projected onto a chosen alignment, and drives the
 * dialog that collects the polylines and the settings. The constructor wires the commands, fixes
 * the settings file path, loads collections from _c3dSrv, and then reads or creates the settings.
 * The select command hides the dialog so the user can pick polylines in the drawing, appends their
 * ids to Collections.PolylinesColl and shows the same view model again through _plSrv. The execute
 * command checks its inputs and opens one transaction. For each picked Polyline3d it gathers the
 * vertices, drops near-duplicate points, converts each vertex to a station and elevation on the
 * alignment and chains fixed tangents into a new profile, then saves the settings and closes with
 * OK.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.PLine2Plof;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyroVel.PL.ViewModels
{
    public class PLine2PlofVM : BaseDialogVM, ICommandInfo
    {
        private const string TitleSuffix = " - Polyline To Profile";
        private const string SettingsFileName = "PLine2PlofSettings.data";
        private const string SelectPolylinesMessage = "Select 3D Polyline(s):";
        /// <summary>
        /// POLYLINE is the DXF entity name used as the group-code 0 selection filter; AutoCAD uses
        /// it for both 2D and 3D polylines, so the execute loop's Polyline3d cast is what drops the
        /// 2D ones.
        /// </summary>
        private const string PolylineEntityType = "POLYLINE";
        /// <summary>
        /// Set once in the constructor and reused by both the read in _LoadProperties and every
        /// later write, so all loads and saves go to the same file.
        /// </summary>
        private readonly string _settingsFile;
        private PLine2PlofCollectionsM? _collections;
        private PLine2PlofSettingsM? _settings;
        private bool _isHelpEnabled;
        private RelayCommand<object> _executeCmd;
        private RelayCommand<object> _cancelCmd;
        private RelayCommand<object> _select3DPolylinessCmd;
        private RelayCommand<object> _helpCmd;
        private RelayCommand<object> _urlOpenCmd;

        public string Title
        {
            get { return _title; }
            set
            {
                // SetProperty already raises PropertyChanged when the value differs; the extra
                // call raises it again without that check, so bindings refresh even on an equal
                // value.
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }
 
        public Version Version
        {
            get { return _version; }
            set
            {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set
            {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public PLine2PlofCollectionsM? Collections
        {
            get { return _collections; }
            set
            {
                SetProperty(ref _collections, value);
                OnPropertyChanged(nameof(Collections));
            }
        }

        public PLine2PlofSettingsM? Settings
        {
            get { return _settings; }
            set
            {
                SetProperty(ref _settings, value);
                OnPropertyChanged(nameof(Settings));
            }
        }

        public bool IsHelpEnabled
        {
            get { return _isHelpEnabled; }
            set
            {
                SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }

        // BACKING FIELDS
        private string _title = SD.APP_NAME + TitleSuffix;
        /// <summary>
        /// Shown after the title by GetDialogTitle, where Version(2024, 01, 01) prints as
        /// "2024.1.1".
        /// </summary>
        private Version _version = new Version(2024, 01, 01);
        private double _height = 200;
        private double _width = 600;
        private double _minHeight = 200;
        private double _minWidth = 600;

        public PLine2PlofVM()
        {
            // DI
            _LoadDI();
            // Must be assigned before _LoadProperties runs, because that method reads and writes
            // this path.
            _settingsFile = Path.Combine(AppPath.AppDataC3DILDir, SettingsFileName) ?? "";

            // Initialize
            WindowTitle = GetDialogTitle();
            // Collections has to be loaded before _LoadProperties, since the default settings are
            // built from it when no settings file exists yet.
            _collections = _c3dSrv.GetPLine2PlofData();
            _LoadProperties();

            IsHelpEnabled = false;
        }

        public RelayCommand<object> ExecuteCmd
        {
            get { return _executeCmd; }
            private set { _executeCmd = value; }
        }
        public RelayCommand<object> CancelCmd
        {
            get { return _cancelCmd; }
            private set { _cancelCmd = value; }
        }
        public RelayCommand<object> Select3DPolylinesCmd
        {
            get { return _select3DPolylinessCmd; }
            private set { _select3DPolylinessCmd = value; }
        }
        public override RelayCommand<object> HelpCmd
        {
            get { return _helpCmd; }
            set { _helpCmd = value; }
        }
        public override RelayCommand<object> UrlOpenCmd
        {
            get { return _urlOpenCmd; }
            set { _urlOpenCmd = value; }
        }

        // Backing field for C3DLandDb property
        private object? _c3dLandDb;

        // Property for C3DLandDb
        public object? C3DLandDb
        {
            get => _c3dLandDb;
            private set => _c3dLandDb = value;
        }

        private void _LoadDI()
        {
            // Every command is created here with a CanExecute that always returns true, so each
            // button is enabled regardless of state.
            Select3DPolylinesCmd = new RelayCommand<object>(DlgSelect3DPolylinesCmdExecute, DlgSelect3DPolylinesCmdCanExecute);
            ExecuteCmd = new RelayCommand<object>(DlgExecutingCmdExecute, DlgExecutingCmdCanExecute);
            CancelCmd = new RelayCommand<object>(DlgCancelingCmdExecute, DlgCancelingCmdCanExecute);
            HelpCmd = new RelayCommand<object>(DlgHelpCmdExecute, DlgHelpCmdCanExecute);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
        }

        /// <summary>
        /// The window is closed first so the drawing editor can take the pick. After the pick the
        /// same view model is shown again, so ids from earlier picks stay in the collection and new
        /// ones are appended. A cancelled or failed selection yields null, which becomes an empty
        /// array, so nothing is added but the dialog still reopens.
        /// </summary>
        private void DlgSelect3DPolylinesCmdExecute(object obj)
        {
            // Close form
            Window.Close();

            // Get objectids
            foreach (var objId in _GetSelection(SelectPolylinesMessage, PolylineEntityType) ?? Array.Empty<ObjectId>())
            {
                Collections.PolylinesColl.Add(objId);
            }
            _plSrv.ShowPLine2Plof(this);
        }
        private bool DlgSelect3DPolylinesCmdCanExecute(object obj) { return true; }
        private void DlgExecutingCmdExecute(object obj)
        {
            // Check couple pick points
            if (Settings.SelectedAlignment == null)
            {
                // Each failed check only shows a message and returns; the window stays open and
                // the settings are not saved.
                _dlgSrv.ShowErr("You must select an alignment", "Not selected");
            }
            else if (Collections.PolylinesColl == null)
            {
                _dlgSrv.ShowErr("You must select a 3D polyline", "Not selected");
            }
            else if (Collections.PolylinesColl.Count <= 0)
            {
                _dlgSrv.ShowErr("You must select a 3D polyline", "Not selected");
            }
            else
            {
                // canCommit comes from the service and decides whether this method commits. An
                // exception anywhere in the block is logged, and the code after the catch still
                // saves the settings and closes with OK.
                try
                {
                    // Get transaction
                    using var trans = _c3dSrv.GetTransaction(out bool canCommit, forceCommit: false);

                    // Read objects
                    var bt = trans.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    using (var btr = _c3dSrv.GetBlockTableRec(trans, bt, OpenMode.ForWrite))
                    {
                        foreach (var id in Collections.PolylinesColl)
                        {
                            var pline = trans.GetObject(id, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Polyline3d;
                            // Ids that do not open as a Polyline3d, such as 2D polylines that
                            // passed the POLYLINE filter, are skipped without a message.
                            if (pline != null)
                            {
                                // _AddProfile catches and logs its own errors, so a failure on one
                                // polyline does not stop the remaining ones.
                                _AddProfile(trans, btr, pline, Settings.SelectedAlignment);
                            }
                        }
                    }

                    // Commit
                    if (canCommit) trans.Commit();
                }
                catch (Exception e)
                {
                    _logSrv.Err(e.Message + SD.LINE);
                }

                // Save settings
                _ioSrv.Write(Settings, _settingsFile);
                // DialogResult is set before Close so the code that showed the dialog reads OK
                // once it returns.
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Window.Close();
            }
        }
        private bool DlgExecutingCmdCanExecute(object obj) { return true; }
        private void DlgCancelingCmdExecute(object obj)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }
        private bool DlgCancelingCmdCanExecute(object obj) { return true; }
        private void DlgHelpCmdExecute(object obj)
        {
            try
            {
                // The help text is looked up by this fixed file name through _ioSrv. Any failure
                // while loading or showing it is logged and the dialog stays as it was.
                var p = _ioSrv.GetHelpCmdRtfFile("PLine2PlofVM.txt");
                HelpCmdVM helpDlgVm = new(p);
                helpDlgVm.Title = SD._C + GetDialogTitle();
                _plSrv.ShowHelpCmd(helpDlgVm);
            }
            catch (Exception e)
            {
                _logSrv.Err(e.Message + SD.LINE);
            }
        }
        private bool DlgHelpCmdCanExecute(object obj) { return true; }

        // UTILITY
        private ObjectId[]? _GetSelection(string message, string eType = "*", string layer = "*")
        {
            // Group code 0 filters on entity type and 8 on layer; the default "*" wildcard matches
            // any value.
            try
            {
                // Create selection filter
                var filter = new Autodesk.AutoCAD.EditorInput.SelectionFilter(
                    new Autodesk.AutoCAD.DatabaseServices.TypedValue[]{
                        new(0, eType),
                        new(8, layer)
                    });

                // Create selection options
                Autodesk.AutoCAD.EditorInput.PromptSelectionOptions opts = new()
                {
                    MessageForAdding = message,
                    AllowDuplicates = true
                }; 

                // Get editor
                var ed = Autodesk.AutoCAD.ApplicationServices.
                    Core.Application.DocumentManager.
                    MdiActiveDocument.Editor;

                // Check for all
                Autodesk.AutoCAD.EditorInput.PromptSelectionResult result;
                // When the prompt text is "ALL" in any letter case, the whole drawing is searched
                // with the filter and the user is not prompted.
                if (string.Equals(message.ToUpper(), "ALL"))
                {
                    result = ed.SelectAll(filter);
                }
                else
                {
                    // Make selection
                    result = ed.GetSelection(opts, filter);
                }

                // Check status
                if (result.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                {
                    // Any status other than OK, such as a cancelled pick, falls through to the
                    // null return, as does a caught exception.
                    return result.Value.GetObjectIds();
                }
            }
            catch (Exception e)
            {
                _logSrv.Err(e.Message + SD.LINE);
            }
            return null;
        }

        /// <summary>
        /// Creates one profile per polyline, named after the polyline's handle, on the alignment
        /// named in alignM and the current layer. It maps each vertex to a station and elevation,
        /// then lays fixed tangents between consecutive stations.
        /// </summary>
        private void _AddProfile(Autodesk.AutoCAD.DatabaseServices.Transaction trans, Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr,
            Autodesk.AutoCAD.DatabaseServices.Polyline3d poly, PLine2PlofAlignmentM alignM)
        {
            try
            {
                // Get alignment
                var alignment = _c3dSrv.ReadAlignment(alignM.Name, OpenMode.ForWrite);
                if (alignment == null)
                {
                    // Returning here skips this polyline only; the caller goes on with the next
                    // one.
                    _dlgSrv.ShowErr(Title, $"Could not load alignment '{alignM}'.");
                    return;
                }

                // Convert polyline 3d to vertices
                var pntCollRaw = _Polyline3d2PntColl(ref poly);
                if (pntCollRaw == null) _dlgSrv.ShowErr(Title, "New line vertex issue. Use COGO point command to be safe.");

                // Get civil 3d doc settings
                var civilDocSettings = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Settings;
                // The profile style and label set come from the drawing's Civil 3D profile
                // settings; the ProfileStyleId and ProfileLabelSetId values are the ones passed to
                // CreateByLayout.
                var profileSettings = civilDocSettings.GetSettings<SettingsProfile>();
                var profileStyleID = profileSettings.StyleSettings.ProfileStyle.Value;
                var profileLabelSetID = profileSettings.StyleSettings.ProfileLabelSet.Value;
                var profileStyleName = profileSettings.StyleSettings.ProfileStyleId.Value;
                var profileLabelSetName = profileSettings.StyleSettings.ProfileLabelSetId.Value;

                // Create profile from alignment
                var pId = Profile.CreateByLayout(poly.Handle.ToString(), alignment.ObjectId,
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Clayer,
                    profileStyleName, profileLabelSetName);

                // Get newly created profile
                var profile = trans.GetObject(pId, OpenMode.ForRead) as Profile;

                // Create new stationed collection
                double station = 0;
                double offset = 0;
                // Keying by station sorts the points along the alignment rather than in vertex
                // order. A vertex whose StationOffset call or Add throws, for example one that
                // repeats a station already stored, is skipped by the empty catch.
                var sl = new SortedList<double, double>(); // station-elevation key-value pairs
                foreach (var pnt in pntCollRaw)
                {
                    try
                    {
                        // Only the station is kept; the offset from the alignment is discarded, so
                        // each vertex's Z becomes the profile elevation at its projected station.
                        alignment.StationOffset(pnt.X, pnt.Y, ref station, ref offset);
                        sl.Add(station, pnt.Z);
                    }
                    catch (Exception e3) { };
                }

                // Create profile tangents
                if (sl.Count > 1)
                {
                    // This block runs only with at least two stations; otherwise the new profile
                    // is left with no entities.
                    Autodesk.AutoCAD.Geometry.Point3dCollection pntColl = new();

                    // Create first
                    var count = 0;
                    // tangent keeps the last added entity, so each later segment can be attached
                    // to it by EntityId.
                    ProfileTangent? tangent = null;

                    // Loop through remaining
                    for (int i = 1; i < sl.Count; i++)
                    {
                        var p0 = new Autodesk.AutoCAD.Geometry.Point2d(sl.Keys[i - 1], sl.Values[i - 1]);
                        var p1 = new Autodesk.AutoCAD.Geometry.Point2d(sl.Keys[i], sl.Values[i]);
                        // Pairs less than 0.01 apart in station are skipped. With stations 0, 5,
                        // 5.004 and 12, i=1 adds the first tangent from 0 to 5 and i=2 is skipped
                        // (0.004). i=3 then chains a tangent from 5.004 to 12 onto the one ending
                        // at 5.
                        if ((p1.X - p0.X) > 0.01)
                        {
                            if (count == 0)
                            {
                                // Only the first segment wide enough is added on its own; count
                                // stays 0 until then, so the skipped narrow pairs before it do not
                                // count.
                                tangent = profile.Entities.AddFixedTangent(p0, p1);
                            }
                            else if (i > 0)
                            {
                                tangent = profile.Entities.AddFixedTangentWithPreviousEntity(tangent.EntityId, p0, p1);
                            }

                            // Counts tangents actually added, not loop steps, which is what sends
                            // every later segment to the chained branch.
                            count++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logSrv.Err(e.Message + SD.LINE);
            }
        }
        /// <summary>
        /// Returns the vertex positions in polyline order with consecutive points closer than 0.01
        /// merged. On an exception it logs and returns the points gathered so far.
        /// </summary>
        private Autodesk.AutoCAD.Geometry.Point3dCollection? _Polyline3d2PntColl(ref Autodesk.AutoCAD.DatabaseServices.Polyline3d poly, double precision = 0.01)
        {
            Autodesk.AutoCAD.Geometry.Point3dCollection pntCollFinal = new();
            try
            {
                // DlgExecutingCmdExecute's transaction, handed back here, is left for it to end.
                var trans = _c3dSrv.StartTransaction(out bool canCommit);
                // A using on null does nothing, so the transaction is disposed here only when this
                // call owns it.
                using (canCommit ? trans : null)
                {
                    Autodesk.AutoCAD.DatabaseServices.PolylineVertex3d pVertex = null;
                    Autodesk.AutoCAD.Geometry.Point3dCollection ptColl_raw = new();
                    // Enumerating a Polyline3d yields its vertex ObjectIds; GetObject opens each
                    // one through the current top transaction.
                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in poly)
                    {
                        pVertex = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.PolylineVertex3d;
                        if (pVertex != null)
                        {
                            var pnt = pVertex.Position;
                            ptColl_raw.Add(pnt);
                        }
                    }
                    if (poly.Closed && pVertex != null)
                    {
                        var pnt = pVertex.Position;
                        ptColl_raw.Add(pnt);
                    }

                    // Deduplication runs only after all raw vertices are read, so it sees them in
                    // their original order.
                    _AddPntsToCollOnSameLine(ref pntCollFinal, ref ptColl_raw);

                    // Commit 
                    if (canCommit) trans.Commit();
                }
            }
            catch (Exception e)
            {
                _logSrv.Err(e.Message + SD.LINE);
            }

            return pntCollFinal;
        }
        private void _AddPntsToCollOnSameLine(ref Autodesk.AutoCAD.Geometry.Point3dCollection finalColl, ref Autodesk.AutoCAD.Geometry.Point3dCollection rawColl)
        {
            if (rawColl.Count == 0) return;
            var precision = 0.01;
            Autodesk.AutoCAD.Geometry.Point3d last;
            foreach (Autodesk.AutoCAD.Geometry.Point3d pnt in rawColl)
            {
                // The first point is compared against the (-999,-999,-999) placeholder, so it is
                // kept unless it lies within 0.01 of it. Later points are compared with the last
                // kept point, not the last raw one. For (0,0,0), (0,0,0.005) and (3,4,0), the
                // second is 0.005 away and dropped, and the third is 5 away and kept.
                last = (finalColl.Count > 0) ? finalColl[finalColl.Count - 1] : new(-999, -999, -999);
                if (_DistBetw2Pnts(last, pnt) >= precision)
                {
                    finalColl.Add(pnt);
                }
            }
        }
        /// <summary>
        /// Plain 3D Euclidean distance; for (0,0,0) and (3,4,0) it gives sqrt(9+16+0) = 5.
        /// </summary>
        private double _DistBetw2Pnts(Autodesk.AutoCAD.Geometry.Point3d p0, Autodesk.AutoCAD.Geometry.Point3d p1)
        {
            var dx = p0.X - p1.X;
            var dy = p0.Y - p1.Y;
            var dz = p0.Z - p1.Z;
            return Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2) + Math.Pow(dz, 2));
        }
        /// <summary>
        /// Joins Title, a space and Version.ToString(); with the default values the text ends in "
        /// - Polyline To Profile 2024.1.1".
        /// </summary>
        public override string GetDialogTitle()
        {
            return $"{Title}" + $" {Version}";
        }
        /// <summary>
        /// An existing file is deserialized as is. Otherwise defaults are built from Collections
        /// and written at once, so the next dialog reads them back from disk.
        /// </summary>
        private void _LoadProperties()
        {
            var path = _settingsFile;
            FileInfo fileInfo = new(path);
            if (fileInfo.Exists)
            {
                // Read it
                Settings = _ioSrv.Read<PLine2PlofSettingsM?>(path);
            }
            else
            {
                // Create defaults
                Settings = PLine2PlofSettingsM.GetDefaults(Collections);

                // Write to file
                _ioSrv.Write(Settings, path);
            }
        }
        /// <summary>
        /// Saves the current Settings to the same file the execute command writes, for callers that
        /// need to persist changes without running it.
        /// </summary>
        public void WriteSettings()
        {
            // Write to file
            _ioSrv.Write(Settings, _settingsFile);
        }
    }
}
