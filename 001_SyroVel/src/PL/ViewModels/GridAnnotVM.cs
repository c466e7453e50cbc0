/*
 * Reports on a chosen Civil 3D grid volume surface and draws annotation for it in the active
 * drawing. The constructor loads the settings file (writing defaults when it is absent), lists
 * every GridVolumeSurface in the drawing and preselects the first; each selection runs
 * SetGridDetails, which fills the statistics lines. ExecuteCommand builds two extended-data
 * buffers keyed by the surface name and can erase entities left by an earlier run that match that
 * name. It then registers both application names, calls DrawGridAnnot_v2, saves the settings and
 * closes the window. The remaining members build annotation block definitions once per drawing,
 * insert blocks and fill their attributes, draw report tables, and compute triangle areas and
 * cut/fill volumes. Most database helpers get a transaction from _c3dSrv.StartTransaction together
 * with an out flag that decides whether the helper itself commits it.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.Common;
using SyroVel.PL.Models.GridAnnot;
using SyroVel.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using Table = Autodesk.AutoCAD.DatabaseServices.Table;

using GridAnnotCmdClass = SyroVel.C3DData.Commands.GridAnnotCMD;


namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Class GridAnnotVM.
    /// Implements the <see cref="SyroVel.PL.ViewModels.BaseDialogVM" />
    /// </summary>
    /// <seealso cref="SyroVel.PL.ViewModels.BaseDialogVM" />
    public partial class GridAnnotVM : BaseDialogVM, ICommandInfo
    {
        #region -   Constants (Local)   -

        /// <summary>
        ///     The title postfix
        /// </summary>
        const string TITLE_POSTFIX = " - Grid volume report (by Grid volume surface)";
        /// <summary>
        /// The grid annot file name
        /// </summary>
        private const string gridAnnotFileName = "GridAnnotSettings.data";
        /// <summary>
        /// The LOWERLEFT point pressed message
        /// </summary>
        private const string LOWERLEFTPointPressedMsg = "Lower Left Point Pressed!";
        /// <summary>
        /// The UPPERRIGHT point pressed message
        /// </summary>
        private const string UPPERRIGHTPointPressedMsg = "Upper Right Point Pressed!";
        /// <summary>
        /// The angle pressed message
        /// </summary>
        private const string AngleGridPressedMsg = "Angle Pressed!";
        /// <summary>
        /// The grid surface not selected message
        /// </summary>
        private const string GRID_SurfaceNotSelectedMsg = "Select GRID Volume Surface First!";
        /// <summary>
        ///     The current title xdata name
        /// </summary>
        private const string CURRESPTITLEXDATANAME = "TCAD_GRIDVOL";
        /// <summary>
        ///     The dashed XDATA name
        /// </summary>
        private const string DASHEDXDATANAME = "RDVGRIDVOL";

        #endregion

        #region -   Variables   -
        /// <summary>
        ///     The ver
        /// </summary>
        private Version ver;

        /// <summary>
        /// The selected grid volume surface
        /// </summary>
        private SurfaceM surface_Vol = null;

        /// <summary>
        /// The selected statistics text
        /// </summary>
        private string statistcs_Text;

        /// <summary>
        /// The settings
        /// </summary>
        private GridAnnotSettingsM settings;
        /// <summary>
        /// The is help enabled
        /// </summary>
        private bool isHelpEnabled;
        /// <summary>
        /// The annotation data dir
        /// </summary>
        private readonly string gridAnnotationDataDir;
        /// <summary>
        /// The document
        /// </summary>
        private readonly Database doc;


        /// <summary>
        /// The execute command
        /// </summary>
        private RelayCommand<object> executeCommand;
        /// <summary>
        /// The cancel command
        /// </summary>
        private RelayCommand<object> cancelCommand;

        /// <summary>
        /// The help command
        /// </summary>
        private RelayCommand<object> helpCommand;
        /// <summary>
        /// The URL open command
        /// </summary>
        private RelayCommand<object> urlOpenCmd;

        /// <summary>
        /// The title
        /// </summary>
        private string title = SD.APP_NAME + TITLE_POSTFIX;
        /// <summary>
        /// The height
        /// </summary>
        private double height = 470;
        /// <summary>
        /// The width
        /// </summary>
        private double width = 450;
        /// <summary>
        /// The minimum height
        /// </summary>
        private double minHeight = 470;
        /// <summary>
        /// The minimum width
        /// </summary>
        private double minWidth = 440;
        /// <summary>
        /// The title extended data
        /// </summary>
        private ResultBuffer ResultBuffer_Title = new ResultBuffer();
        /// <summary>
        /// The dashed object extended data
        /// </summary>
        private ResultBuffer ResultBuffer_ObjDash = new ResultBuffer();
        #endregion

        #region -   Properties   -

        #region - Design properties -
        /// <summary>
        ///     Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get => title;
            set
            {
                // GetDialogTitle reads Title, but WindowTitle is assigned from it only in the
                // constructor, so a later change here does not alter the window caption.
                SetProperty(ref title, value, nameof(Title));
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        ///     Gets or sets the ver.
        /// </summary>
        /// <value>The ver.</value>
        public Version Version
        {
            get => ver;
            set
            {
                // GetDialogTitle appends Version after Title; the constructor sets the backing
                // field before it computes WindowTitle, so the caption already shows the version.
                SetProperty(ref ver, value, nameof(Version));
                OnPropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        ///     Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            // Height, Width, MinHeight and MinWidth are bound layout sizes that start at 470 by
            // 450 with a minimum of 470 by 440, so the window opens at its minimum height.
            get => height;
            set
            {
                SetProperty(ref height, value, nameof(Height));
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        ///     Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public double Width
        {
            get => width;
            set
            {
                SetProperty(ref width, value, nameof(Width));
                OnPropertyChanged(nameof(Width));
            }
        }

        /// <summary>
        ///     Gets or sets the height of the minimum.
        /// </summary>
        /// <value>The height of the minimum.</value>
        public double MinHeight
        {
            get => minHeight;
            set
            {
                SetProperty(ref minHeight, value, nameof(MinHeight));
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        /// <summary>
        ///     Gets or sets the width of the minimum.
        /// </summary>
        /// <value>The width of the minimum.</value>
        public double MinWidth
        {
            get => minWidth;
            set
            {
                SetProperty(ref minWidth, value, nameof(MinWidth));
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        #endregion

        #region - Model properties -

        /// <summary>
        /// Gets or sets the selected surface vol.
        /// </summary>
        /// <value>The selected surface vol.</value>
        public SurfaceM SelectedGridVolumeSurface
        {
            get => surface_Vol;
            set
            {
                // The field is stored before SetGridDetails runs because SetGridDetails reads
                // SelectedGridVolumeSurface.Name back through this property.
                SetProperty(ref surface_Vol, value, nameof(SelectedGridVolumeSurface));
                // Every assignment refreshes Settings.GridStaticsticColl and
                // SelectedGridStaticstics from the drawing. The value must not be null, since
                // SetGridDetails reads its Name without a check. If the name does not resolve to a
                // GridVolumeSurface, the statistics of the previous selection stay in place.
                SetGridDetails();
                OnPropertyChanged(nameof(SelectedGridVolumeSurface));
            }
        }
        
        /// <summary>
        /// Gets or sets the selected statistics.
        /// </summary>
        /// <value>The selected statistics.</value>
        public string SelectedGridStaticstics
        {
            get => statistcs_Text;
            set
            {
                // Holds one line of Settings.GridStaticsticColl; SetGridDetails sets it to the
                // first entry, the X spacing line, each time it rebuilds the list.
                SetProperty(ref statistcs_Text, value, nameof(SelectedGridStaticstics));
                OnPropertyChanged(nameof(SelectedGridStaticstics));
            }
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public GridAnnotSettingsM Settings
        {
            get => settings;

            set
            {
                // ReadSettings replaces the whole object. The constructor then overwrites its
                // GridVolumeSurfaceColl with the surfaces now in the drawing, and SetGridDetails
                // rewrites GridStaticsticColl and GridAnnotationLayer.
                SetProperty(ref settings, value, nameof(Settings));
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is help enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is help enabled; otherwise, <c>false</c>.</value>
        public bool IsHelpEnabled
        {
            get => isHelpEnabled;

            set
            {
                // The constructor sets this to false after loading; no other member of this class
                // changes it.
                SetProperty(ref isHelpEnabled, value, nameof(IsHelpEnabled));
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }
        #endregion
        #endregion

        #region -   Constructors Region   -

        /// <summary>Initializes a new instance of the <see cref="GridAnnotVM" /> class.</summary>
        /// <param name="version">The ver.</param>
        public GridAnnotVM(Version version)
        {
            // Stored in the field directly, before WindowTitle is computed, so GetDialogTitle
            // already includes the version.
            this.ver = version;
            // The commands are created first, so ExecuteCmd, CancelCmd, HelpCmd and UrlOpenCmd are
            // set before the rest of construction runs.
            PrepareCommands();
            // Despite the field name, this is the full path of the settings file inside
            // AppPath.AppDataC3DILDir; ReadSettings, ExecuteCommand and WriteSettings all use this
            // one file.
            gridAnnotationDataDir = Path.Combine(AppPath.AppDataC3DILDir, gridAnnotFileName) ?? "";
            // The active drawing's Database is captured once. The report tables later take their
            // TableStyle from it, so they use whatever table style is current when they are drawn.
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            WindowTitle = GetDialogTitle();
            // Must run before the next line, because Settings stays null until ReadSettings
            // assigns either the stored or the default settings.
            ReadSettings();
            // The surface list is always rebuilt from the drawing, so any list held in the
            // settings file is replaced by the grid volume surfaces present now.
            Settings.GridVolumeSurfaceColl = GetGridAnnotData();
            // With no grid volume surfaces in the drawing nothing is selected, and ExecuteCommand
            // shows its message instead of drawing until a surface is chosen.
            if (Settings.GridVolumeSurfaceColl.Count > 0)
            {
                // Assigning through the property rather than the field triggers SetGridDetails, so
                // the statistics are filled for the first surface at once.
                SelectedGridVolumeSurface = Settings.GridVolumeSurfaceColl.FirstOrDefault();
            }
            IsHelpEnabled = false;
        }
        #endregion

        #region -   Commands -
        #region -   ICommand   -

        /// <summary>Gets or sets the execute command.</summary>
        /// <value>The execute command.</value>
        public RelayCommand<object> ExecuteCmd { get => executeCommand; set => executeCommand = value; }

        /// <summary>Gets or sets the cancel command.</summary>
        /// <value>The cancel command.</value>
        public RelayCommand<object> CancelCmd { get => cancelCommand; set => cancelCommand = value; }

        /// <summary>Gets or sets the help command.</summary>
        /// <value>The help command.</value>
        public override RelayCommand<object> HelpCmd { get => helpCommand; set => helpCommand = value; }

        /// <summary>Gets or sets the URL open command.</summary>
        /// <value>The URL open command.</value>
        public override RelayCommand<object> UrlOpenCmd { get => urlOpenCmd; set => urlOpenCmd = value; }
        #endregion

        #region - Command methods - 
        /// <summary>Prepares the commands.</summary>
        private void PrepareCommands()
        {
            // Each RelayCommand pairs an action with a predicate; CanExecuteCommand,
            // CanCancelCommand and CanHelpCommand all return true, so those three commands stay
            // enabled.
            ExecuteCmd = new RelayCommand<object>(ExecuteCommand, CanExecuteCommand);
            CancelCmd = new RelayCommand<object>(CancelCommand, CanCancelCommand);
            HelpCmd = new RelayCommand<object>(HelpCommand, CanHelpCommand);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
        }

        /// <summary>Executes the command.</summary>
        /// <param name="a">The a.</param>
        private void ExecuteCommand(object a)
        {
            // The selection is null when the drawing held no grid volume surfaces. The message
            // uses the raw title field rather than GetDialogTitle, so the version is not shown in
            // it.
            if(SelectedGridVolumeSurface == null)
            {
                _dlgSrv.ShowMsg(title ?? "", GRID_SurfaceNotSelectedMsg);
                return;
            }

            // Each call appends another application-name and surface-name pair to the two
            // instance-field buffers. On success the window closes, so a dialog normally runs this
            // once.
            SetBoundaryAllSurface(SelectedGridVolumeSurface.Name);
            SetBoundaryAllSurface1(SelectedGridVolumeSurface.Name);
            if (Settings.IsErasePreviousAnnotation)
            {
                // Erasing runs before anything new is drawn, so annotations from an earlier run
                // for the same surface are removed first. ErasePrevGridAnnot compares only element
                // 1 of each buffer, which is the surface name in both, so the two calls match the
                // same entities whichever application name tagged them.
                ErasePrevGridAnnot(this.ResultBuffer_Title.AsArray());
                ErasePrevGridAnnot(this.ResultBuffer_ObjDash.AsArray());
            }
            // Both application names are registered before DrawGridAnnot_v2 runs, because AutoCAD
            // rejects extended data whose application name is not in the RegApp table. WriteRegApp
            // skips names already present, so repeated runs add nothing.
            WriteRegApp(CURRESPTITLEXDATANAME);
            WriteRegApp(DASHEDXDATANAME);
            DrawGridAnnot_v2(SelectedGridVolumeSurface.Name);

            // Settings are written only after drawing returns. An exception above leaves the
            // stored file as it was and the window open.
            _ioSrv.Write(Settings, gridAnnotationDataDir);
            // OK tells the caller that the annotation step completed; CancelCommand sets Cancel,
            // the only other result this class sets.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            Window.Close();
        }
        /// <summary>Determines whether this instance [can execute command] the specified a.</summary>
        /// <param name="a">a.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute command] the specified a; otherwise, <c>false</c>.</returns>
        private bool CanExecuteCommand(object a)
        {
            return true;
        }

        /// <summary>Cancels the command.</summary>
        /// <param name="a">a.</param>
        private void CancelCommand(object a)
        {
            // Nothing is saved on cancel, so changes made to Settings in the dialog are not
            // written here.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }

        /// <summary>Determines whether this instance [can cancel command] the specified a.</summary>
        /// <param name="a">a.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can cancel command] the specified a; otherwise, <c>false</c>.</returns>
        private bool CanCancelCommand(object a)
        {
            return true;
        }

        /// <summary>Shows the help of the command.</summary>
        /// <param name="a">a.</param>
        private void HelpCommand(object a)
        {
            try
            {
                // The help text is the GRIDVOL-help.rtf file resolved by _ioSrv, and its caption
                // is the help prefix followed by this dialog's title and version.
                var viewModel = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("GRIDVOL-help.rtf"))
                {
                    Title = HelpCmdVM.TITLE_HELP + GetDialogTitle()
                };
                _plSrv.ShowHelpCmd(viewModel);
            }
            catch (Exception ex)
            {
                // A failure to load or show the help is logged and shown as a warning. The
                // exception is not rethrown, so the dialog stays open and usable.
                _logSrv.Err($"{ex.Message}{bs.NL}");
                _dlgSrv.ShowWrn(GetDialogTitle() + " - error", ex.Message ?? "");
            }
        }

        /// <summary>Determines whether this instance [can help command] the specified a.</summary>
        /// <param name="a">a.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can help command] the specified a; otherwise, <c>false</c>.</returns>
        private bool CanHelpCommand(object a)
        {
            return true;
        }

        /// <summary>
        /// Writes the settings.
        /// </summary>
        public void WriteSettings()
        {
            // Writes Settings to the same file ExecuteCommand writes, without drawing anything.
            _ioSrv.Write(Settings, gridAnnotationDataDir);
        }
        #endregion
        #endregion

        #region -   Methods Region   -
        #region -   Settings file data (GridAnnot.data)  -
        /// <summary>
        ///     Gets the dialog title.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetDialogTitle()
        {
            // Joins Title and Version with one space; for Version 2.1 the result is Title followed
            // by " 2.1". A null Version gives Title with a trailing space.
            return $"{Title} {Version}";
        }

        /// <summary>
        /// Reads the settings.
        /// </summary>
        private void ReadSettings()
        {
            // Only the file's existence is checked before reading. Its content is handed to
            // _ioSrv.Read as it is, and the result becomes Settings.
            if (new FileInfo(gridAnnotationDataDir).Exists)
            {
                Settings = _ioSrv.Read<GridAnnotSettingsM>(gridAnnotationDataDir);
                return;
            }
            // On first use the defaults are written at once, so the file exists the next time the
            // dialog opens, even if this one is cancelled.
            Settings = GridAnnotSettingsM.GetDefaults();
            _ioSrv.Write(Settings, gridAnnotationDataDir);
        }

        /// <summary>
        /// Sets the details of the selected grid volume surface.
        /// </summary>
        private void SetGridDetails()
        {           
            // GetSurfacebyName returns a Surface or null. The type pattern rejects both null and
            // any surface that is not a grid volume surface, leaving the previous statistics
            // unchanged.
            if (GetSurfacebyName(SelectedGridVolumeSurface.Name) is not GridVolumeSurface gridVolume)
            {
                return;
            }
            // The volume properties give the base and comparison surface ids and the unadjusted
            // cut, fill and net volumes; the grid properties give the spacing and orientation.
            var volPro = gridVolume.GetVolumeProperties();
            var gridPro = gridVolume.GetGridProperties();
            Surface baseSurface = null;
            Surface toCompareSurface = null;

            Transaction tr;
            // This transaction only opens the two referenced surfaces to read their names, and it
            // is committed only when the flag says this call should.
            tr = _c3dSrv.StartTransaction(out var closeTransaction);
            try
            {                
                baseSurface = tr.GetObject(volPro.BaseSurface, OpenMode.ForRead) as Surface;
                toCompareSurface = tr.GetObject(volPro.ComparisonSurface, OpenMode.ForRead) as Surface;
                if (closeTransaction) tr.Commit();
            }
            finally
            {
                tr?.Dispose();
            }

            // If either referenced id does not open as a Surface, no statistics are built.
            if (baseSurface == null || toCompareSurface == null)
            {
                return;
            }
            // N0 formats with group separators and no decimals in the current culture; for
            // example, 12345.6 becomes 12,346 under en-US.
            var typ = "N0";
            // Nine lines in fixed order, with a blank fourth line as a separator. Orientation is
            // held in radians and converted to degrees, so 0.5236 shows as 30. The new list
            // replaces any collection loaded from the settings file.
            Settings.GridStaticsticColl = new System.Collections.ObjectModel.ObservableCollection<string>()
            {
                "Grid X spacing (m): " + gridPro.SpacingX.ToString(typ),
                "Grid y apacing (m): " + gridPro.SpacingY.ToString(typ),
                "Angle (degree)    : "+ (gridPro.Orientation * 180 / Math.PI).ToString(typ),
                "",
                "Base Surface        : " +baseSurface.Name,
                "To be Compared Surface:" + toCompareSurface.Name,
                "Unadjusted cut: "+volPro.UnadjustedCutVolume.ToString(typ),
                "Unadjusted fill: "+volPro.UnadjustedFillVolume.ToString(typ),
                "Unadjusted net: "+volPro.UnadjustedNetVolume.ToString(typ)

            };
                 // Each selection points the statistics text at the first line, the X spacing
                 // entry.
                 SelectedGridStaticstics =   Settings.GridStaticsticColl.First();

            // Every selection resets the annotation layer to this fixed name, overwriting the
            // value read from the settings file.
            Settings.GridAnnotationLayer = "CIV-SETT-HR-TEXT";
        }


        /// <summary>Gets the surface with the given name.</summary>
        /// <param name="a">The surface name.</param>
        /// <returns>The surface, or <c>null</c> when not found.</returns>
        private Surface GetSurfacebyName(string a)
        {
            // Scans every surface id of the active Civil document and returns the first surface
            // whose Name equals a exactly (ordinal, case-sensitive), or null when none matches.
            Surface surf = null;
            Transaction tr;
            tr = _c3dSrv.StartTransaction(out var closeTransaction);
            try
            {
                foreach (ObjectId surfaceId in CivilApplication.ActiveDocument.GetSurfaceIds())
                {
                    var surface = GetObjectById(OpenMode.ForRead, surfaceId);
                    if (surface != null)
                    {
                        // Ids that do not open as a Surface are skipped, and the scan goes on.
                        Surface gridVolume = surface as Surface;
                        if (gridVolume is null)
                            continue;
                        if (gridVolume.Name == a)
                        {
                            surf = gridVolume;
                            // When several surfaces share a name, the first one in GetSurfaceIds
                            // order is returned.
                            break;
                        }
                    }
                }
                if (closeTransaction) tr.Commit();
            }
            finally
            {
                tr?.Dispose();
            }
            return surf;
        }

        /// <summary>Gets the object by identifier.</summary>
        /// <param name="mode">The mode.</param>
        /// <param name="oId">The o identifier.</param>
        /// <returns>System.Object.</returns>
        public object GetObjectById(OpenMode mode, ObjectId oId)
        {
            // The placeholder never reaches the caller: either GetObject assigns a value or its
            // exception leaves the method, because there is no catch.
            object _object = new object();

            Transaction tr;
            tr = _c3dSrv.StartTransaction(out var closeTransaction);
            try
            {
                // ObjectId.GetObject opens the object through the database's current top
                // transaction.
                _object = oId.GetObject(mode);
                if (closeTransaction) tr.Commit();
            }
            finally
            {
                // GetSurfacebyName's transaction, handed back here, is left for it to end.
                if (closeTransaction) tr?.Dispose();
            }
            return _object;
        }
        #endregion

        #region -   Erase previous annotation   -
        /// <summary>
        ///     Erases the previous grid annotation carrying the given extended data.
        /// </summary>
        /// <param name="a">The extended data.</param>
        private void ErasePrevGridAnnot(TypedValue[] a)
        {
            try
            {
                // Editor.SelectAll gathers the entities to test, and each one is opened and
                // checked in the loop below.
                var selection = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.SelectAll();
                // Any status other than OK, for example when there is nothing to select, returns
                // without erasing.
                if (selection.Status != PromptStatus.OK)
                    return;
                var objectIds = selection.Value.GetObjectIds();

                Transaction tr;
                tr = _c3dSrv.StartTransaction(out var closeTransaction);
                try
                {
                    foreach (var objectId in objectIds)
                    {
                        // Ids that are already erased are skipped, including those erased by the
                        // first of the two calls from ExecuteCommand.
                        if (objectId.IsErased)
                            continue;
                        // Opened for write up front because a match is erased straight away; the
                        // third argument lets erased objects open as well.
                        var entity = tr.GetObject(objectId, OpenMode.ForWrite, true) as Entity;
                        // XData holds the entity's extended data for all applications. Entities
                        // without any return null and are left alone.
                        var xData = entity.XData?.AsArray();
                        // Only index 1, the first value after the first application name, is
                        // compared with a[1], the surface name, and string.Compare here is
                        // case-sensitive and culture-aware. For example, an entity tagged
                        // TCAD_GRIDVOL with GV1 is erased when a[1] is GV1.
                        if (xData != null && xData.Length > 1 &&
                            string.Compare(xData[1].Value.ToString(), a[1].Value.ToString()) == 0)
                        {
                            // Erase(true) marks the entity erased inside the transaction; the
                            // change is kept when the transaction in use is committed.
                            entity.Erase(true);
                        }
                    }
                    if (closeTransaction) tr.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // The failure is logged with this method's name and rethrown as a new Exception
                // with the same message. This stops ExecuteCommand before the application names
                // are registered or anything is drawn.
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
                throw new System.Exception(ex.Message);
            }
        }
        #endregion

        #region -   Result buffer   -
        /// <summary>
        ///     Sets the title extended data of the surface.
        /// </summary>
        /// <param name="a">a.</param>
        private void SetBoundaryAllSurface(string a)
        {
            try
            {
                // Group code 1001 carries the registered application name and 1000 a string, so
                // the buffer reads [TCAD_GRIDVOL, surface name]. The literal must match
                // CURRESPTITLEXDATANAME, the name ExecuteCommand registers.
                ResultBuffer_Title.Add(new TypedValue(1001, "TCAD_GRIDVOL"));
                ResultBuffer_Title.Add(new TypedValue(1000, a));
            }
            catch (System.Exception ex)
            {
                // The log line names this method, and only the message passes on to the caller.
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        ///     Sets the dashed object extended data of the surface.
        /// </summary>
        /// <param name="a">a.</param>
        private void SetBoundaryAllSurface1(string a)
        {
            try
            {
                // Same layout as the title buffer, [RDVGRIDVOL, surface name]. The literal must
                // match DASHEDXDATANAME, the name ExecuteCommand registers.
                ResultBuffer_ObjDash.Add(new TypedValue(1001, "RDVGRIDVOL"));
                ResultBuffer_ObjDash.Add(new TypedValue(1000, a));
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
                throw new System.Exception(ex.Message);
            }
        }
        #endregion

        #region -   Report tables   -
        /// <summary>
        ///     Draws the table of the grid volume cells.
        /// </summary>
        /// <param name="surfaceName">Name of the surface.</param>
        /// <param name="cells">The volume cells.</param>
        /// <param name="position">The table position.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="xData">The x data.</param>
        /// <returns>The width of the table.</returns>
        private double DrawVolumeCellTable(string surfaceName, TVolumeCellM[,] cells, Point3d position, double scale,
            ResultBuffer xData)
        {
            // Returns the drawn table's width, or 0 when the array is null or 1 by 1, or when
            // appending fails.
            double tableWidth = 0;
            var rowBound = 0;
            var colBound = 0;
            try
            {
                // GetUpperBound gives the last index, which is the length minus one. A null array
                // throws here, the error is logged, and both bounds stay at 0.
                rowBound = cells.GetUpperBound(0);
                colBound = cells.GetUpperBound(1);
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
            }

            // The sum is 0 only for a 1 by 1 array or after the failure above, and no table is
            // drawn in that case.
            if (rowBound + colBound == 0)
                return tableWidth;

            var existingCount = 0;
            // Counts cells with BExist over indices 0 to rowBound minus 1 and 0 to colBound minus
            // 1, the same range the fill loop below visits; a 5 by 4 array is scanned as 4 by 3.
            // The two ranges must stay equal, or SetSize gets a row count that differs from the
            // rows written.
            for (var i = 0; i < rowBound; i++)
            {
                for (var j = 0; j < colBound; j++)
                {
                    if (cells[i, j].BExist)
                        existingCount++;
                }
            }

            var table = new Table { Position = position, TableStyle = doc.Tablestyle };
            // Three fixed rows come first, the title (0), the group headers (1) and the column
            // headers (2), then one row per existing cell; 12 existing cells give 15 rows by 6
            // columns.
            table.SetSize(existingCount + 3, 6);
            // Sizes scale linearly: at scale 1 each row is 3.8 and each column 25 drawing units,
            // and at scale 2 both double.
            table.SetRowHeight(3.8 * scale);
            table.SetColumnWidth(25.0 * scale);
            // The caller's buffer tags the table so that ErasePrevGridAnnot can find it on a later
            // run; its application name must be registered before the table is added.
            table.XData = xData;

            SetCell(table, 0, 0, "Grid volume report - " + surfaceName, 3.0 * scale);
            SetCellMargins(table.Cells[0, 0], scale * 3.0, scale);

            // Row 1 is merged in the column pairs 0-1, 2-3 and 4-5, so the three group headers
            // written below land at columns 0, 2 and 4, each spanning its pair of row-2 headers.
            table.MergeCells(CellRange.Create(table, 1, 0, 1, 1));
            table.MergeCells(CellRange.Create(table, 1, 2, 1, 3));
            table.MergeCells(CellRange.Create(table, 1, 4, 1, 5));

            var groupHeaders = new[] { "Cell", "Volume", "Total volume" };
            for (var i = 0; i < groupHeaders.Length; i++)
            {
                SetCell(table, 1, i * 2, groupHeaders[i], 2.0 * scale);
                SetCellMargins(table.Cells[1, i * 2], scale * 1.5, scale);
            }

            var columnHeaders = new[] { "Row", "Column", "Cut", "Fill", "Cut", "Fill" };
            for (var col = 0; col < columnHeaders.Length; col++)
            {
                SetCell(table, 2, col, columnHeaders[col], 2.0 * scale);
                SetCellMargins(table.Cells[2, col], scale * 1.5, scale);
            }

            // Starts at the last header row and is incremented before each write, so the first
            // cell goes to row 3.
            var row = 2;
            var totalCut = 0.0;
            var totalFill = 0.0;
            for (var i = 0; i <= rowBound - 1; i++)
            {
                for (var j = 0; j < colBound; j++)
                {
                    var cell = cells[i, j];
                    if (!cell.BExist)
                        continue;

                    row++;
                    // The totals are running sums, so each row's last two columns show the cut and
                    // fill accumulated so far; cuts of 10 and then 5 show totals of 10 and 15.
                    totalCut += cell.DCut;
                    totalFill += cell.DFill;

                    // The values follow the six headers in order: CRow is written as it is, LCol
                    // is converted to text, and the volumes use N0.
                    var values = new[]
                    {
                        cell.CRow,
                        cell.LCol.ToString(),
                        cell.DCut.ToString("N0"),
                        cell.DFill.ToString("N0"),
                        totalCut.ToString("N0"),
                        totalFill.ToString("N0")
                    };
                    for (var col = 0; col < values.Length; col++)
                    {
                        SetCellMargins(table.Cells[row, col], scale, scale);
                        SetCell(table, row, col, values[col], 1.9 * scale);
                    }
                }
            }

            // The layout is generated before appending, so the extents AppendTable reads reflect
            // the filled cells.
            table.GenerateLayout();
            try
            {
                // An append failure is logged and the width stays 0.
                tableWidth = AppendTable(table);
            }
            catch (System.Exception ex)
            {
                _logSrv.Err("Draw volume table Error : " + ex.Message);
            }
            return tableWidth;
        }

        /// <summary>
        ///     Draws the table of the grid nodes.
        /// </summary>
        /// <param name="surfaceName">Name of the surface.</param>
        /// <param name="nodes">The grid nodes.</param>
        /// <param name="position">The table position.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="xData">The x data.</param>
        /// <returns>The width of the table.</returns>
        private double DrawGridNodeTable(string surfaceName, TGridNodeM[,] nodes, Point3d position, double scale,
            ResultBuffer xData)
        {
            // Follows the same flow as DrawVolumeCellTable, but failures in the bound lookup and
            // in appending are dropped without logging, and the width then stays 0.
            double tableWidth = 0;
            var rowBound = 0;
            var colBound = 0;
            try
            {
                rowBound = nodes.GetUpperBound(0);
                colBound = nodes.GetUpperBound(1);
            }
            catch (System.Exception)
            {
            }

            // A null or 1 by 1 array draws nothing and returns 0.
            if (rowBound + colBound == 0)
                return tableWidth;

            var existingCount = 0;
            // Covers indices 0 to rowBound minus 1 and 0 to colBound minus 1; the fill loop below
            // uses i < rowBound, which is the same limit, so the row count matches.
            for (var i = 0; i <= rowBound - 1; i++)
            {
                for (var j = 0; j < colBound; j++)
                {
                    if (nodes[i, j].BExist)
                        existingCount++;
                }
            }

            var table = new Table { Position = position, TableStyle = doc.Tablestyle };
            // Two fixed rows, the title (0) and the column headers (1), then one row per existing
            // node, across 7 columns that are 20 units wide at scale 1.
            table.SetSize(existingCount + 2, 7);
            table.SetRowHeight(3.8 * scale);
            table.SetColumnWidth(20.0 * scale);
            table.XData = xData;

            SetCell(table, 0, 0, "Grid node report - " + surfaceName, 3.0 * scale);
            SetCellMargins(table.Cells[0, 0], scale * 2.0, scale);

            var columnHeaders = new[] { "Row", "Column", "X", "Y", "Existing", "Design", "Difference" };
            for (var col = 0; col < columnHeaders.Length; col++)
            {
                SetCell(table, 1, col, columnHeaders[col], 2.0 * scale);
                SetCellMargins(table.Cells[1, col], scale * 1.5, scale);
            }

            // The first node row written is 2, because row is incremented before use.
            var row = 1;
            for (var i = 0; i < rowBound; i++)
            {
                for (var j = 0; j < colBound; j++)
                {
                    var node = nodes[i, j];
                    if (!node.BExist)
                        continue;

                    row++;
                    // Existing is DBotZ, Design is DTopz and Difference is DDiff. A value of
                    // -999.0 leaves its cell empty, and any other value uses N0, so 102.6 shows as
                    // 103.
                    var values = new[]
                    {
                        node.CRow,
                        node.LCol.ToString(),
                        node.Po.X.ToString("N0"),
                        node.Po.Y.ToString("N0"),
                        node.DBotZ != -999.0 ? node.DBotZ.ToString("N0") : "",
                        node.DTopz != -999.0 ? node.DTopz.ToString("N0") : "",
                        node.DDiff != -999.0 ? node.DDiff.ToString("N0") : ""
                    };
                    for (var col = 0; col < values.Length; col++)
                    {
                        SetCell(table, row, col, values[col], 1.9 * scale);
                        SetCellMargins(table.Cells[row, col], scale, scale);
                    }
                }
            }

            table.GenerateLayout();
            try
            {
                tableWidth = AppendTable(table);
            }
            catch (System.Exception)
            {
            }
            return tableWidth;
        }

        /// <summary>
        ///     Writes a centered text into a table cell.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="row">The row.</param>
        /// <param name="col">The column.</param>
        /// <param name="text">The text.</param>
        /// <param name="textHeight">Height of the text.</param>
        private void SetCell(Table table, int row, int col, string text, double textHeight)
        {
            // Every text is centred, and the height arrives already multiplied by the table scale.
            var cell = table.Cells[row, col];
            cell.TextHeight = textHeight;
            cell.Alignment = CellAlignment.MiddleCenter;
            cell.TextString = text;
        }

        /// <summary>
        ///     Sets the margins of a table cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="verticalMargin">The top and bottom margin.</param>
        /// <param name="horizontalMargin">The left and right margin.</param>
        private void SetCellMargins(Cell cell, double verticalMargin, double horizontalMargin)
        {
            // All five border margins are set, with the horizontal one taking the left and right
            // value.
            cell.Borders.Horizontal.Margin = horizontalMargin;
            cell.Borders.Top.Margin = verticalMargin;
            cell.Borders.Bottom.Margin = verticalMargin;
            cell.Borders.Left.Margin = horizontalMargin;
            cell.Borders.Right.Margin = horizontalMargin;
        }

        /// <summary>
        ///     Appends the table to the current space.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>The width of the table.</returns>
        private double AppendTable(Table table)
        {
            double tableWidth = 0;
            Transaction tr;
            tr = _c3dSrv.StartTransaction(out var closeTransaction);
            try
            {
                // The block table is opened read-only; only the record from
                // _c3dSrv.GetBlockTableRec is opened for write to take the table.
                var blockTable = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                // The using block disposes the record after the table is added, and the
                // transaction keeps the table.
                using (var btr = _c3dSrv.GetBlockTableRec(tr, blockTable, OpenMode.ForWrite))
                {
                    btr.AppendEntity(table);
                    tr.AddNewlyCreatedDBObject(table, true);
                    // The width is the X span of the table's geometric extents in drawing units;
                    // MinPoint.X 100 and MaxPoint.X 250 give 150.
                    tableWidth = table.GeometricExtents.MaxPoint.X - table.GeometricExtents.MinPoint.X;
                }
                // Committed here only when the flag says so; otherwise the table is saved when the
                // transaction in use is committed.
                if (closeTransaction) tr.Commit();
            }
            finally
            {
                tr?.Dispose();
            }
            return tableWidth;
        }
        #endregion

        #region -   Annotation (GridLine Ends) Functions  -
        /// <summary>
        ///     Calculates the position.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="distance">The distance.</param>
        /// <returns>Point3d.</returns>
        private Point3d CalculatePosition(Point3d p, double angle, double distance)
        {
            // Copies p component by component, then moves it by distance along angle (radians from
            // the X axis), keeping Z. For example, p (10, 20, 5) with angle 0 and distance 11
            // gives (21, 20, 5), and with angle pi gives (-1, 20, 5).
            var p1 = new Point3d(p.get_Coordinate(0), p.get_Coordinate(1), p.get_Coordinate(2));
            var rn2 = new Point3d(p1.X + distance * Math.Cos(angle),
                p1.Y + distance * Math.Sin(angle), p1.Z);

            return rn2;
        }

        /// <summary>
        /// Draws the key annot ver.
        /// </summary>
        /// <param name="tr">The tr.</param>
        /// <param name="btr">The BTR.</param>
        /// <param name="verts">The verts.</param>
        /// <param name="blk">The BLK.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="sNo">The s no.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="dScale">The d scale.</param>
        /// <param name="xData">The x data.</param>
        private void DrawKeyAnnotVer(Transaction tr, BlockTableRecord btr, Point3dCollection verts, ObjectId blk,
            double angle, string sNo, string layer, double dScale, ResultBuffer xData)
        {
            // Failures are dropped without logging, and entities added before a failure remain in
            // the caller's transaction.
            try
            {
                // An empty vertex list draws nothing; with one vertex both labels are placed from
                // the same point.
                if (verts.Count <= 0)
                    return;

                // The first label sits 11 times the scale before the first vertex, against the
                // line direction (angle plus pi); a first vertex of (0, 0) with angle 0 and scale
                // 1 gives (-11, 0).
                var mInsRef = new BlockReference(
                    CalculatePosition(verts[0], angle + Math.PI, 11.0 * dScale), blk)
                {
                    Rotation = angle,
                    ScaleFactors = new Scale3d(dScale, dScale, dScale),
                    Layer = layer,
                    XData = xData
                };

                btr.AppendEntity(mInsRef);
                tr.AddNewlyCreatedDBObject(mInsRef, true);

                ObjectId mBlockTableRecord = mInsRef.BlockTableRecord;

                // Each AttributeDefinition in the block definition becomes an AttributeReference
                // on this insert; other entities, such as a circle, are skipped.
                foreach (ObjectId objectId in (BlockTableRecord) mBlockTableRecord.GetObject(OpenMode.ForRead))
                {
                    var acEnt = objectId.GetObject(OpenMode.ForRead);
                    if (!(acEnt is AttributeDefinition))
                        continue;
                    var templateAttrDef = acEnt as AttributeDefinition;
                    var attRef = new AttributeReference();

                    // This how we add attributes to our
                    // MInsertBlocks
                    attRef.SetAttributeFromBlock(
                        templateAttrDef, mInsRef.BlockTransform);

                    attRef.Position = templateAttrDef.Position.TransformBy(mInsRef.BlockTransform);
                    // Only the NORMAL tag gets sNo, and any other tag keeps the definition's
                    // default text.
                    if (attRef.Tag == "NORMAL")
                        attRef.TextString = sNo;

                    mInsRef.AttributeCollection.AppendAttribute(attRef);
                    // Like the insert above, the attribute is both appended to its owner and
                    // registered with the transaction.
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }

                // The second label sits 11 times the scale past the last vertex, along the line
                // direction; a last vertex of (100, 0) with angle 0 and scale 1 gives (111, 0).
                // The same XData buffer tags both inserts.
                mInsRef = new BlockReference(
                    CalculatePosition(verts[verts.Count - 1], angle, 11.0 * dScale), blk);

                mInsRef.Rotation = angle;
                mInsRef.ScaleFactors = new Scale3d(dScale, dScale, dScale);
                mInsRef.Layer = layer;
                mInsRef.XData = xData;

                btr.AppendEntity(mInsRef);
                tr.AddNewlyCreatedDBObject(mInsRef, true);

                mBlockTableRecord = mInsRef.BlockTableRecord;

                foreach (ObjectId objectId in ((BlockTableRecord) mBlockTableRecord.GetObject(OpenMode.ForRead)))
                {
                    var acEnt = objectId.GetObject(OpenMode.ForRead);
                    if (!(acEnt is AttributeDefinition))
                        continue;
                    var templateAttrDef = acEnt as AttributeDefinition;

                    var attRef = new AttributeReference();

                    // This how we add attributes to our MInsertBlocks
                    attRef.SetAttributeFromBlock(
                        templateAttrDef, mInsRef.BlockTransform);

                    attRef.Position = templateAttrDef.Position.TransformBy(mInsRef.BlockTransform);
                    if (attRef.Tag == "NORMAL")
                        attRef.TextString = sNo;

                    mInsRef.AttributeCollection.AppendAttribute(attRef);
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Draws the key annot hor.
        /// </summary>
        /// <param name="tr">The tr.</param>
        /// <param name="btr">The BTR.</param>
        /// <param name="verts">The verts.</param>
        /// <param name="blk">The BLK.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="sNo">The s no.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="dScale">The d scale.</param>
        /// <param name="xData">The x data.</param>
        private void DrawKeyAnnotHor(Transaction tr, BlockTableRecord btr, Point3dCollection verts, ObjectId blk,
            double angle, int sNo, string layer, double dScale, ResultBuffer xData)
        {
            // Unlike DrawKeyAnnotVer, this method takes the label number as an int and logs
            // failures.
            try
            {
                if (verts.Count <= 0)
                    return;

                // The offset is sideways: 6 times the scale at angle plus 4.71238898038469 (three
                // quarters of a turn), which is to the right of the line direction. With angle 0,
                // scale 1 and a first vertex of (0, 0), the label goes to (0, -6).
                var mInsRef = new BlockReference(
                    CalculatePosition(verts[0], angle + 4.71238898038469, 6.0 * dScale), blk);
                mInsRef.Rotation = angle;
                mInsRef.ScaleFactors = new Scale3d(dScale, dScale, dScale);
                mInsRef.Layer = layer;
                mInsRef.XData = xData;

                btr.AppendEntity(mInsRef);
                tr.AddNewlyCreatedDBObject(mInsRef, true);

                var mBlockTableRecord = mInsRef.BlockTableRecord;

                foreach (ObjectId objectId in (BlockTableRecord) mBlockTableRecord.GetObject(OpenMode.ForRead))
                {
                    var acEnt = objectId.GetObject(OpenMode.ForRead);
                    if (!(acEnt is AttributeDefinition))
                        continue;
                    var templateAttrDef = acEnt as AttributeDefinition;

                    var attRef = new AttributeReference();

                    // This how we add attributes to our MInsertBlocks
                    attRef.SetAttributeFromBlock(
                        templateAttrDef, mInsRef.BlockTransform);

                    attRef.Position = templateAttrDef.Position.TransformBy(mInsRef.BlockTransform);
                    // sNo is converted to text here, so 3 becomes "3".
                    if (attRef.Tag == "NORMAL")
                        attRef.TextString = sNo.ToString();

                    mInsRef.AttributeCollection.AppendAttribute(attRef);
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }

                // The end label is offset 6 times the scale at angle plus a quarter turn, to the
                // left; with angle 0 and a last vertex of (100, 0) it goes to (100, 6). The two
                // labels therefore sit on opposite sides of the line.
                mInsRef = new BlockReference(
                    CalculatePosition(verts[verts.Count - 1], angle + 1.5707963267948966, 6.0 * dScale),
                    blk);

                mInsRef.Rotation = angle;
                mInsRef.ScaleFactors = new Scale3d(dScale, dScale, dScale);
                mInsRef.Layer = layer;
                mInsRef.XData = xData;

                btr.AppendEntity(mInsRef);
                tr.AddNewlyCreatedDBObject(mInsRef, true);

                mBlockTableRecord = mInsRef.BlockTableRecord;

                foreach (ObjectId objectId in (BlockTableRecord) mBlockTableRecord.GetObject(OpenMode.ForRead))
                {
                    var acEnt = objectId.GetObject(OpenMode.ForRead);
                    if (!(acEnt is AttributeDefinition))
                        continue;
                    var templateAttrDef = acEnt as AttributeDefinition;

                    var attRef = new AttributeReference();

                    // This how we add attributes to our MInsertBlocks
                    attRef.SetAttributeFromBlock(
                        templateAttrDef, mInsRef.BlockTransform);

                    attRef.Position = templateAttrDef.Position.TransformBy(mInsRef.BlockTransform);
                    if (attRef.Tag == "NORMAL")
                        attRef.TextString = sNo.ToString();

                    mInsRef.AttributeCollection.AppendAttribute(attRef);
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err("Draw key annotation Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the del line.
        /// </summary>
        /// <param name="tr">The tr.</param>
        /// <param name="btr">The BTR.</param>
        /// <param name="verts">The verts.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="xData">The x data.</param>
        private void DrawDelLine(Transaction tr, BlockTableRecord btr, Point3dCollection verts, string layer,
            ResultBuffer xData)
        {
            try
            {

                // Nothing is drawn for an empty list, and failures are logged.
                if (verts.Count <= 0)
                    return;
                // A simple open 2D polyline through all the vertices, with zero start and end
                // widths and no bulges; Layer and XData tag it like the labels.
                var p = new Polyline2d(Poly2dType.SimplePoly, verts, 0.0, false, 0.0, 0.0, null)
                {
                    Layer = layer,
                    XData = xData
                };

                btr.AppendEntity(p);
                tr.AddNewlyCreatedDBObject(p, true);
            }
            catch (System.Exception ex)
            {
                _logSrv.Err("Annotation (GridLine Ends) - DrawDelLine" + bs.NL + ex.Message);
            }
        }

        /// <summary>
        /// Draws the layout annotation.
        /// </summary>
        /// <param name="tr">The tr.</param>
        /// <param name="btr">The BTR.</param>
        /// <param name="oItem">The o item.</param>
        /// <param name="blk">The BLK.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="dScale">The d scale.</param>
        /// <param name="xData">The x data.</param>
        private void DrawLayoutAnnot(Transaction tr, BlockTableRecord btr, TVolumeCellM oItem,
            ObjectId blk, double angle, string layer, double dScale, ref ResultBuffer xData)
        {
            // xData is passed by ref but only read.
            try
            {
                // Cells without a surface elevation (BExist false) get no label.
                if (!oItem.BExist)
                    return;
                // Inserted at the cell centre Po, as SetGrid sets it, with the grid rotation and a
                // uniform scale.
                var mInsRef = new BlockReference(oItem.Po, blk)
                {
                    Rotation = angle,
                    ScaleFactors = new Scale3d(dScale, dScale, dScale),
                    Layer = layer,
                    XData = xData
                };

                btr.AppendEntity(mInsRef);
                tr.AddNewlyCreatedDBObject(mInsRef, true);

                var mBlockTableRecord = mInsRef.BlockTableRecord;

                var btRecord =
                    (BlockTableRecord) mBlockTableRecord.GetObject(OpenMode.ForRead);
                foreach (var currObjectId in btRecord)
                {
                    var acEnt = currObjectId.GetObject(OpenMode.ForRead);
                    if (!(acEnt is AttributeDefinition))
                        continue;
                    var templateAttrDef = acEnt as AttributeDefinition;
                    var attRef = new AttributeReference();

                    // This how we add attributes to our
                    // MInsertBlocks
                    attRef.SetAttributeFromBlock(
                        templateAttrDef, mInsRef.BlockTransform);

                    attRef.Position = templateAttrDef.Position.TransformBy(mInsRef.BlockTransform);
                    // The tags match CreateVolumeCellBlock: STACK shows the cut and LETTER the
                    // fill. A value of -999 prints 0, and any other value uses N0, so a DCut of
                    // 1234.4 gives CUT = 1,234.
                    if (attRef.Tag == "STACK")
                        attRef.TextString = oItem.DCut != -999 ? "CUT = " + oItem.DCut.ToString("N0") : "CUT = 0";
                    else if (attRef.Tag == "LETTER")
                        attRef.TextString = oItem.DFill != -999 ? "FILL = " + oItem.DFill.ToString("N0") : "FILL = 0";

                    mInsRef.AttributeCollection.AppendAttribute(attRef);
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err("Draw Layout Annotation : " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the node annotation.
        /// </summary>
        /// <param name="tr">The tr.</param>
        /// <param name="btr">The BTR.</param>
        /// <param name="oPar">The o par.</param>
        /// <param name="blk">The BLK.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="dScale">The d scale.</param>
        /// <param name="xData">The x data.</param>
        private void DrawNodeAnnot(Transaction tr, BlockTableRecord btr, TGridNodeM oPar,
            ObjectId blk, double angle, string layer, double dScale, ref ResultBuffer xData)
        {
            try
            {
                // Nodes that FillGridNode never filled are skipped.
                if (!oPar.BExist)
                    return;
                var mInsRef = new BlockReference(oPar.Po, blk) {Rotation = angle};
                mInsRef.ScaleFactors = new Scale3d(dScale, dScale, dScale);
                mInsRef.Layer = layer;
                mInsRef.XData = xData;

                btr.AppendEntity(mInsRef);
                tr.AddNewlyCreatedDBObject(mInsRef, true);

                //for attribute

                var mBlockTableRecord = mInsRef.BlockTableRecord;

                var btRecord = (BlockTableRecord) mBlockTableRecord.GetObject(OpenMode.ForRead);
                foreach (var currObjectId in btRecord)
                {
                    var acEnt = currObjectId.GetObject(OpenMode.ForRead);
                    if (!(acEnt is AttributeDefinition))
                        continue;
                    var templateAttrDef = acEnt as AttributeDefinition;
                    var attRef = new AttributeReference();

                    // This how we add attributes to our
                    // MInsertBlocks
                    attRef.SetAttributeFromBlock(
                        templateAttrDef, mInsRef.BlockTransform);

                    attRef.Position = templateAttrDef.Position.TransformBy(mInsRef.BlockTransform);
                    // The tags match CreateAnnotationBlock. LTR-STCK joins CRow and LCol, so "B"
                    // and 3 give "B3".
                    if (attRef.Tag == "LTR-STCK")
                        attRef.TextString = oPar.CRow + oPar.LCol.ToString();
                    else if (attRef.Tag == "TOP")
                    {
                        // TOP shows the design value DTopz. A value of -999 leaves it blank, and
                        // with IsBracketsDesign set, 105 shows as <105>.
                        if (oPar.DTopz != -999)
                        {
                            attRef.TextString = oPar.DTopz.ToString("N0");
                            if(Settings.IsBracketsDesign)
                                attRef.TextString = "<" + attRef.TextString + ">";
                        }
                        else
                        {
                            attRef.TextString = "";
                        }
                    }
                    else if (attRef.Tag == "BOTTOM")
                    {
                        // BOTTOM shows the existing value DBotZ, bracketed when IsBracketsExisting
                        // is set and blank for -999.
                        if (oPar.DBotZ != -999)
                        {
                            attRef.TextString = oPar.DBotZ.ToString("N0");
                            if (Settings.IsBracketsExisting)
                                attRef.TextString = "<" + attRef.TextString + ">";
                        }
                        else
                        {
                            attRef.TextString = "";
                        }
                    }
                    else if (attRef.Tag == "DIFF")
                    {
                        // DIFF shows DDiff, bracketed when IsBracketsDifference is set and blank
                        // for -999.
                        if (oPar.DDiff != -999)
                        {
                            attRef.TextString = oPar.DDiff.ToString("N0");
                            if (Settings.IsBracketsDifference)
                                attRef.TextString = "<" + attRef.TextString + ">";
                        }
                        else
                        {
                            attRef.TextString = "";
                        }
                    }


                    mInsRef.AttributeCollection.AppendAttribute(attRef);
                    tr.AddNewlyCreatedDBObject(attRef, true);
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err("Draw annotation (TIN volume report) Error : " + ex.Message);
            }
        }

        #endregion

        #region -   GridAnnot methods    -

        /// <summary>
        ///     Creates the layer.
        /// </summary>
        /// <param name="sName">Name of the layer.</param>
        /// <param name="iColor">Color of the layer.</param>
        /// <param name="isFrozen">if set to <c>true</c> [layer is frozen].</param>
        /// <returns>System.String.</returns>
        public string CreateLayer(string sName, int iColor = 7, bool isFrozen = false)
        {
            try
            {
                Transaction tr;
                tr = _c3dSrv.StartTransaction(out var shouldStartAndCommitTransaction);
                try
                {
                    var lt =
                        tr.GetObject(
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.LayerTableId,
                                OpenMode.ForRead) as
                            LayerTable;
                    var layerName = sName;
                    // An existing layer is returned untouched; its colour and frozen state are not
                    // changed to iColor or isFrozen.
                    if (!lt.Has(layerName))
                    {
                        // The record starts with colour index 1 and gets iColor once it is in the
                        // table, so CreateLayer("TCAD-CELLCUT", 3) ends with index 3.
                        var ltr = new LayerTableRecord {Color = Color.FromColorIndex(ColorMethod.ByAci, 1)};
                        ltr.Name = layerName;
                        // The table was opened read-only, so it is upgraded before Add.
                        lt.UpgradeOpen();
                        lt.Add(ltr);
                        tr.AddNewlyCreatedDBObject(ltr, true);
                        //Set the layer color
                        ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, (short) iColor);
                        ltr.IsFrozen = isFrozen;
                    }
                    if (shouldStartAndCommitTransaction) tr.Commit();
                }
                finally
                {
                    // A transaction of the caller (the block builders) is left open for it.
                    if (shouldStartAndCommitTransaction) tr?.Dispose();
                }
                // The name is returned whether the layer was created or was already present.
                return sName;
            }
            catch (System.Exception ex)
            {
                _logSrv.Err("CreateLayer" + bs.NL + ex.Message);
                // An empty string tells the caller that creating the layer failed.
                return string.Empty;
            }
        }

        /// <summary>
        ///     Gets the row letter.
        /// </summary>
        /// <param name="a">a.</param>
        /// <returns>System.String.</returns>
        private string GetRowLetter(ref int a)
        {
            // Counts how many times 25 can be taken off while i is above 25, then maps the rest to
            // a letter starting from A (65). So a = 0 gives "A", a = 25 gives "Z", and a = 26
            // passes once (i = 1, iKat = 1) and gives "B1". a itself is not changed, even though
            // it is passed by ref.
            var iKat = 0;

            var i = a;
            while (i > 25)
            {
                iKat++;
                i -= 25;
            }

            if (iKat == 0)
                return Convert.ToChar(i + 65).ToString();
            var sCh = Convert.ToChar(i + 65);
            return sCh + Convert.ToString(iKat);
        }

        /// <summary>
        ///     Sets the grid.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <param name="po">The po.</param>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="p3">The p3.</param>
        /// <param name="dRotAng">The d rot ang.</param>
        /// <param name="cgsrf">The CGSRF.</param>
        /// <param name="vol">The vol.</param>
        /// <param name="grd">The GRD.</param>
        private void SetGrid(ref int a, ref int b, ref Point3d po, ref Point3d p1, ref Point3d p2, ref Point3d p3,
            ref double dRotAng, ref GridVolumeSurface cgsrf, ref TVolumeCellM[,] vol, ref TGridNodeM[,] grd)
        {
            // -999.0 means no elevation and stays set when the lookup throws.
            var dz = -999.0;

            var NewCoord = new double[2];
            var p1Coord = new double[2];
            var p2Coord = new double[2];
            var p3Coord = new double[2];
            var searchPoint = new double[2];
            // Each corner is rotated about the drawing origin by dRotAng with the standard
            // rotation (x cos - y sin, x sin + y cos); for example, (10, 0) at pi/2 becomes (0,
            // 10).
            try
            {
                //We look at from the RotAng
                NewCoord[0] = po.X * Math.Cos(dRotAng) - po.Y * Math.Sin(dRotAng);
                NewCoord[1] = po.X * Math.Sin(dRotAng) + po.Y * Math.Cos(dRotAng);

                p1Coord[0] = p1.X * Math.Cos(dRotAng) - p1.Y * Math.Sin(dRotAng);
                p1Coord[1] = p1.X * Math.Sin(dRotAng) + p1.Y * Math.Cos(dRotAng);

                p2Coord[0] = p2.X * Math.Cos(dRotAng) - p2.Y * Math.Sin(dRotAng);
                p2Coord[1] = p2.X * Math.Sin(dRotAng) + p2.Y * Math.Cos(dRotAng);

                p3Coord[0] = p3.X * Math.Cos(dRotAng) - p3.Y * Math.Sin(dRotAng);
                p3Coord[1] = p3.X * Math.Sin(dRotAng) + p3.Y * Math.Cos(dRotAng);

                // The cell centre is the mean of the four rotated corners; corners (0, 0), (10,
                // 0), (10, 10) and (0, 10) give (5, 5).
                searchPoint[0] = (NewCoord[0] + p1Coord[0] + p2Coord[0] + p3Coord[0]) * 0.25;
                searchPoint[1] = (NewCoord[1] + p1Coord[1] + p2Coord[1] + p3Coord[1]) * 0.25;

                // The elevation at the centre decides whether the cell lies on the surface, and
                // any exception is logged and treated as -999.
                dz = cgsrf.FindElevationAtXY(searchPoint[0], searchPoint[1]);
            }
            catch (System.Exception ex)
            {
                _logSrv.Err(ex.Message??"");
                dz = -999.0;
            }

            // An existing cell starts with DFill and DCut at 999.0, and Po is the centre at Z 0.
            // Its four corners become grid nodes: po at (a, b), p1 at (a, b+1), p2 at (a+1, b+1)
            // and p3 at (a+1, b), so grd needs one more row and column than vol.
            if (dz != -999.0)
            {
                vol[a, b].BExist = true;
                vol[a, b].DFill = 999.0;
                vol[a, b].DCut = 999.0;
                vol[a, b].LRow = a;
                vol[a, b].LCol = b;
                vol[a, b].Dx = searchPoint[0];
                vol[a, b].Dx = searchPoint[1];
                vol[a, b].Po = new Point3d(searchPoint[0], searchPoint[1], 0.0);

                FillGridNode(grd, a, b, ref NewCoord);
                FillGridNode(grd, a, b + 1, ref p1Coord);
                FillGridNode(grd, a + 1, b + 1, ref p2Coord);
                FillGridNode(grd, a + 1, b, ref p3Coord);
            }
            else
            {
                // A cell off the surface keeps its indices but is marked missing, and its corner
                // nodes are not filled.
                vol[a, b].BExist = false;
                vol[a, b].DFill = 999.0;
                vol[a, b].DCut = 999.0;
                vol[a, b].LRow = a;
                vol[a, b].LCol = b;
            }
        }


        /// <summary>
        ///     Fills the grid node when it is not set yet.
        /// </summary>
        /// <param name="grd">The grid nodes.</param>
        /// <param name="stackNo">The row.</param>
        /// <param name="stackLetter">The column.</param>
        /// <param name="cQ">The coordinates.</param>
        private void FillGridNode(TGridNodeM[,] grd, int stackNo, int stackLetter, ref double[] cQ)
        {
            // The first cell to reach a shared corner fills it; neighbouring cells that reach it
            // later leave it as it is.
            if (!grd[stackNo, stackLetter].BExist)
            {
                grd[stackNo, stackLetter].BExist = true;
                // LCol takes the second index and LRow the first, matching the way SetGrid passes
                // b and a.
                grd[stackNo, stackLetter].LCol = stackLetter;
                grd[stackNo, stackLetter].LRow = stackNo;


                grd[stackNo, stackLetter].DX = cQ[0];
                grd[stackNo, stackLetter].DY = cQ[1];

                grd[stackNo, stackLetter].Po = new Point3d(cQ[0], cQ[1], 0.0);
            }
        }



        /// <summary>
        ///     Calculates the areas.
        /// </summary>
        /// <param name="oItem">The o item.</param>
        public void CalcAreas(ref TINVolTriangM oItem)
        {
            // Plan area by Heron's formula on the XY side lengths: sides 3, 4 and 5 give p = 6 and
            // an area of sqrt(6*3*2*1) = 6. Collinear points give 0, and if rounding pushes the
            // product slightly below zero, Math.Sqrt returns NaN.
            var q1 = Dist2P(oItem.Dx1, oItem.Dy1, oItem.Dx2, oItem.Dy2);
            var q2 = Dist2P(oItem.Dx2, oItem.Dy2, oItem.DX3, oItem.DY3);
            var q3 = Dist2P(oItem.DX3, oItem.DY3, oItem.Dx1, oItem.Dy1);
            var p = (q1 + q2 + q3) * 0.5;

            oItem.DArea = Math.Sqrt(p * (p - q1) * (p - q2) * (p - q3));

            // The same formula on the 3D side lengths gives the sloped area, which is at least the
            // plan area of the same triangle.
            var q1_3 = Dist3D(oItem.Dx1, oItem.Dy1, oItem.DZ1, oItem.Dx2, oItem.Dy2, oItem.DZ2);
            var q2_3 = Dist3D(oItem.Dx2, oItem.Dy2, oItem.DZ2, oItem.DX3, oItem.DY3, oItem.DZ3);
            var q3_3 = Dist3D(oItem.DX3, oItem.DY3, oItem.DZ3, oItem.Dx1, oItem.Dy1, oItem.DZ1);

            var p3D = (q1_3 + q2_3 + q3_3) * 0.5;

            oItem.D3DArea = Math.Sqrt(p3D * (p3D - q1_3) * (p3D - q2_3) * (p3D - q3_3));
        }

        /// <summary>
        ///     Distances the2 p.
        /// </summary>
        /// <param name="dX1">The d x1.</param>
        /// <param name="dY1">The d y1.</param>
        /// <param name="dX2">The d x2.</param>
        /// <param name="dY2">The d y2.</param>
        /// <returns>System.Double.</returns>
        public double Dist2P(double dX1, double dY1, double dX2, double dY2)
        {
            // Planar distance; (0, 0) to (3, 4) gives 5.
            return Math.Sqrt(Math.Pow(dX1 - dX2, 2) + Math.Pow(dY1 - dY2, 2));
        }


        /// <summary>
        ///     Distances the3 d.
        /// </summary>
        /// <param name="dX1">The d x1.</param>
        /// <param name="dY1">The d y1.</param>
        /// <param name="dZ1">The d z1.</param>
        /// <param name="dX2">The d x2.</param>
        /// <param name="dY2">The d y2.</param>
        /// <param name="dZ2">The d z2.</param>
        /// <returns>System.Double.</returns>
        public double Dist3D(double dX1, double dY1, double dZ1, double dX2, double dY2, double dZ2)
        {
            // Spatial distance; (0, 0, 0) to (1, 2, 2) gives 3.
            return Math.Sqrt(Math.Pow(dX1 - dX2, 2) + Math.Pow(dY1 - dY2, 2) + Math.Pow(dZ1 - dZ2, 2));
        }


        /// <summary>
        ///     Gets the item volumes.
        /// </summary>
        /// <param name="oItem">The o item.</param>
        /// <param name="oPar">The o par.</param>
        public void GetItemVolumes(ref TINVolTriangM oItem, ref TINVolRepParametersM oPar)
        {
            // IDeterminant is a bit mask of negative vertex values, with 1 for DZ1, 2 for DZ2 and
            // 4 for DZ3, so 0 means none is negative and 7 means all are. For example, DZ1 -1, DZ2
            // 2 and DZ3 -3 give 1 + 4 = 5.
            oItem.IDeterminant = 0;
            if (oItem.DZ1 < 0.0)
                oItem.IDeterminant += 1;

            if (oItem.DZ2 < 0.0)
                oItem.IDeterminant += 2;

            if (oItem.DZ3 < 0.0)
                oItem.IDeterminant += 4;

            // A single negative vertex whose other two vertices are exactly zero is treated as all
            // cut (7); DZ1 -2, DZ2 0 and DZ3 0 give 1, then 7.
            if (oItem.IDeterminant == 1) // !- The case when two triangle is zero (horizontal line)
                if (oItem.DZ2 == 0.0 &&
                    oItem.DZ3 == 0.0)
                    oItem.IDeterminant = 7;

            if (oItem.IDeterminant == 2) // !- The case when two triangle is zero (horizontal line)
                if (oItem.DZ1 == 0.0 &&
                    oItem.DZ3 == 0.0)
                    oItem.IDeterminant = 7;

            if (oItem.IDeterminant == 4) // !- The case when two triangle is zero (horizontal line)
                if (oItem.DZ1 == 0.0 &&
                    oItem.DZ2 == 0.0)
                    oItem.IDeterminant = 7;

            // Two negative vertices with the third exactly zero are promoted to 7 as well, for
            // example DZ1 -1, DZ2 -2 and DZ3 0.
            if (oItem.IDeterminant == 3) // !- The case when two triangle is zero (horizontal line)
                if (oItem.DZ3 == 0.0)
                    oItem.IDeterminant = 7;

            if (oItem.IDeterminant == 6) // !- The case when two triangle is zero (horizontal line)
                if (oItem.DZ1 == 0.0)
                    oItem.IDeterminant = 7;

            if (oItem.IDeterminant == 5) // !- The case when two triangle is zero (horizontal line)
                if (oItem.DZ2 == 0.0)
                    oItem.IDeterminant = 7;


            // After promotion, GetFillCutVol is reached only when the lone vertex is nonzero:
            // cases 1 and 6 isolate vertex 1, cases 2 and 5 vertex 2, and cases 3 and 4 vertex 3.
            // Fields the chosen case does not write keep their earlier values; ClearTINVolTiangle
            // resets them.
            switch (oItem.IDeterminant)
            {
                case 0:
                    // With all vertices at or above zero, the fill is the plan area times the mean
                    // depth; an area of 10 with 1, 2 and 3 gives 20. The cut fields are not set
                    // here.
                    oItem.DFillVol = oItem.DArea * ((oItem.DZ1 + oItem.DZ2 + oItem.DZ3) / 3.0);
                    oItem.DFullArea = oItem.DArea;
                    break;
                case 1:
                    GetFillCutVol(oItem, 1);
                    break;
                case 2:
                    GetFillCutVol(oItem, 2);
                    break;
                case 3:
                    GetFillCutVol(oItem, 3);
                    break;
                case 4:
                    GetFillCutVol(oItem, 3);
                    break;
                case 5:
                    GetFillCutVol(oItem, 2);
                    break;
                case 6:
                    GetFillCutVol(oItem, 1);
                    break;
                case 7:
                    // With all vertices negative, the same product gives a negative cut volume; an
                    // area of 10 with -1, -2 and -3 gives -20.
                    oItem.DCutVol = oItem.DArea * ((oItem.DZ1 + oItem.DZ2 + oItem.DZ3) / 3.0);
                    oItem.DCutArea = oItem.DArea;
                    break;
            }
        }


        /// <summary>
        ///     Gets the fill cut vol.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        private void GetFillCutVol(TINVolTriangM a, short b)
        {
            // Splits a triangle whose vertex values change sign: nCf is the vertex selected by b,
            // whose sign differs from the other two, and nSp and cH3 are the next two in the
            // cyclic order 1, 2, 3.
            var nCf = new double[3];
            var nSp = new double[3];

            double[] cH3 = new double[3];
            double[] cK3 = new double[3];
            double[] lL3 = new double[3];

            switch (b)
            {
                case 1:

                    //!- The triangle dx1,dy1 reverse sign point
                    nCf[0] = a.Dx1;
                    nCf[1] = a.Dy1;
                    nCf[2] = a.DZ1;

                    //!- The triangle dx2,dy2 point
                    nSp[0] = a.Dx2;
                    nSp[1] = a.Dy2;
                    nSp[2] = a.DZ2;

                    //!- The triangle dx3,dy3 point
                    cH3[0] = a.DX3;
                    cH3[1] = a.DY3;
                    cH3[2] = a.DZ3;
                    break;
                case 2:

                    //!- The triangle dx2,dy2 reverse sign point
                    nCf[0] = a.Dx2;
                    nCf[1] = a.Dy2;
                    nCf[2] = a.DZ2;

                    //!- The triangle dx3,dy3 point
                    nSp[0] = a.DX3;
                    nSp[1] = a.DY3;
                    nSp[2] = a.DZ3;

                    //!- The triangle dx1,dy1 point
                    cH3[0] = a.Dx1;
                    cH3[1] = a.Dy1;
                    cH3[2] = a.DZ1;
                    break;
                case 3:

                    //!- The triangle dx3,dy3 reverse sign point
                    nCf[0] = a.DX3;
                    nCf[1] = a.DY3;
                    nCf[2] = a.DZ3;

                    //!- The triangle dx1,dy1 point
                    nSp[0] = a.Dx1;
                    nSp[1] = a.Dy1;
                    nSp[2] = a.DZ1;

                    //!- The triangle dx2,dy2 point
                    cH3[0] = a.Dx2;
                    cH3[1] = a.Dy2;
                    cH3[2] = a.DZ2;
                    break;
            }


            // Plan lengths of the two edges that leave nCf, the ones that cross zero.
            var dist12 = Dist2P(nCf[0], nCf[1], nSp[0], nSp[1]);
            var dist13 = Dist2P(nCf[0], nCf[1], cH3[0], cH3[1]);

            // The zero crossings come from linear interpolation: the zero lies |z of nCf| / (|z of
            // nCf| + |z of the other end|) of the way along each edge. For example, -2 and 3 over
            // 10 units give tan12K 0.5 and b23 = 4. GetItemVolumes makes the lone vertex nonzero,
            // so these ratios stay finite for distinct points.
            var tan12K = (Math.Abs(nCf[2]) + Math.Abs(nSp[2])) / dist12;
            var tan13K = (Math.Abs(nCf[2]) + Math.Abs(cH3[2])) / dist13;

            var b23 = Math.Abs(nCf[2]) / tan12K;
            var b22 = Math.Abs(nCf[2]) / tan13K;

            // Directions from nCf toward the other two vertices, from MathUtils.AngleFromXAxis;
            // CalculatePosition then steps b23 and b22 along them to place the zero points lL3 and
            // cK3 at Z 0.
            var R12 = GetAngle(nCf, nSp);
            var R31 = GetAngle(nCf, cH3);

            var black23 = CalculatePosition(new Point3d(nCf), R12, b23); // !- The terminating point of the first cut fill zero
            var blank22 = CalculatePosition(new Point3d(nCf), R31, b22);

            lL3[0] = black23.get_Coordinate(0);
            lL3[1] = black23.get_Coordinate(1); //!- The first cut fill terminating point
            lL3[2] = 0;

            cK3[0] = blank22.get_Coordinate(0); //!- The second fill cut terminating point
            cK3[1] = blank22.get_Coordinate(1);
            cK3[2] = 0;

            //!--- Area and volumes for triangle dx1,dy1
            var dist = Dist2P(nCf[0], nCf[1], lL3[0], lL3[1]);
            // Heron's formula gives the plan area of the small triangle nCf, lL3, cK3, which alone
            // lies on nCf's side of zero.
            var pol = Dist2P(lL3[0], lL3[1], cK3[0], cK3[1]);
            var ojn = Dist2P(cK3[0], cK3[1], nCf[0], nCf[1]);
            var koll = (dist + pol + ojn) * 0.5;
            var area = Math.Sqrt(koll * (koll - dist) * (koll - pol) * (koll - ojn));

            //!                   The triangle dx2,dy2,dz2 Cut Fill, area and volume

            if (nCf[2] < 0)
            {
                // When nCf is negative, the small triangle is cut, with a volume of its area times
                // nCf's value over 3 (the mean of z, 0 and 0); an area of 6 with -3 gives -6.
                var sqrF = area * nCf[2] / 3.0;

                // The rest of the triangle, the quadrilateral lL3, cK3, nSp, cH3, is split into
                // the triangles (lL3, cK3, nSp) and (cK3, nSp, cH3). Each volume is the plan area
                // times the sum of its vertex values over 3, and the zero points add nothing.
                var uT11 = new TINVolTriangM();
                var uT22 = new TINVolTriangM();

                uT11.Dx1 = lL3[0];
                uT11.Dy1 = lL3[1];
                uT11.DZ1 = 0;

                uT11.Dx2 = cK3[0];
                uT11.Dy2 = cK3[1];
                uT11.DZ2 = 0;

                uT11.DX3 = nSp[0];
                uT11.DY3 = nSp[1];
                uT11.DZ3 = nSp[2];

                CalcAreas(ref uT11);
                uT11.DFillVol = uT11.DArea * (nSp[2]) / 3.0;

                //!                   The  second area and volume

                uT22.Dx1 = cK3[0];
                uT22.Dy1 = cK3[1];
                uT22.DZ1 = 0;

                uT22.Dx2 = nSp[0];
                uT22.Dy2 = nSp[1];
                uT22.DZ2 = nSp[2];

                uT22.DX3 = cH3[0];
                uT22.DY3 = cH3[1];
                uT22.DZ3 = cH3[2];

                CalcAreas(ref uT22);

                uT22.DFillVol = uT22.DArea * (nSp[2] + cH3[2]) / 3.0;

                // The cut takes the small triangle and the fill the two remaining pieces.
                a.DCutArea = area;
                a.DCutVol = sqrF;
                a.DFullArea = uT11.DArea + uT22.DArea;
                a.DFillVol = uT11.DFillVol + uT22.DFillVol;
            }
            else
            {
                //!               Cut Fill for the triangle dx2,dy2,dz2
                var sqrF = area * nCf[2] / 3.0;

                // When nCf is not negative, the roles swap: the small triangle becomes fill and
                // the two remaining pieces become cut.
                var uT11 = new TINVolTriangM();
                var uT22 = new TINVolTriangM();
                uT11.Dx1 = lL3[0];
                uT11.Dy1 = lL3[1];
                uT11.DZ1 = 0;

                uT11.Dx2 = cK3[0];
                uT11.Dy2 = cK3[1];
                uT11.DZ2 = 0;


                uT11.DX3 = nSp[0];
                uT11.DY3 = nSp[1];
                uT11.DZ3 = nSp[2];

                CalcAreas(ref uT11);

                uT11.DCutVol = uT11.DArea * (nSp[2]) / 3.0;
                //!                   The  second area and volume
                uT22.Dx1 = cK3[0];
                uT22.Dy1 = cK3[1];
                uT22.DZ1 = 0;

                uT22.Dx2 = nSp[0];
                uT22.Dy2 = nSp[1];
                uT22.DZ2 = nSp[2];


                uT22.DX3 = cH3[0];
                uT22.DY3 = cH3[1];
                uT22.DZ3 = cH3[2];

                CalcAreas(ref uT22);

                uT22.DFillVol = uT22.DArea * (nSp[2] + cH3[2]) / 3.0;
                CalcAreas(ref uT22);
                uT22.DCutVol = uT22.DArea * (nSp[2] + cH3[2]) / 3.0;

                // Here DFullArea and DFillVol describe the small triangle, while DCutArea and
                // DCutVol describe the two pieces.
                a.DFullArea = area;
                a.DFillVol = sqrF;
                a.DCutArea = uT11.DArea + uT22.DArea;
                a.DCutVol = uT11.DCutVol + uT22.DCutVol;
            }
        }

        /// <summary>
        ///     Returns the angle with x axis. between T1 and T2 points
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>System.Double.</returns>
        private double GetAngle(double[] a, double[] b)
        {
            // Passes a and b to MathUtils.AngleFromXAxis in that order.
            return MathUtils.AngleFromXAxis(a, b);
        }

        /// <summary>
        ///     Clears the tin volume tiangle.
        /// </summary>
        /// <param name="oItem">The o item.</param>
        private void ClearTINVolTiangle(ref TINVolTriangM oItem)
        {
            // Sets every coordinate, vertex index and result field to 0 so a reused triangle
            // starts from nothing; IDeterminant is left as it is, because GetItemVolumes
            // recomputes it.
            oItem.Dx1 = 0.0;
            oItem.Dy1 = 0.0;
            oItem.DZ1 = 0.0;
            oItem.LP1 = 0;
            oItem.Dx2 = 0.0;
            oItem.Dy2 = 0.0;
            oItem.DZ2 = 0.0;
            oItem.LP2 = 0;
            oItem.DX3 = 0.0;
            oItem.DY3 = 0.0;
            oItem.DZ3 = 0.0;
            oItem.LP3 = 0;
            oItem.DArea = 0.0;
            oItem.D3DArea = 0.0;
            oItem.DCutArea = 0.0;
            oItem.DFullArea = 0.0;
            oItem.DCutVol = 0.0;
            oItem.DFillVol = 0.0;
        }


        /// <summary>
        ///     Writes the reg application.
        /// </summary>
        /// <param name="cname">The cname.</param>
        public void WriteRegApp(string cname)
        {
            // Registers cname in the RegApp table of the active drawing when it is absent; names
            // already present are left alone, so repeated calls add nothing.
            Transaction tr;
            tr = _c3dSrv.StartTransaction(out var shouldStartAndCommitTransaction);
            try
            {
                // Create RegApp as run-time variable
                var regTable = tr.GetObject(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.RegAppTableId,
                        OpenMode.ForRead) as RegAppTable;

                // Let us check if the required regApp is registered
                if (!regTable.Has(cname))
                {
                    // The table is upgraded only when a record is added and is downgraded again
                    // once the record is in it.
                    regTable.UpgradeOpen();

                    var regApp = new RegAppTableRecord {Name = cname};

                    // Add the new regApp to the registered application table
                    regTable.Add(regApp);
                    regTable.DowngradeOpen();
                    tr.AddNewlyCreatedDBObject(regApp, true);

                }

                if (shouldStartAndCommitTransaction) tr.Commit();
            }
            catch (System.Exception ex)
            {
                // Failures are logged and rethrown with only the message; the finally block
                // disposes the transaction in either case.
                _logSrv.Err("WriteRegApp" + bs.NL + ex.Message);
                throw new System.Exception(ex.Message);
            }
            finally
            {
                tr?.Dispose();
            }
        }

        #endregion

        #region -   Annotation blocks   -
        /// <summary>
        ///     Creates the grid volume cell annotation block.
        /// </summary>
        /// <returns>ObjectId.</returns>
        private ObjectId CreateVolumeCellBlock()
        {
            // Creates the cut/fill label block once per drawing and returns its id; when the block
            // already exists, its id is returned and the existing definition is used as it is.
            ObjectId blkTableRec = ObjectId.Null;
            var shouldAbort = false;
            try
            {
                Transaction tr;
                tr = _c3dSrv.StartTransaction(out var shouldStartAndCommitTransaction);
                try
                {
                    var blockTable =
                        tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    // If the current document does not contain the block -then create one
                    if (!blockTable.Has("GRID_VOLUME_CELL_ANNOTATION_BLOCK"))
                    {
                        // The attributes use the Civil 3D Plan text style when _c3dSrv finds it,
                        // otherwise the drawing's current text style.
                        var textStyleId = _c3dSrv.TextStyleID("Civil 3D Plan");
                        if (textStyleId == ObjectId.Null)
                        {
                            textStyleId = GetCurrentTestStyleID();
                        }
                        // Create a new Block Table Record
                        BlockTableRecord blkRec = new BlockTableRecord
                        {
                            Name = "GRID_VOLUME_CELL_ANNOTATION_BLOCK",
                            Origin = new Point3d(0.0, 0.0, 0.0),
                            Units = UnitsValue.Undefined,
                            Annotative = AnnotativeStates.True
                        };

                        // Add the new Block Table Record to the Block Table
                        blockTable.UpgradeOpen();
                        // The record is added to the block table before any entity is appended to
                        // it, and the table then goes back to read mode.
                        blockTable.Add(blkRec);
                        blockTable.DowngradeOpen();

                        // Both layers are created before the attribute definitions are put on
                        // them; TCAD-CELLCUT gets colour 3 and TCAD-CELLFILL colour 1.
                        CreateLayer("TCAD-CELLCUT", 3, false);
                        CreateLayer("TCAD-CELLFILL", 1, false);

                        // STACK sits at (0, 1), centred and bottom-aligned, so the cut text is
                        // drawn just above the insertion point. AlignmentPoint is set to the same
                        // point because non-left justifications place text from it.
                        var stackAttDef = new AttributeDefinition(
                            new Point3d(0.0, 1.0, 0), "", "STACK",
                            "CUT", textStyleId);

                        stackAttDef.Layer = "TCAD-CELLCUT";
                        stackAttDef.Height = 2.0;
                        stackAttDef.VerticalMode = TextVerticalMode.TextBottom;
                        stackAttDef.HorizontalMode = TextHorizontalMode.TextCenter;
                        stackAttDef.AlignmentPoint = new Point3d(0.0, 1.0, 0);

                        blkRec.AppendEntity(stackAttDef);
                        tr.AddNewlyCreatedDBObject(stackAttDef, true);

                        // LETTER sits at (0, -1), top-aligned, so the fill text hangs just below
                        // the insertion point, 2 units under the cut text.
                        var letterAttDef = new AttributeDefinition(
                            new Point3d(0.0, -1.0, 0), "", "LETTER",
                            "FILL", textStyleId);

                        letterAttDef.Layer = "TCAD-CELLFILL";
                        letterAttDef.Height = 2.0;
                        letterAttDef.VerticalMode = TextVerticalMode.TextTop;
                        letterAttDef.HorizontalMode = TextHorizontalMode.TextCenter;
                        letterAttDef.AlignmentPoint = new Point3d(0.0, -1.0, 0);

                        blkRec.AppendEntity(letterAttDef);
                        tr.AddNewlyCreatedDBObject(letterAttDef, true);

                        // The record itself is registered with the transaction last; its id is
                        // already valid because Add assigned one.
                        tr.AddNewlyCreatedDBObject(blkRec, true);
                        blkTableRec = blkRec.ObjectId;
                        shouldAbort = false; // Write operation: Commit
                    }
                    else
                    {
                        blkTableRec = blockTable["GRID_VOLUME_CELL_ANNOTATION_BLOCK"];
                        // Nothing was changed in this branch, so the transaction is aborted
                        // instead of committed.
                        shouldAbort = true; // Read operation: Abort
                    }
                    if (shouldAbort)
                        tr.Abort();
                    else
                        tr.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
                // Failures are logged and rethrown, so an error does not come back to the caller
                // as ObjectId.Null.
                throw new System.Exception(ex.Message);
            }
            return blkTableRec;
        }

        /// <summary>
        ///     Gets the current text style identifier.
        /// </summary>
        /// <returns>ObjectId.</returns>
        public ObjectId GetCurrentTestStyleID()
        {
            // The current text style of the active drawing, used when Civil 3D Plan is not found.
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Textstyle;
        }

        /// <summary>
        ///     Creates the grid node annotation block.
        /// </summary>
        /// <returns>ObjectId.</returns>
        private ObjectId CreateAnnotationBlock()
        {
            // Builds the grid-node label block, named GridAnnotCmdClass.CMD_XDATA_TITLE, once per
            // drawing, with the same create-or-reuse flow and the same abort-on-read rule as
            // CreateVolumeCellBlock.
            ObjectId blkTableRec = ObjectId.Null;
            var shouldAbort = false;
            try
            {
                Transaction tr;
                tr = _c3dSrv.StartTransaction(out var shouldStartAndCommitTransaction);
                try
                {
                    var blockTable =
                        tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    // If the current document does not contain an annotation block -then create one
                    if (!blockTable.Has(GridAnnotCmdClass.CMD_XDATA_TITLE))
                    {
                        var textStyleId = _c3dSrv.TextStyleID("Civil 3D Plan");
                        if (textStyleId == ObjectId.Null)
                        {
                            textStyleId = GetCurrentTestStyleID();
                        }
                        // Create a new Block Table Record
                        BlockTableRecord blkRec = new BlockTableRecord
                        {
                            Name = GridAnnotCmdClass.CMD_XDATA_TITLE,
                            Origin = new Point3d(0.0, 0.0, 0.0),
                            Units = UnitsValue.Undefined,
                            Annotative = AnnotativeStates.True
                        };

                        // Add the new Block Table Record to the Block Table
                        blockTable.UpgradeOpen();
                        blockTable.Add(blkRec);
                        blockTable.DowngradeOpen();

                        #region Cross lines
                        CreateLayer("TCAD-DASH", 7, false);
                        // A cross 10 units wide and 6 units tall, centred on the origin, marks the
                        // node; both lines are ByLayer (colour index 256) on TCAD-DASH.
                        Line line1 = new Line(new Point3d(-5.0, 0.0, 0.0), new Point3d(5.0, 0.0, 0.0));
                        var line2 = new Line(new Point3d(0.0, 3.0, 0.0), new Point3d(0.0, -3.0, 0.0));
                        line1.ColorIndex = 256; //BYLAYER
                        line1.Layer = "TCAD-DASH";

                        line2.Layer = "TCAD-DASH";

                        line1.ColorIndex = 256;
                        line2.ColorIndex = 256;
                        blkRec.AppendEntity(line1);
                        blkRec.AppendEntity(line2);

                        tr.AddNewlyCreatedDBObject(line1, true);
                        tr.AddNewlyCreatedDBObject(line2, true);
                        #endregion

                        #region Node name
                        // TCAD-HEADER, colour 6, carries the node name.
                        CreateLayer("TCAD-HEADER", 6, false);

                        // The four attributes sit in the quadrants around the cross, each 1 unit
                        // off both axes: LTR-STCK at the upper left, right-aligned; TOP at the
                        // upper right and BOTTOM at the lower right, both left-aligned; and DIFF
                        // at the lower left, right-aligned.
                        var normalAttDef = new AttributeDefinition(
                            new Point3d(-1, 1, 0), "", "LTR-STCK",
                            "GRID\nNO", textStyleId);

                        normalAttDef.Layer = "TCAD-HEADER";
                        normalAttDef.Height = 1.9;
                        normalAttDef.VerticalMode = TextVerticalMode.TextBottom;
                        normalAttDef.HorizontalMode = TextHorizontalMode.TextRight;
                        normalAttDef.AlignmentPoint = new Point3d(-1, 1, 0);

                        blkRec.AppendEntity(normalAttDef);
                        tr.AddNewlyCreatedDBObject(normalAttDef, true);
                        #endregion

                        #region Top elevation
                        // TOP goes on layer TCAD-ENDCUT (colour 1) and holds the design value in
                        // DrawNodeAnnot.
                        CreateLayer("TCAD-ENDCUT", 1, false);

                        var totalCutAttDef = new AttributeDefinition(
                            new Point3d(1.0, 1.0, 0), "", "TOP",
                            "1234", textStyleId);

                        totalCutAttDef.Layer = "TCAD-ENDCUT";
                        totalCutAttDef.Height = 1.9;
                        totalCutAttDef.VerticalMode = TextVerticalMode.TextBottom;
                        totalCutAttDef.HorizontalMode = TextHorizontalMode.TextLeft;
                        totalCutAttDef.AlignmentPoint = new Point3d(1.0, 1.0, 0);

                        blkRec.AppendEntity(totalCutAttDef);
                        tr.AddNewlyCreatedDBObject(totalCutAttDef, true);
                        #endregion

                        #region Bottom elevation
                        // BOTTOM goes on TCAD-ENDFILL (colour 3) and holds the existing value in
                        // DrawNodeAnnot.
                        CreateLayer("TCAD-ENDFILL", 3, false);

                        var totalFillAttDef = new AttributeDefinition(
                            new Point3d(1.0, -1.0, 0), "", "BOTTOM",
                            "1234", textStyleId);

                        totalFillAttDef.Layer = "TCAD-ENDFILL";
                        totalFillAttDef.Height = 1.9;
                        totalFillAttDef.VerticalMode = TextVerticalMode.TextTop;
                        totalFillAttDef.HorizontalMode = TextHorizontalMode.TextLeft;
                        totalFillAttDef.AlignmentPoint = new Point3d(1.0, -1.0, 0);

                        blkRec.AppendEntity(totalFillAttDef);
                        tr.AddNewlyCreatedDBObject(totalFillAttDef, true);
                        #endregion

                        #region Difference
                        // DIFF goes on TCAD-ENDVAL (colour 7) and holds the difference in
                        // DrawNodeAnnot.
                        CreateLayer("TCAD-ENDVAL", 7, false);
                        var referenceAttDef = new AttributeDefinition(
                            new Point3d(-1.0, -1.0, 0), "", "DIFF",
                            " CUT / FILL", textStyleId);

                        referenceAttDef.Layer = "TCAD-ENDVAL";
                        referenceAttDef.Height = 1.9;
                        referenceAttDef.VerticalMode = TextVerticalMode.TextTop;
                        referenceAttDef.HorizontalMode = TextHorizontalMode.TextRight;
                        referenceAttDef.AlignmentPoint = new Point3d(-1, -1, 0);

                        blkRec.AppendEntity(referenceAttDef);
                        tr.AddNewlyCreatedDBObject(referenceAttDef, true);
                        #endregion

                        tr.AddNewlyCreatedDBObject(blkRec, true);
                        blkTableRec = blkRec.ObjectId;

                        shouldAbort = false; // Write operation: Commit
                    }
                    else
                    {
                        // An existing definition is reused, so changes to this builder do not
                        // reach drawings that already contain the block.
                        blkTableRec = blockTable[GridAnnotCmdClass.CMD_XDATA_TITLE];
                        shouldAbort = true; // Read operation: Abort
                    }
                    if (shouldAbort)
                        tr.Abort();
                    else
                        tr.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
                throw new System.Exception(ex.Message);
            }
            return blkTableRec;
        }

        /// <summary>
        ///     Creates the block used at the ends of the grid lines.
        /// </summary>
        /// <returns>ObjectId.</returns>
        public ObjectId CreateGridLinesEndAnnotationBlock()
        {
            // Builds the numbered-circle block once per drawing; its NORMAL attribute is the tag
            // that DrawKeyAnnotVer and DrawKeyAnnotHor fill.
            ObjectId blkTableRec = ObjectId.Null;
            var shouldAbort = false;
            try
            {
                Transaction tr;
                tr = _c3dSrv.StartTransaction(out var closeTransaction);
                try
                {
                    var blockTable =
                        tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    // If the current document does not contain the block -then create one
                    if (!blockTable.Has("GRID_LINES_END_ANNOTATION_BLOCK"))
                    {
                        var textStyleId = _c3dSrv.TextStyleID("Civil 3D Plan");
                        if (textStyleId == ObjectId.Null)
                        {
                            textStyleId = GetCurrentTestStyleID();
                        }
                        // Create a new Block Table Record
                        BlockTableRecord blkRec = new BlockTableRecord
                        {
                            Name = "GRID_LINES_END_ANNOTATION_BLOCK",
                            Origin = new Point3d(0.0, 0.0, 0.0),
                            Units = UnitsValue.Undefined,
                            Annotative = AnnotativeStates.True
                        };

                        // Add the new Block Table Record to the Block Table
                        blockTable.UpgradeOpen();
                        blockTable.Add(blkRec);
                        blockTable.DowngradeOpen();

                        // Create a circle object and set its properties
                        var cir = new Circle(Point3d.Origin, Vector3d.ZAxis, 2.0);
                        cir.ColorIndex = 0;
                        cir.Layer = "RED1CIRCLE";
                        blkRec.AppendEntity(cir);
                        tr.AddNewlyCreatedDBObject(cir, true);

                        // Create a Attrib Definition object and set its properties
                        var attDef = new AttributeDefinition(Point3d.Origin, "", "NORMAL",
                            "1", textStyleId)
                        {
                            Layer = "RED1CIRCLE",
                            ColorIndex = 0,
                            Height = 2.0,
                            VerticalMode = TextVerticalMode.TextVerticalMid,
                            HorizontalMode = TextHorizontalMode.TextMid,
                            AlignmentPoint = Point3d.Origin
                        };
                        blkRec.AppendEntity(attDef);
                        tr.AddNewlyCreatedDBObject(attDef, true);


                        tr.AddNewlyCreatedDBObject(blkRec, true);
                        blkTableRec = blkRec.ObjectId;
                        shouldAbort = false;
                    }
                    else
                    {
                        blkTableRec = blockTable["GRID_LINES_END_ANNOTATION_BLOCK"];
                        shouldAbort = true;
                    }
                    if (shouldAbort)
                        tr.Abort();
                    else
                        tr.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // Unlike the other two builders, a failure here is only logged, and ObjectId.Null
                // is returned.
                _logSrv.Err($"{MethodBase.GetCurrentMethod().Name}{bs.NL}{ex.Message}");
            }

            return blkTableRec;
        }

        #endregion

        /// <summary>
        /// Clears the volume cells.
        /// </summary>
        /// <param name="a">a.</param>
        /// <returns>TVolumeCellM[].</returns>
        TVolumeCellM[,] ClearTableCells_clear(TVolumeCellM[,] a)
        {
            // Replaces every element with a new instance, in place; the same array is returned,
            // and an empty array comes back unchanged.
            for (var i = 0; i < a.GetLength(0); i++)
            {
                for (var j = 0; j < a.GetLength(1); j++)
                {
                    a[i, j] = new TVolumeCellM();
                }
            }

            return a;
        }

        /// <summary>
        /// Clears the grid nodes.
        /// </summary>
        /// <param name="a">a.</param>
        /// <returns>TGridNodeM[].</returns>
        TGridNodeM[,] ClearTableCells_clear1(TGridNodeM[,] a)
        {
            // Applies the same in-place reset to node arrays, so FillGridNode's first-writer check
            // starts from new node objects.
            for (var i = 0; i < a.GetLength(0); i++)
            {
                for (var j = 0; j < a.GetLength(1); j++)
                {
                    a[i, j] = new TGridNodeM();
                }
            }

            return a;
        }


        /// <summary>
        /// Gets the grid annot data.
        /// </summary>
        /// <returns>ObservableCollection&lt;SurfaceM&gt;.</returns>
        public System.Collections.ObjectModel.ObservableCollection<SurfaceM> GetGridAnnotData()
        {

            // Lists grid volume surfaces by name only, in the order _c3dSrv.GetSurfaces yields
            // them.
            var fromCivil3DSurfaces = new System.Collections.ObjectModel.ObservableCollection<SurfaceM>();
            foreach (Surface surface in _c3dSrv.GetSurfaces())
            {
                // Comparing with GetType() == typeof matches only GridVolumeSurface itself and not
                // any derived type.
                if (surface.GetType() == typeof(GridVolumeSurface ))
                    fromCivil3DSurfaces.Add(new SurfaceM(surface.Name));
            }
            return fromCivil3DSurfaces;
        }
        #endregion
    }
}
