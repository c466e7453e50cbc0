/*
 * Runs a dialog in which the user picks a paper-space viewport and a coordinate grid is drawn for
 * it using options kept on disk. The constructor wires the commands, builds the settings file path
 * under the app data folder, and then loads or creates the settings that the dialog binds to.
 * Execute runs the pick-and-draw step, saves the current Settings back to the same file and closes
 * with OK; Cancel closes with Cancel; Help opens a help dialog. The drawing step reads interval
 * and text size through GetRealVal, passes them with the option flags to ViewPortCoordsFrameM, and
 * runs inside a transaction obtained from _c3dSrv.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.ViewGridAnnot;
using SyroVel.PL.Services;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using ICommand = System.Windows.Input.ICommand;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DataTable = System.Data.DataTable;

namespace SyroVel.PL.ViewModels {
    #region === ViewModel ==================================================================
    public class ViewGridAnnotVM : BaseDialogVM, ICommandInfo
    {
        #region --- Fields, Propertiess -------------------------------------------------------

        // the title of the dialog gotten from a call to method GetDialogTitle()
        const string CS_TITLE_APPENDAGE = @" - View Grid Annotation";
        /// <summary>
        /// Joined with AppPath.AppDataC3DILDir in the constructor; reading and writing both use
        /// that one path, so changing the name leaves earlier saved settings unread and defaults
        /// get written again.
        /// </summary>
        const string CS_SETTINGS_FILE_NAME = @"ViewGridAnnotSettings.data"; 
        /// <summary>
        /// Shown by Editor.GetEntity; the leading CR LF puts the prompt on a new command-line row.
        /// </summary>
        const string CS_RTF_USERPROMPT_TO_PICK_PAPERSPACE_VIEWPORT =
"\r\nSelect Paper Sapace Viewport";

        // where settings are stored
        readonly string _settingsPath;

        // the dialog's settings
        ViewGridAnnotSettingsM _settings;

        // the help flag, if false, the helpCmd btn is disabled
        bool _isHelpEnabled;

        /// <summary>
        /// Starting title; GetDialogTitle appends the Version to whatever this holds.
        /// </summary>
        string _title = SD.APP_NAME + CS_TITLE_APPENDAGE;
        /// <summary>
        /// Only a default; the constructor overwrites it with the version passed in before the
        /// window title is built.
        /// </summary>
        Version _version = new Version(2, 0, 0, 0);
        double _height = 420d;
        double _width = 350d;
        double _minHeight = 420d;
        double _minWidth = 350d;


        /// <summary>
        /// Each setter below stores through SetProperty and then raises PropertyChanged again by
        /// name.
        /// </summary>
        public string Title { get => _title; set 
            {
                SetProperty(ref _title, value, nameof(Title));
                OnPropertyChanged(nameof(Title));
            }
        }
        /// <summary>
        /// Declared with new so that this class's own version field, not the base member, is what
        /// bindings and GetDialogTitle see.
        /// </summary>
        public new Version Version { get => _version; set
            {
                SetProperty(ref _version, value, nameof(Version));
                OnPropertyChanged(nameof(Version));
            }
        }
        public double Height { get => _height; set 
            {
                SetProperty(ref _height, value, nameof(Height));
                OnPropertyChanged(nameof(Height));
            }
        }
        public double Width { get => _width; set
            {
                SetProperty(ref _width, value, nameof(Width));
                OnPropertyChanged(nameof(Width));
            }
        }
        public double MinHeight { get => _minHeight; set
            {
                SetProperty(ref _minHeight, value, nameof(MinHeight));
                OnPropertyChanged(nameof(MinHeight));
            }
        }
        public double MinWidth { get => _minWidth; set
            {
                SetProperty(ref _minWidth, value, nameof(MinWidth));
                OnPropertyChanged(nameof(MinWidth));
            }
        }
        public ViewGridAnnotSettingsM Settings { get => _settings; set
            {
                SetProperty(ref _settings, value, nameof(Settings));
                OnPropertyChanged(nameof(Settings));
            }
        }

        public bool IsHelpEnabled { get => _isHelpEnabled; set
            {
                SetProperty(ref _isHelpEnabled, value, nameof(IsHelpEnabled));
                OnPropertyChanged(nameof(IsHelpEnabled));
            } 
        }
        
        // -------- ICommand's implemented ------

        public RelayCommand<object>? ExecuteCmd { get; private set; }
        public RelayCommand<object>? CancelCmd { get; private set; }

        #endregion


        #region --- Construction --------------------------------------------------------------

        /// <summary>
        /// Order matters: _version must be set before GetDialogTitle reads it, and _settingsPath
        /// must be assigned before _initSettings uses it.
        /// </summary>
        public ViewGridAnnotVM(Version version) : base()         // RELAY COMMAND HANDLER WIRED UP HERE <---
        {
            _version = version;
            _InitRelayCommands();   // this one wires up the RelayCommands

            _settingsPath = System.IO.Path.Combine(
                    SyroVel.Utils.AppPath.AppDataC3DILDir,
                    ViewGridAnnotVM.CS_SETTINGS_FILE_NAME) ?? "";

            WindowTitle = GetDialogTitle();

            _initSettings();
            IsHelpEnabled = false;
        }

        /// <summary>
        /// Afterwards a settings file exists at _settingsPath: an existing one is read, otherwise
        /// defaults are created and written so the next run reads them. Any error from _ioSrv
        /// propagates out of the constructor.
        /// </summary>
        void _initSettings()
        {
            string sPath = _settingsPath;
            FileInfo fi = new FileInfo(sPath);
            if (fi.Exists)
            {
                _settings = _ioSrv.Read<ViewGridAnnotSettingsM>(sPath);
            }
            else
            {
                _settings = ViewGridAnnotSettingsM.GetDefaults();
                _ioSrv.Write<ViewGridAnnotSettingsM>(_settings, sPath);
            }
        }




        #endregion


        #region --- RelayCommand Implementations ----------------------------------------------

        /// <summary>
        /// Overridden from the base dialog; HelpCmd gets its handler in _InitRelayCommands.
        /// </summary>
        public override RelayCommand<object>? HelpCmd { get; set; }
        public override RelayCommand<object>? UrlOpenCmd { get; set; }


        void _InitRelayCommands()
        {
            // Every can-execute predicate wired here returns true unconditionally, so these
            // commands are always enabled.
            ExecuteCmd = new RelayCommand<object>(_executeCmdProcessing, _executeCheck);
            CancelCmd = new RelayCommand<object>(_cancelCmdProcessing, _cancelCmdCheck);
            HelpCmd = new RelayCommand<object>(_helpCmdProcessing, _helpCmdCheck);
        }

        /// <summary>
        /// Drawing runs first; if it throws, the settings are not written and the dialog stays open
        /// because nothing here catches the exception.
        /// </summary>
        void _executeCmdProcessing(object? obj)
        {
            // 1) have the user pick the viewport and draw the grid
            _OnClickDrawGridsInPaperSapceInPickedViewPort();

            // 2) Write the settings to new named file
            _ioSrv.Write<ViewGridAnnotSettingsM>(this.Settings, _settingsPath);

            // 3) done return
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Window.Close();
        }
        bool _executeCheck(object? obj)
        {
            return true;
        }


        void _cancelCmdProcessing(object? obj)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Window.Close();
        }
        bool _cancelCmdCheck(object? obj)
        {
            return true;
        }


        /// <summary>
        /// Errors while loading or showing help are logged and shown as a warning instead of
        /// propagating, so the dialog stays usable.
        /// </summary>
        void _helpCmdProcessing(object? obj)
        {
            try
            {
                HelpCmdVM vm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile());
                vm.Title = "Help - " + this.GetDialogTitle();
                _plSrv.ShowHelpCmd(vm);
            }
            catch (Exception ex)
            {
                _logSrv.Err(ex.Message + "\n\n");
                _dlgSrv.ShowWrn(this.GetDialogTitle() + " - Error", ex.Message ?? "");
            }
        }
        bool _helpCmdCheck(object? obj)
        {
            return true;
        }

        #endregion

        #region --- Actions     ---------------------------------------------------------------
        
        /// <summary>
        /// Interval and text size fall back to 100.0 and 2.5 only when their string form is null or
        /// empty.
        /// </summary>
        private void _OnClickDrawGridsInPaperSapceInPickedViewPort()
        {
            double dInterval, dTextSize;
            dInterval = GetRealVal(Settings.GridInterval.ToString(), 100.0);
            dTextSize = GetRealVal(Settings.TextSize.ToString(), 2.5);

            // 1) have cad user pick the View Port in PaperSpace
            Editor oEd = AcApp.DocumentManager.MdiActiveDocument.Editor;
            PromptEntityOptions peo = new PromptEntityOptions(CS_RTF_USERPROMPT_TO_PICK_PAPERSPACE_VIEWPORT);
            // The pick happens before the transaction opens; a cancelled or failed pick skips
            // drawing, but the transaction block still runs to its end.
            PromptEntityResult per = oEd.GetEntity(peo);

            using (Transaction oTx = _c3dSrv.GetTransaction_v2(out bool bAbortOnErr))
            {
                // OK to Proceed
                if (per.Status == PromptStatus.OK)
                {
                    // ... is it the right viewport object?
                    Viewport? oVp = oTx.GetObject(per.ObjectId, OpenMode.ForRead) as Viewport;
                    // Picking any other entity throws here, leaving the using block without
                    // Commit, so the transaction is disposed uncommitted and nothing is kept.
                    if (oVp == null) throw new Exception("Unexpected Object Returned; Object not a Viewport");


                    ViewPortCoordsFrameM vm = new ViewPortCoordsFrameM()
                    {
                        oVp = oVp,
                        dInterval = dInterval,
                        bDrawViewportGrid = Settings.IsDrawViewportGrid,
                        bDrawSymbols = Settings.IsGridSymbols,
                        bDrawLines = Settings.IsGridLines,
                        bAddPortPaperSpaceToModelSpace = Settings.IsAddPortPaperSpaceToModelSpace,
                        bDrawNortz = Settings.IsAddNorthArrow,
                        dTextSize = dTextSize
                    };
                    // Drawing runs while the transaction is still open, so its result is kept only
                    // if the Commit below runs.
                    vm.PaperSpaceCoordGrid();
                }

                // Commit happens only when the flag returned by GetTransaction_v2 is true;
                // otherwise disposing the using block ends the transaction without committing.
                if (bAbortOnErr) oTx.Commit();
            }


        }

        /// <summary>
        /// Process the incomong control value which may be null or an empty string, or valid string and output 
        /// the double that the string represents OR the passed in default double value whne the string is null or empty
        /// </summary>
        /// <param name="cString"></param>
        /// <param name="defaultVal"></param>
        /// <returns></returns>
        public double GetRealVal(string cString, double defaultVal)
        {
            // Example: ("12.5", 100.0) gives 12.5, while ("", 100.0) or (null, 100.0) gives 100.0.
            double _retVal = defaultVal;                // default output is the default passed in
            if(!String.IsNullOrEmpty(cString ))         // if cString is neither null nor an empty string
            {
                _retVal = Convert.ToDouble(cString);    // convert it to a double
            }
            return _retVal;
        }

        /// <summary>
        /// Writes to the same path the constructor read from, so the next dialog opens with these
        /// values.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write<ViewGridAnnotSettingsM>(this.Settings, _settingsPath);
        }


        public override string GetDialogTitle()
        {
            return $"{Title} {Version}";
        }

        #endregion
    }
    #endregion
}
