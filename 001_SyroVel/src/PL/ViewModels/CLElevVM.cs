/*
 * Places elevation labels along Civil 3D alignments in a dialog view model, one text at each
 * station step of each checked profile. The constructor wires the commands, loads the
 * alignment/profile list from the Civil 3D service, and then loads saved settings from disk or
 * writes defaults built from that list. Running the dialog checks that something is selected,
 * opens a transaction, ensures the target layer exists, and calls CreateProfileElevations for each
 * checked profile entry. Each text carries RENMEVEX xdata holding its alignment name, so an
 * optional erase step can find and remove earlier labels of the same alignment. Settings are saved
 * back to the same file whenever a run reaches its end.
 */
#region Directives
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using SyroVel.BL.Services.C3D;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models;
using SyroVel.PL.Models.CLElev;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Windows.Forms;

using C3dcommonAlignment = Autodesk.Civil.DatabaseServices.Alignment;
using C3dcommonProfile = Autodesk.Civil.DatabaseServices.Profile;
using DialogResult = System.Windows.Forms.DialogResult;
#endregion
namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Dialog view model that also exposes command info; its services (_c3dSrv, _ioSrv, _dlgSrv,
    /// _logSrv, _plSrv) and Window/DialogResult come from BaseDialogVM.
    /// </summary>
    public class CLElevVM : BaseDialogVM, ICommandInfo
    {
        #region Constants
        const string TitleSuffix = " - Center Line Elevations";
        const string SettingsFileName = "CLElevSettings.data";
        const string ExecuteErrorFormat = "Failed to execute cle lev: {0}";
        #endregion

        #region Fields
        /// <summary>
        /// Full path of the settings file under the app data folder; read once at startup and
        /// rewritten by OnExecute and WriteSettings.
        /// </summary>
        private readonly string _settingsPath;
        private readonly string _nl = Environment.NewLine;
        /// <summary>
        /// Set at the start of each CreateElevations run and read by every text that
        /// CreateProfileElevations creates.
        /// </summary>
        private string _layerName;
        private string _title = $"{SD.APP_NAME}{TitleSuffix}";
        private Version _version = new Version(2, 0, 0, 0);
        private double _height = 400;
        private double _width = 500;
        private double _minHeight = 400;
        private double _minWidth = 500;
        /// <summary>
        /// Alignment and profile entries shown in the dialog; each entry has a Tag, a Title
        /// (alignment name), a Text (profile name) and a check box.
        /// </summary>
        private CLElevCollectionsM _collections;
        /// <summary>
        /// User options such as text height, layer and whether to erase earlier labels; persisted
        /// to _settingsPath.
        /// </summary>
        private CLElevSettingsM _settings;
        private bool _isHelpEnabled;
        private RelayCommand<object> _executeCmd;
        private RelayCommand<object> _cancelCmd;
        private RelayCommand<object> _helpCmd;
        private RelayCommand<object> _urlOpenCmd;
        private RelayCommand _selectAllCmd;
        private RelayCommand _unSelectAllCmd;
        #endregion

        #region Properties
        public string Title {
            get { return _title; }
            set {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public Version Version {
            get { return _version; }
            set {
                SetProperty(ref _version, value);
                OnPropertyChanged(nameof(Version));
            }
        }

        public double Height {
            get { return _height; }
            set {
                SetProperty(ref _height, value);
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width {
            get { return _width; }
            set {
                SetProperty(ref _width, value);
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinHeight {
            get { return _minHeight; }
            set {
                SetProperty(ref _minHeight, value);
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MinWidth {
            get { return _minWidth; }
            set {
                SetProperty(ref _minWidth, value);
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public CLElevCollectionsM Collections {
            get { return _collections; }
            set {
                SetProperty(ref _collections, value);
                OnPropertyChanged(nameof(Collections));
            }
        }

        public CLElevSettingsM Settings {
            get { return _settings; }
            set {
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
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: _settingsPath must exist before InitSettings reads it, and _collections
        /// must be loaded first because default settings are derived from it.
        /// </summary>
        public CLElevVM() {
            InitCommands();
            _settingsPath = Path.Combine(AppPath.AppDataC3DILDir, SettingsFileName) ?? "";
            WindowTitle = GetDialogTitle();
            _collections = _c3dSrv.GetCLElevData();
            InitSettings();
            IsHelpEnabled = false;
        }
        #endregion

        #region Init
        /// <summary>
        /// Reads the saved settings when the file exists; otherwise builds defaults from the loaded
        /// collections and writes them at once, so the file exists on the next start.
        /// </summary>
        private void InitSettings() {
            string settingsPath = _settingsPath;
            if (new FileInfo(settingsPath).Exists) {
                Settings = _ioSrv.Read<CLElevSettingsM>(settingsPath);
                return;
            }
            // Assigns the field directly, so no change notification is raised here; the Write call
            // below then reads it back through Settings.
            _settings = CLElevSettingsM.GetDefaults(_collections);
            _ioSrv.Write(Settings, settingsPath);
        }

        public RelayCommand<object> ExecuteCmd
        {
            get { return _executeCmd; }
            private set
            {
                _executeCmd = value;
            }
        }

        public RelayCommand<object> CancelCmd
        {
            get { return _cancelCmd; }
            private set
            {
                _cancelCmd = value;
            }
        }

        /// <summary>
        /// Overrides the base help command; the setter stays public because the base declares it
        /// that way.
        /// </summary>
        public override RelayCommand<object> HelpCmd
        {
            get { return _helpCmd; }
            set
            {
                _helpCmd = value;
            }
        }

        public override RelayCommand<object> UrlOpenCmd
        {
            get { return _urlOpenCmd; }
            set {
                _urlOpenCmd = value;
            }
        }

        public RelayCommand SelectAllCmd
        {
            get { return _selectAllCmd; }
            private set
            {
                _selectAllCmd = value;
            }
        }

        public RelayCommand UnSelectAllCmd
        {
            get { return _unSelectAllCmd; }
            private set
            {
                _unSelectAllCmd = value;
            }
        }

        /// <summary>
        /// Every command's can-execute predicate returns true, so the buttons are always enabled.
        /// </summary>
        private void InitCommands()
        {
            ExecuteCmd = new RelayCommand<object>(OnExecute, CanExecute);
            CancelCmd = new RelayCommand<object>(OnCancel, CanCancel);
            HelpCmd = new RelayCommand<object>(OnHelp, CanHelp);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
            SelectAllCmd = new RelayCommand(OnSelectAll, CanSelectAll);
            UnSelectAllCmd = new RelayCommand(OnUnSelectAll, CanUnSelectAll);
        }

        /// <summary>
        /// Validates the selection, runs the label creation, then saves settings and closes with
        /// OK; only an empty selection returns early and leaves the dialog open.
        /// </summary>
        private void OnExecute(object? a)
        {
            try {
                bool hasSelection = false;
                // The run is allowed when the collection holds at least one entry tagged "profile"
                // (any case) and any entry at all is checked; the inner loop scans the whole
                // collection, not just profile entries.
                foreach (CLElevProfileM item in Collections.AxisAndProfileColl) {
                    if (string.Equals(item.Tag, "profile", StringComparison.OrdinalIgnoreCase)) {
                        foreach (CLElevProfileM other in Collections.AxisAndProfileColl) {
                            if (other.IsChecked) {
                                hasSelection = true;
                                break;
                            }
                        }
                        if (hasSelection) {
                            break;
                        }
                    }
                }
                if (!hasSelection){
                    _dlgSrv.ShowMsg(Title, "Select atleast one profile and alignment to walk along before pressing Run!");
                    return;
                }
                CreateElevations();
            }
            catch (System.Exception ex)
            {
                // Errors from the run are only logged; the code below still saves settings and
                // closes the dialog with OK.
                _logSrv.Err(string.Format(ExecuteErrorFormat, ex.Message) + _nl);
            }

            _ioSrv.Write(Settings, _settingsPath);
            DialogResult = DialogResult.OK;
            ((System.Windows.Window)Window).Close();
        }

        private bool CanExecute(object? a) {
            return true;
        }

        private void OnCancel(object? a) {
            DialogResult = DialogResult.Cancel;
            ((System.Windows.Window)Window).Close();
        }

        private bool CanCancel(object? a) {
            return true;
        }

        /// <summary>
        /// Loads the RTF help for the "clev" key and shows it; any failure is logged and shown as a
        /// warning instead of escaping the command.
        /// </summary>
        private void OnHelp(object? a)
        {
            try
            {
                HelpCmdVM helpVM = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("clev"));
                helpVM.Title = "CLEV - " + GetDialogTitle();
                _plSrv.ShowHelpCmd(helpVM);
            }
            catch (System.Exception ex)
            {
                _logSrv.Err(ex.Message + _nl);
                _dlgSrv.ShowWrn(GetDialogTitle() + " - Warning", ex.Message ?? "");
            }
        }

        private bool CanHelp(object? a)
        {
            return true;
        }

        /// <summary>
        /// Checks every entry, profiles and alignments alike; OnUnSelectAll below clears them the
        /// same way.
        /// </summary>
        private void OnSelectAll()
        {
            foreach (CLElevProfileM item in Collections.AxisAndProfileColl)
            {
                item.IsChecked = true;
            }
        }

        private bool CanSelectAll()
        {
            return true;
        }

        private void OnUnSelectAll()
        {
            foreach (CLElevProfileM item in Collections.AxisAndProfileColl)
            {
                item.IsChecked = false;
            }
        }

        private bool CanUnSelectAll()
        {
            return true;
        }

        /// <summary>
        /// Runs all label creation inside one transaction so that the texts, the layer and any
        /// erasures are committed together.
        /// </summary>
        private void CreateElevations()
        {
            // Falls back to the fixed layer name when the selected layer has no name.
            _layerName = string.IsNullOrEmpty(Settings.SelectedLayer.Name) ? "Z_TEST_HEIGHTS" : Settings.SelectedLayer.Name;
            // The out flag reports whether this call began the transaction; the commit below
            // happens only in that case, while the finally block disposes it either way.
            var transaction = _c3dSrv.StartTransaction(out bool isOwnTransaction, false);
            try
            {
                _c3dSrv.CreateLayer(_layerName, 7, false);

                // The block table is opened read-only; only the record returned by the service is
                // opened for writing, and new texts are appended to it.
                var bt = (BlockTable)transaction.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead);
                using (BlockTableRecord btr = _c3dSrv.GetBlockTableRec(transaction, bt, OpenMode.ForWrite))
                {
                    foreach (var item in Collections.AxisAndProfileColl)
                    {
                        // Unlike the check in OnExecute, the tag must equal "profile" exactly, in
                        // the same case.
                        if (string.Equals(item.Tag, "profile") && item.IsChecked)
                            CreateProfileElevations(transaction, btr, item.Title, item.Text);
                    }
                }
                if (isOwnTransaction) 
                    transaction.Commit();
            }
            catch (System.Exception ex)
            {
                // A failure is logged and the transaction is disposed without commit, so no labels
                // from this run are kept.
                _logSrv.Err(string.Format(ExecuteErrorFormat, ex.Message) + _nl);
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Labels one profile: registers the xdata app, looks up the alignment and profile by name,
        /// optionally erases old labels, then places one elevation text per station step.
        /// </summary>
        private void CreateProfileElevations(Transaction transaction,
                                BlockTableRecord btr,
                                string alignmentName,
                                string profileName)
        {
            // One buffer is built for this call and assigned to every text it creates: the app
            // name (group code 1001) followed by the alignment name as a string (1000).
            var xData = new ResultBuffer();
            double drawingScale = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingScale;

            // An xdata app name has to be registered in the drawing before entities can carry
            // xdata under it.
            WriteRegApp("RENMEVEX");
            xData.Add(new TypedValue(1001, "RENMEVEX"));
            xData.Add(new TypedValue(1000, alignmentName));

            // An alignment or profile that cannot be found ends this call quietly and no labels
            // are placed for it.
            C3dcommonAlignment alignment = _c3dSrv.ReadAlignment(alignmentName, OpenMode.ForRead);
            if (alignment == null) return;

            C3dcommonProfile profile = _c3dSrv.ReadProfile(ref alignment, profileName, OpenMode.ForRead);
            if (profile == null) return;

            if (Settings.IsErasePreviousElevations)
            {
                ErasePreviousElevations(ref alignmentName);
            }

            // The alignment's station index increment is the label spacing; zero falls back to a
            // spacing of 20.
            double increment = alignment.StationIndexIncrement;
            if (increment == 0)
                increment = 20;

            double endStation = alignment.EndingStation;
            double startStation = 0;

            // These two loops find the largest multiple of the increment that is not above the
            // starting station; with a start of 35 and an increment of 20, the loops go 0, 20, 40
            // and then back to 20.
            while (startStation <= alignment.StartingStation)
            {
                startStation += increment;
            }

            while (startStation > alignment.StartingStation)
            {
                startStation -= increment;
            }

            double rotation = 0;
            double easting = 0;
            double northing = 0;
            double elevation = 0;
            double tolerance = 0.01;

            // Settings height is scaled by the drawing scale, e.g. 2.5 at scale 100 gives 250
            // drawing units.
            double textHeight = Settings.TextHeight * drawingScale;

            // The last station placed is the last step that does not pass the ending station, so
            // the ending station itself is labelled only when it falls on a step.
            for (double station = startStation; station <= endStation; station += increment)
            {
                try
                {
                    // The text height is passed as the offset argument, so the label point sits
                    // off the centerline by that distance; stations the call rejects are skipped.
                    alignment.PointLocation(station, textHeight, tolerance, ref easting, ref northing, ref rotation);
                }
                catch (System.Exception)
                {
                    continue;
                }
                // -999 acts as a sentinel, so a real elevation of exactly -999 would also be
                // skipped.
                elevation = -999;
                try
                {
                    elevation = profile.ElevationAt(station);
                }
                catch (System.Exception)
                {
                    continue;
                }
                if (elevation != -999)
                {
                    // GetTextRotation maps the bearing to 2.5π minus bearing; when that lands
                    // strictly between π/2 and 3π/2, half a turn is added, e.g. bearing 4 gives
                    // about 3.854, which becomes about 6.996.
                    rotation = GetTextRotation(rotation);
                    if (rotation > Math.Atan(1) * 2 & rotation < Math.Atan(1) * 6)
                    {
                        rotation = rotation + (Math.Atan(1) * 4);
                    }

                    // The Z of the insertion point is the profile elevation, and the text shows it
                    // with three decimals.
                    var position = new Point3d(easting, northing, elevation);
                    var text = new DBText()
                    {
                        TextString = elevation.ToString("0.000"),
                        Height = textHeight,
                        Rotation = rotation,
                        Layer = _layerName,
                        Position = position,
                        HorizontalMode = TextHorizontalMode.TextMid,
                        VerticalMode = TextVerticalMode.TextBase,
                        AlignmentPoint = position,
                        XData = xData
                    };

                    var dbText = text;
                    // Appending to the block record and registering with the transaction are both
                    // needed, or the text does not persist on commit.
                    btr.AppendEntity(dbText);
                    transaction.AddNewlyCreatedDBObject(dbText, true);
                }
            }
        }

        /// <summary>
        /// Erases earlier labels whose xdata names this alignment; labels from other alignments
        /// stay.
        /// </summary>
        private void ErasePreviousElevations(ref string alignmentName)
        {
            try
            {
                SelectionFilter filter = new SelectionFilter(new[] {
                    new TypedValue(0, "TEXT"),
                    new TypedValue(1001, "RENMEVEX")
                });

                // This searches the whole drawing for TEXT entities carrying RENMEVEX xdata. If
                // nothing matches, the status is not OK and nothing is erased.
                PromptSelectionResult selection = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(filter);

                if (selection.Status != PromptStatus.OK) { return; }

                var objectIds = selection.Value.GetObjectIds();

                // When an enclosing transaction is already running, this call neither commits nor
                // disposes it and leaves both to the owner.
                var transaction = _c3dSrv.StartTransaction(out bool isOwnTransaction, false);

                try
                {
                    foreach (var objectId in objectIds)
                    {
                        var entity = transaction.GetObject(objectId, OpenMode.ForWrite, true) as Entity;

                        // Element 1 of the xdata is the alignment name written after the app name;
                        // the comparison is culture-sensitive and case-sensitive.
                        if (string.Compare(entity.XData.AsArray()[1].Value.ToString(), alignmentName) == 0)
                        {
                            entity.Erase(true);
                        }
                    }
                    if (isOwnTransaction) transaction.Commit();
                }
                finally
                {
                    if (isOwnTransaction) transaction?.Dispose();
                }
            }
            catch (System.Exception ex) { 
                // Failures while erasing are logged and swallowed, so labelling continues even if
                // old labels remain.
                _logSrv.Err(string.Format(ExecuteErrorFormat, ex.Message) + _nl); 
            }
        }

        /// <summary>
        /// Adds cname to the drawing's registered application table unless it is already there;
        /// repeated calls do nothing further.
        /// </summary>
        public void WriteRegApp(string cname)
        {
            var transaction = _c3dSrv.StartTransaction(out var isOwnTransaction, false);
            try
            {
                var regAppTbl = transaction.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!regAppTbl.Has(cname))
                {
                    // The table is opened read-only first and upgraded only when a record must be
                    // added, then downgraded again.
                    regAppTbl.UpgradeOpen();
                    RegAppTableRecord appTblRec = new RegAppTableRecord();
                    appTblRec.Name = cname;
                    regAppTbl.Add(appTblRec);
                    regAppTbl.DowngradeOpen();

                    transaction.AddNewlyCreatedDBObject(appTblRec, true);
                }
                if (isOwnTransaction) transaction.Commit();
            }
            finally
            {
                if (isOwnTransaction) transaction?.Dispose();
            }
        } 

        /// <summary>
        /// Converts an alignment bearing to a text rotation as 2π minus (bearing minus π/2);
        /// bearing 0 gives 2.5π, the same direction as π/2.
        /// </summary>
        private double GetTextRotation(double bearing)
        {
            return (Math.Atan(1) * 8) - (bearing - (Math.Atan(1) * 2));
        }

        /// <summary>
        /// Saves the current settings to the same file used at startup and by OnExecute.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write(Settings, _settingsPath);
        }

        /// <inheritdoc/>
        public override string GetDialogTitle()
        {
            return $"{Title} v{Version}";
        }
        #endregion
    }
}
