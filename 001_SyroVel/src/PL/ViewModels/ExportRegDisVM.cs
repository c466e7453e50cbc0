/*
 * Drives a three-page wizard dialog that collects export settings, pulls matching elements out of
 * the active drawing and saves the settings when the user finishes. The define, selection and
 * output pages all share the one settings model held here. Leaving the define page fills the
 * model's element list: every drawing object of the listed types is selected, and each object
 * whose type option is checked becomes a row item. The back and next commands move through the
 * Pages list, and next will not leave a page whose IsValid fails. Finishing on the last page
 * writes the settings to the app data file and closes with OK. Cancel clears the settings and
 * closes with Cancel.
 */
using Autodesk.Civil.DatabaseServices;
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Models.ExportRegDis;
using SyroVel.PL.Views.ExportRegDisViews;
using SyroVel.Services;
using SyroVel.Utils;
using System.Collections.ObjectModel;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using SyroVel.PL.Core.Interfaces;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// Provide behaviour for ExportRegDisDialog
    /// </summary>
    public class ExportRegDisVM : BaseDialogVM, ICommandInfo
    {
        #region [ --- Constants --- ]

        /// <summary>
        /// Appended to the application name to build the default Title.
        /// </summary>
        private const string DIALOG_TITLE_APPENDIX = " - Export Reg Dis";
        /// <summary>
        /// File name of the persisted settings, combined with the app data folder in the
        /// constructor; read at start-up and rewritten on finish or by WriteSettings.
        /// </summary>
        private const string APP_DATA_SETTINGS_FILE = "ExportRegDisSettings.data";

        #endregion

        #region[ --- Fields --- ]

        /// <summary>
        /// Full path of the settings file, fixed once in the constructor and used for every read
        /// and write.
        /// </summary>
        private readonly string _settingsFile;
        private ExportRegDisDialog _parentView;
        private ExportRegDisSettingsM _settings;
        private ObservableCollection<BaseExportRegDisVM> _pages;
        private BaseExportRegDisVM _currentPage;
        /// <summary>
        /// Cached index of CurrentPage; the CurrentPageIndex getter recomputes it from Pages on
        /// every read, so the stored value only lasts until the next read.
        /// </summary>
        private int _currentPageIndex;
        private bool _isHelpEnabled;

        #endregion

        #region [ --- Fields: Properties: ICommandInfo --- ]

        /// <summary>
        /// Default values for the ICommandInfo properties; the constructor replaces the version
        /// with the one passed in.
        /// </summary>
        private string _title = $"{SD.APP_NAME}{DIALOG_TITLE_APPENDIX}";
        private Version _version = new(2, 0, 0, 0);
        private double _height = 600;
        private double _width = 700;
        private double _minHeight = 600;
        private double _minWidth = 700;

        #endregion

        /// <summary>
        /// Order matters here: the title needs the version already assigned, the pages need
        /// Settings, and the commands are created last. Help is switched off at the end even though
        /// HelpCmd is wired.
        /// </summary>
        public ExportRegDisVM(Version version)
        {
            _version = version;
            _settingsFile = Path.Combine(AppPath.AppDataC3DILDir, APP_DATA_SETTINGS_FILE) ?? "";
            // The settings must exist before InitPages, because every page is given this same
            // model instance and edits on any page land in it. The last run's settings are read
            // back when there are any.
            Settings = (File.Exists(_settingsFile) ? _ioSrv.Read<ExportRegDisSettingsM>(_settingsFile) : null) ?? new ExportRegDisSettingsM();
            // GetDialogTitle combines Title and Version, so the version must be assigned above
            // first.
            WindowTitle = GetDialogTitle();

            InitPages();

            SetUpCmd();
            IsHelpEnabled = false;
        }

        #region[ --- Properties: ICommandInfo --- ]

        /// <inheritdoc />
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value); 
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <inheritdoc />
        public Version Version
        {
            get => _version;
            set 
            { 
                SetProperty(ref _version, value); 
                OnPropertyChanged(nameof(Version));
            }
        }

        /// <inheritdoc />
        public double Height
        {
            get => _height;
            set 
            { 
                SetProperty(ref _height, value); 
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <inheritdoc />
        public double Width
        {
            get => _width;
            set 
            { 
                SetProperty(ref _width, value); 
                OnPropertyChanged(nameof(Width)); 
            }
        }

        /// <inheritdoc />
        public double MinHeight
        {
            get => _minHeight;
            set 
            { 
                SetProperty(ref _minHeight, value); 
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        /// <inheritdoc />
        public double MinWidth
        {
            get => _minWidth;
            set 
            { 
                SetProperty(ref _minWidth, value); 
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        #endregion

        #region [ --- Properties --- ]

        /// <summary>
        ///  A reference to the parent View reference of this VM
        /// </summary>
        public ExportRegDisDialog ParentView
        {
            get => _parentView;
            private set 
            { 
                _parentView = value; 
            }
        }

        /// <summary>
        ///  Just a setting model for this Export Reg Dis.
        /// </summary>
        public ExportRegDisSettingsM Settings
        {
            get => _settings;
            set
            {
                SetProperty(ref _settings, value); 
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Pages
        /// </summary>
        public ObservableCollection<BaseExportRegDisVM> Pages
        {
            get { return _pages; }
            set
            {
                // Compares references only; assigning a new collection raises Notify, while adds
                // to the current collection rely on the collection's own change events.
                if (_pages != value)
                {
                    _pages = value;
                    Notify(nameof(Pages));
                }
            }
        }

        /// <summary>
        /// Current Page that the viewmodel holds
        /// </summary>
        public BaseExportRegDisVM CurrentPage
        {
            get => _currentPage;
            private set
            {
                // The old page is cleared before the new one is marked, so switching through this
                // setter leaves just the new page flagged as current.
                if (_currentPage != value)
                {
                    if (_currentPage != null)
                        _currentPage.IsCurrentPage = false;

                    _currentPage = value;
                    
                    if (_currentPage != null)
                        _currentPage.IsCurrentPage = true;

                    Notify(nameof(CurrentPage));
                    // IsOnLastPage is computed from the current page, so it is re-announced with
                    // every page change.
                    Notify(nameof(IsOnLastPage));
                }
            }
        }

        /// <summary>
        /// The bindpoing for the current page index.
        /// </summary>
        public int CurrentPageIndex
        {
            // Derived from the page's position in Pages rather than stored, so it stays in step
            // with CurrentPage; a null page reads as 0, and with the three pages the output page
            // reads as 2.
            get
            {
                if (CurrentPage is null)
                {
                    _currentPageIndex = 0;
                }
                else
                {
                    _currentPageIndex = Pages.IndexOf(CurrentPage);
                }

                return _currentPageIndex;
            }
            // Setting the index only updates the cached field and notifies; it does not change
            // CurrentPage, and the next read recomputes the index from CurrentPage.
            set
            {
                if (_currentPageIndex != value)
                {
                    _currentPageIndex = value;
                    Notify(nameof(CurrentPageIndex));
                }
            }
        }

        /// <summary>
        /// Helper property to check, if current page is last page.
        /// </summary>
        public bool IsOnLastPage
        {
            get
            {
                // With three pages this is true only when the index is 2.
                return CurrentPageIndex == (Pages.Count - 1);
            }
        }

        /// <summary>
        /// Should Help Button for the Dialog be enabled?
        /// </summary>
        public bool IsHelpEnabled
        {
            get => _isHelpEnabled;
            set 
            {
                SetProperty(ref _isHelpEnabled, value);
                OnPropertyChanged(nameof(IsHelpEnabled));
            }
        }

        #endregion

        #region [ --- Commands --- ]

        public RelayCommand<object>? CancelCmd { get; private set; }

        public RelayCommand<object>? MoveBackCmd { get; private set; }

        public RelayCommand<object>? MoveNextCmd { get; private set; }

        /// <inheritdoc />
        public override RelayCommand<object>? HelpCmd { get; set; }

        /// <summary>
        ///     Setup all Commands of this VM
        /// </summary>
        private void SetUpCmd()

        {
            // All four commands can always execute; the navigation guards live inside the execute
            // methods instead.
            CancelCmd = new RelayCommand<object>(OnCancelCmd, CanCancelCmd);
            MoveBackCmd = new RelayCommand<object>(OnMoveBackCmd, CanMoveBack);
            MoveNextCmd = new RelayCommand<object>(OnMoveNextCmd, CanMoveNext);
            HelpCmd = new RelayCommand<object>(OnHelpCmdExecute, CanHelpCmdExecute);
        }

        #region [ --- On / Can --- ]

        /// <summary>
        /// `On` Execute Method for <see cref="CancelCmd"/>
        /// </summary>
        /// <param name="a"></param>
        private void OnCancelCmd(object? a)
        {
            // Clearing Settings means the caller finds no settings after a cancel, and this path
            // writes nothing to the settings file.
            Settings = null;

            // Send Dialog Result to parent window
            DialogResult = System.Windows.Forms.DialogResult.Cancel;

            // Close Window
            Window.Close();
        }

        /// <summary>
        ///  `Can` Execute Method for <see cref="CancelCmd"/>
        /// </summary>
        /// <returns></returns>
        private bool CanCancelCmd(object? a)
        {
            return true;
        }

        /// <summary>
        /// `On` Execute Method for <see cref="MoveNextCmd"/>
        /// </summary>
        /// <param name="a"></param>
        private void OnMoveNextCmd(object? a)
        {
            // A page that fails its own IsValid blocks both moving forward and finishing.
            if (CurrentPage is null || !CurrentPage.IsValid())
                return;

            // With three pages, next from index 0 or 1 moves to 1 or 2; at index 2 the else branch
            // finishes the dialog.
            if (CurrentPageIndex < (Pages.Count - 1))
            {
                // Exact type check. Elements are gathered every time the define page is left,
                // which clears and refills ElementsColl. Choices made on the selection page are
                // therefore rebuilt whenever the user goes back to the define page and forward
                // again.
                if (typeof(DefineExportRegDisVM) == CurrentPage.GetType())
                {
                    GetElementsFromDrawing();
                }

                CurrentPage = Pages[CurrentPageIndex + 1];
            }
            else
            {
                // Settings are saved only on a successful finish, before the dialog result is set
                // and the window closed.
                _ioSrv.Write(Settings, _settingsFile);
                // Send Dialog Result to parent window
                DialogResult = System.Windows.Forms.DialogResult.OK;

                // Close Window
                Window.Close();
            }
        }

        /// <summary>
        ///  `Can` Execute Method for <see cref="MoveNextCmd"/>
        /// </summary>
        /// <returns></returns>
        public bool CanMoveNext(object o)
        {
            return true;
        }

        /// <summary>
        ///  `Can` Execute Method for <see cref="MoveBackCmd"/>
        /// </summary>
        /// <returns></returns>
        public bool CanMoveBack(object o)
        {
            return true;
        }

        /// <summary>
        /// `On` Execute Method for <see cref="MoveBackCmd"/>
        /// </summary>
        /// <param name="a"></param>
        private void OnMoveBackCmd(object? a)
        {
            // Does nothing on the first page, so the index never goes below 0.
            if (0 < CurrentPageIndex)
                CurrentPage = Pages[CurrentPageIndex - 1];
        }


        /// <summary>
        /// `On` Execute Method for <see cref="HelpCmd"/>
        /// </summary>
        /// <param name="a"></param>
        private void OnHelpCmdExecute(object? a)
        {
            // Any failure while loading or showing the help file is logged and shown as a warning
            // instead of escaping the command.
            try
            {
                HelpCmdVM helpcmd = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile(SD.HELP_CMD_RTF_DEFAULT_FILE));
                helpcmd.Title = SD.DIALOG_TITLE_PREFIX + GetDialogTitle();
                _plSrv.ShowHelpCmd(helpcmd);
            }
            catch (Exception ex)
            {
                _logSrv.Err($"{ex.Message}, \n");
                _dlgSrv.ShowWrn(
                        $"{GetDialogTitle()} " + SD.HELP_CMD_MSG_ERROR_HEADER,
                        $"{ex.Message ?? ""}");
            }
        }

        /// <summary>
        ///  `Can` Execute Method for <see cref="HelpCmd"/>
        /// </summary>
        /// <returns></returns>
        private bool CanHelpCmdExecute(object? a)
        {
            return true;
        }

        #endregion


        #endregion

        /// <summary>
        /// Builds the pages in wizard order: define, select, output. Each page gets this VM and the
        /// shared Settings. The define page becomes current before the list exists, and the field
        /// is set directly, so no Pages notification is raised.
        /// </summary>
        private void InitPages()
        {
            List<BaseExportRegDisVM> pageCollection = [];
            DefineExportRegDisVM pageDefine = new DefineExportRegDisVM(this, Settings);
            CurrentPage = pageDefine;
            pageCollection.Add(pageDefine);

            SelectExportRegDisVM pageSelelection = new SelectExportRegDisVM(this, Settings);
            pageCollection.Add(pageSelelection);

            OutputExportRegDisVM pageOutput = new OutputExportRegDisVM(this, Settings);
            pageCollection.Add(pageOutput);

            _pages = new ObservableCollection<BaseExportRegDisVM>(pageCollection);
        }

        private void GetElementsFromDrawing()
        {
            ObjectId[]? arrObjectId = null;

            // Cleared first so that repeated visits replace the list instead of appending to it.
            Settings.ElementsColl.Clear();

            // DxfCode.Start filters on entity type names, and the comma list matches any of them:
            // blocks, points, COGO points, POLYLINE (old-style 2D and 3D), lightweight polylines
            // and feature lines.
            SelectionFilter filter = new SelectionFilter([
                new TypedValue((int)DxfCode.Start, "INSERT,POINT,AECC_COGO_POINT,POLYLINE,LWPOLYLINE,AECC_FEATURE_LINE")
                ]);

            PromptSelectionResult r = Application.DocumentManager.MdiActiveDocument.Editor
                .SelectAll(filter);
            // When nothing matches or the selection fails, the ids stay null and the loop below
            // runs over an empty array.
            if (r.Status == PromptStatus.OK)
            {
                arrObjectId = r.Value.GetObjectIds();
            }

            // hasStartedT tells whether this call opened the transaction; the transaction is
            // committed only in that case, leaving an outer transaction to its owner.
            using (Transaction? tx = _c3dSrv.StartTransaction(out bool hasStartedT))
            {
                foreach (ObjectId obj in arrObjectId ?? Array.Empty<ObjectId>())
                {
                    // Read access is enough because the entities are only inspected.
                    DBObject? objFound = tx.GetObject(obj,
                        OpenMode.ForRead);

                    SelectedElementItemM? item;
                    ExportRegDisItemHelper(out item, objFound);
                    if (item is not null)
                        Settings.ElementsColl.Add(item);
                }

                if (hasStartedT) tx.Commit();
            }
        }

        /// <summary>
        /// Maps one database object to a row item by exact runtime type, so subclasses of these
        /// types fall through. Each branch also needs its type option checked in Settings.
        /// Unmatched or unchecked objects leave item null, and the caller skips them.
        /// </summary>
        private void ExportRegDisItemHelper(
            out SelectedElementItemM? item, 
            DBObject? dbObj)
        {
            Type type = dbObj.GetType();
            item = null;

            // A block reference takes the block name as Name and its insertion Z as both minimum
            // and maximum elevation. Block references and points get an empty OutputType.
            if (type == typeof(BlockReference) && Settings.IsOptChecked(SD.BLOCKREF))
            {
                var br = (dbObj as BlockReference);
                if (br == null) return;

                item = new SelectedElementItemM
                {
                    Name = br.Name,
                    Layer = br.Layer,
                    MinElevation = br.Position.Z,
                    MaxElevation = br.Position.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.BLOCKREF,
                    OutputType = "",
                };
                return;
            }

            if (type == typeof(DBPoint) && Settings.IsOptChecked(SD.POINT3D))
            {
                var dbPoint = (dbObj as DBPoint);
                if (dbPoint == null) return;

                // A point has no name of its own, so the text of its ObjectId is used as Name; the
                // same applies to the COGO point and polyline items below.
                item = new SelectedElementItemM
                {
                    Name = dbObj.Id.ToString(),
                    Layer = dbPoint.Layer,
                    MinElevation = dbPoint.Position.Z,
                    MaxElevation = dbPoint.Position.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.POINT3D,
                    OutputType = "",
                };
                return;
            }

            if (type == typeof(CogoPoint) && Settings.IsOptChecked(SD.COGOPOINT))
            {
                var cPoint = (dbObj as CogoPoint);
                if (cPoint == null) return;

                item = new SelectedElementItemM
                {
                    Name = dbObj.Id.ToString(),
                    Layer = cPoint.Layer,
                    MinElevation = cPoint.Location.Z,
                    MaxElevation = cPoint.Location.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.COGOPOINT,
                    OutputType = ""
                };
                return;
            }

            // Line-like types take their minimum and maximum elevation from the Z values of their
            // bounding extents. For example, a 3D polyline with vertices at Z 10, 12.5 and 15
            // yields 10 and 15. These items start with ALL_EXPORTTYPE as their OutputType.
            if (type == typeof(Polyline3d) && Settings.IsOptChecked(SD.POLYLINE3D))
            {
                var pLine3d = (dbObj as Polyline3d);
                if (pLine3d == null) return;

                item = new SelectedElementItemM
                {
                    Name = dbObj.Id.ToString(),
                    Layer = pLine3d.Layer,
                    MinElevation = pLine3d.GeometricExtents.MinPoint.Z,
                    MaxElevation = pLine3d.GeometricExtents.MaxPoint.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.POLYLINE3D,
                    OutputType = SD.ALL_EXPORTTYPE
                };
                return;
            }

            if (type == typeof(Polyline2d) && Settings.IsOptChecked(SD.POLYLINE2D))
            {
                var pLine2d = (dbObj as Polyline2d);
                if (pLine2d == null) return;

                item = new SelectedElementItemM
                {
                    Name = dbObj.Id.ToString(),
                    Layer = pLine2d.Layer,
                    MinElevation = pLine2d.GeometricExtents.MinPoint.Z,
                    MaxElevation = pLine2d.GeometricExtents.MaxPoint.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.POLYLINE2D,
                    OutputType = SD.ALL_EXPORTTYPE
                };
                return;
            }

            if (type == typeof(Polyline) && Settings.IsOptChecked(SD.POLYLINE))
            {
                var pLine = (dbObj as Polyline);
                if (pLine == null) return;

                item = new SelectedElementItemM
                {
                    Name = dbObj.Id.ToString(),
                    Layer = pLine.Layer,
                    MinElevation = pLine.GeometricExtents.MinPoint.Z,
                    MaxElevation = pLine.GeometricExtents.MaxPoint.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.POLYLINE2D,
                    OutputType = SD.ALL_EXPORTTYPE
                };
                return;
            }

            if (type == typeof(FeatureLine) && Settings.IsOptChecked(SD.FEATURELINE))
            {
                var fLine = (dbObj as FeatureLine);
                if (fLine == null) return;

                // A feature line's name is its style name and display name joined by an
                // underscore.
                item = new SelectedElementItemM
                {
                    Name = $"{fLine.StyleName}_{fLine.DisplayName}",
                    Layer = fLine.Layer,
                    MinElevation = fLine.GeometricExtents.MinPoint.Z,
                    MaxElevation = fLine.GeometricExtents.MaxPoint.Z,
                    IsInUse = true,
                    AcadId = dbObj.Id,
                    ElementType = SD.FEATURELINE,
                    OutputType = SD.ALL_EXPORTTYPE
                };
                return;
            }
        }

        /// <summary>
        /// persist <see cref="ExportRegDisSettingsM"/>
        /// </summary>
        public void WriteSettings()
        {
            // Writes the same file the constructor reads, and can be called at any time, apart
            // from the finish step.
            _ioSrv.Write(Settings, _settingsFile);
        }

        /// <inheritdoc />
        public override string GetDialogTitle() => $"{Title} - {Version}";

    }
}
