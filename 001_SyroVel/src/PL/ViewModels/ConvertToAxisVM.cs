/*
 * Drives the Convert To Axis dialog, which turns selected polylines in the active Civil 3D drawing
 * into alignments named "Axis-N". The constructor builds the commands, loads the dialog
 * collections and then reads or creates the settings file. Execute writes that file back on every
 * run. Polylines come either from a manual pick, which closes the dialog, keeps the ids in a field
 * and reopens it, or at execute time from a select-all on the chosen layer or a prompt. Execute
 * then lists existing alignment names so each new alignment takes the lowest free number.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Core.MVVM;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.Models.ConvertAxis;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// The services (_c3dSrv, _ioSrv, _plSrv, _logSrv, _dlgSrv) and Window, WindowTitle and
    /// DialogResult are not declared here, so they come from BaseDialogVM.
    /// </summary>
    public class ConvertToAxisVM : BaseDialogVM, ICommandInfo
    {
        # region Public Properties

        /// <summary>
        /// Each setter stores the value through SetProperty and then raises PropertyChanged for the
        /// same property a second time.
        /// </summary>
        public string Title
        {
            get => _title;
            set { SetProperty(ref _title, value); OnPropertyChanged(nameof(Title)); }
        }
        public Version? Version
        {
            get => _version;
            set { SetProperty(ref _version, value); OnPropertyChanged(nameof(Version)); }
        }
        public double Height
        {
            get => _height;
            set { SetProperty(ref _height, value); OnPropertyChanged(nameof(Height)); }
        }
        public double Width
        {
            get => _width;
            set { SetProperty(ref _width, value); OnPropertyChanged(nameof(Width)); }
        }
        public double MinHeight
        {
            get => _minHeight;
            set { SetProperty(ref _minHeight, value); OnPropertyChanged(nameof(MinHeight)); }
        }
        public double MinWidth
        {
            get => _minWidth;
            set { SetProperty(ref _minWidth, value); OnPropertyChanged(nameof(MinWidth)); }
        }

        public ConvertToAxisCollectionsM Collections
        {
            get => _collections;
            set { SetProperty(ref _collections, value); OnPropertyChanged(nameof(Collections)); }
        }
        public ConvertToAxisSettingsM Settings
        {
            get => _settings;
            set { SetProperty(ref _settings, value); OnPropertyChanged(nameof(Settings)); }
        }
        public bool IsHelpEnabled
        {
            get => _isHelpEnabled;
            set { SetProperty(ref _isHelpEnabled, value); OnPropertyChanged(nameof(IsHelpEnabled)); }
        }

        # endregion

        #region Private Constants

        private const string OP_TITLE = " - Convert To Axis";
        private const string OP_SETTINGS_FILENAME = "ConvertToAxisSettings.data";

        #endregion Private Constants

        #region Private Fields

        private string _title = SD.APP_NAME + OP_TITLE;
        private Version? _version = new Version(2, 0, 0, 0);
        /// <summary>
        /// The starting window size equals the minimum size, 380 high by 400 wide.
        /// </summary>
        private double _height = 380;
        private double _width = 400;
        private double _minHeight = 380;
        private double _minWidth = 400;

        private readonly string settingsFilePath;
        /// <summary>
        /// Polyline ids to convert. The field stays null until a selection succeeds, and a null
        /// value at execute makes execute run its own selection.
        /// </summary>
        private ObjectId[]? plines = null;
        private ConvertToAxisCollectionsM _collections;
        private ConvertToAxisSettingsM _settings;
        private bool _isHelpEnabled;
        # endregion Private Fields

        #region Constructors

        public ConvertToAxisVM()
        {
            setCommands();
            settingsFilePath = Path.Combine(AppPath.AppDataC3DILDir, OP_SETTINGS_FILENAME) ?? "";

            WindowTitle = GetDialogTitle();
            // Collections must be loaded before setSettings, because the default settings are
            // built from them when no settings file exists yet.
            _collections = _c3dSrv.GetConvertToAxisData();
            setSettings();

            IsHelpEnabled = false;
        }

        #endregion Constructors

        #region Private Methods

        private void setSettings()
        {
            var settingsPath = settingsFilePath;

            // A settings file on disk always takes precedence over the defaults.
            if(new FileInfo(settingsPath).Exists == true)
            {
                Settings = _ioSrv.Read<ConvertToAxisSettingsM>(settingsPath);
                return;
            }

            // This writes straight to the field, so no change notification is raised. The defaults
            // are then saved, so the next dialog reads them from disk.
            _settings = ConvertToAxisSettingsM.GetDefaults(Collections);
            _ioSrv.Write<ConvertToAxisSettingsM>(Settings, settingsPath);
        }

        #endregion Private Methods

        #region TopCmds

        public RelayCommand<object>? ManualSelectCmd { get; private set; }
        public RelayCommand<object>? ExecuteCmd { get; private set; }

        public RelayCommand<object>? CancelCmd { get; private set; }

        public override RelayCommand<object>? HelpCmd { get; set; }
        public override RelayCommand<object>? UrlOpenCmd { get; set; }

        #endregion

        #region Private Methods

        private void setCommands()
        {
            ManualSelectCmd = new RelayCommand<object>(_manualSelectCmd, ManualSelectCmdCanExecute);
            ExecuteCmd = new RelayCommand<object>(_executeCmd, ExecuteCmdCanExecute);
            CancelCmd = new RelayCommand<object>(_cancelCmd, CancelCmdCanExecute);
            HelpCmd = new RelayCommand<object>(_helpCmd, HelpCmdCanExecute);
            UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
        }
        /// <summary>
        /// The window is closed first so the user can pick objects in the drawing. The same view
        /// model is then shown again with plines kept, so execute skips its own selection.
        /// </summary>
        private void _manualSelectCmd(object? a)
        {
            ((System.Windows.Window)Window).Close();

            plines = selectPolyLines("Select Polylines to Move", "*POLYLINE", "*");
            // Marking the run as manual means that a later selectLinesMovePoints would prompt for
            // polylines instead of selecting them by layer.
            Settings.IsByLayer = false;
            Settings.IsManually = true;
            _plSrv.ShowConvertAxis(this);
        }
        private bool ManualSelectCmdCanExecute(object? arg)
        {

            return true;
        }
        /// <summary>
        /// Errors from selection or conversion are swallowed, so the settings are saved and the
        /// dialog closes with OK either way.
        /// </summary>
        private void _executeCmd(object? a)
        {

            try
            {
                if (plines == null)
                {
                    selectLinesMovePoints();
                }
                convertToAxis();
            }
            catch (Exception)
            {
            }

            _ioSrv.Write<ConvertToAxisSettingsM>(Settings, settingsFilePath);

            DialogResult = System.Windows.Forms.DialogResult.OK;
            ((System.Windows.Window)Window).Close();
        }

        private void convertToAxis()
        {
            try
            {
                int i = 1;

                // The out flag tells whether this method owns the transaction. Only then is it
                // committed below, but it is disposed in every case.
                Transaction tr = _c3dSrv.GetTransaction(out var isHostTransaction, false);
                try
                {
                    BlockTable? bt = tr.GetObject(_c3dSrv.GetActiveDocBlockTableId(), OpenMode.ForRead) as BlockTable;
                    // The block table record stays open for write while the alignments are
                    // created.
                    using (_c3dSrv.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                    {

                        List<string> alst = new List<string>();
                        // Existing alignment names are gathered first so that the new names avoid
                        // them.
                        ListAlignments(ref alst);

                        CivilDocument civilDoc = CivilApplication.ActiveDocument;
                        // Every new alignment uses the style and the label set from the drawing's
                        // current alignment settings.
                        Autodesk.Civil.Settings.SettingsAlignment SAla = civilDoc.Settings.GetSettings<Autodesk.Civil.Settings.SettingsAlignment>();
                        string style = SAla.StyleSettings.AlignmentStyle.Value;
                        string labelset = SAla.StyleSettings.AlignmentLabelSet.Value;

                        for (var n = 0; n < plines.Length; n++)
                        {

                            // This loop skips numbers that are already taken. With Axis-1 and
                            // Axis-3 present, the first polyline gets Axis-2 and the second, after
                            // skipping 3, gets Axis-4.
                            while (alst.Contains("Axis-" + i.ToString()))
                                i++;

                            var id = plines[n];

                            PolylineOptions options;
                            options = new PolylineOptions();
                            options.AddCurvesBetweenTangents = Settings.IsAddCurvesBetweenTangents;
                            options.EraseExistingEntities = Settings.IsEraseOriginalPolylines;
                            options.PlineId = id;

                            try
                            {

                                // A failed creation throws into the empty catch below and leaves i
                                // unchanged, so the next polyline tries the same name.
                                Alignment.Create(civilDoc, options, "Axis-" + i.ToString(), "", "_No Site", style, labelset);
                                // Recording the new name keeps later polylines from reusing it,
                                // because the list was built before the loop began.
                                alst.Add("Axis-" + i.ToString());
                                i++;

                            }
                            catch (System.Exception) { }
                        }
                    }
                    if (isHostTransaction)
                        tr.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Appends the name of every alignment in the active document to the caller's list. Errors
        /// are swallowed, which keeps whatever names were added before the failure.
        /// </summary>
        public void ListAlignments(ref List<string> alst)
        {
            ObjectId acObjId = ObjectId.Null;
            try
            {
                // ObjectId.GetObject below opens each alignment through the database's top
                // transaction, whichever transaction that is at the time.
                Transaction tr = _c3dSrv.StartTransaction(out var isHostTransaction, false);
                try
                {
                    CivilDocument civilDoc = CivilApplication.ActiveDocument;
                    for (int i = 0; i < civilDoc.GetAlignmentIds().Count; i++)
                    {
                        acObjId = civilDoc.GetAlignmentIds()[i];
                        // Null ids and objects that are not alignments are skipped instead of
                        // being added.
                        if (acObjId != ObjectId.Null)
                        {
                            Alignment? alignment = acObjId.GetObject(OpenMode.ForRead) as Alignment;
                            if (alignment != null)
                                alst.Add(alignment.Name);
                        }
                    }

                    // Nothing is changed here, so a transaction this method owns is aborted rather
                    // than committed.
                    if (isHostTransaction)
                        tr.Abort();
                }
                finally
                {
                    // convertToAxis's transaction, handed back here, is left for it to end.
                    if (isHostTransaction)
                        tr?.Dispose();
                }

            }
            catch (System.Exception)
            {
            }
        }

        private void selectLinesMovePoints()
        {
            try
            {
                // By-layer mode selects every polyline on the chosen layer without prompting.
                // Manual mode asks the user to pick polylines on any layer.
                if (Settings.IsManually == false)
                {
                    if (Settings.SelectedLayer == null)
                    {
                        // When no layer was chosen, layer "0" is stored in Settings, and execute
                        // then saves it with the other settings.
                        Settings.SelectedLayer = new LayerM("0");
                    }
                    plines = selectPolyLines("Select Polylines", "*POLYLINE", Settings.SelectedLayer.Name);
                }
                else
                    plines = selectPolyLines("Manually select Polylines", "*POLYLINE", "*");
            }
            catch (Exception ex)
            {
                // Any error is only logged, and execute goes on to convertToAxis.
                _logSrv.Err("Error :" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the ids of the selected objects, or null when the selection does not end with OK
        /// or anything throws.
        /// </summary>
        private ObjectId[]? selectPolyLines(string msg, string objName = "*", string layName = "*")
        {
            try
            {
                // The filter matches the entity type by wildcard and restricts the layer. The
                // manual path passes "*", so polylines on any layer are accepted there.
                SelectionFilter f = new SelectionFilter(new TypedValue[]
                {
                  new TypedValue((int)DxfCode.Start, objName),
                  new TypedValue((int)DxfCode.LayerName, layName)
                });

                PromptSelectionOptions options = new PromptSelectionOptions();
                options.MessageForAdding = msg;
                options.AllowDuplicates = true;

                var Editor = Application.DocumentManager.MdiActiveDocument.Editor;
                PromptSelectionResult res;
                // The message also chooses the mode. Only "Select Polylines", compared ignoring
                // case, selects all matching objects without prompting. "Select Polylines to Move"
                // and "Manually select Polylines" both prompt the user.
                if (string.Compare(msg, "Select Polylines", true) == 0)
                {
                    res = Editor.SelectAll(f);
                }
                else
                {
                    res = Editor.GetSelection(options, f);
                }
                if (res.Status == PromptStatus.OK)
                {
                    return res.Value.GetObjectIds();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private bool ExecuteCmdCanExecute(object? arg)
        {
            return true;
        }

        /// <summary>
        /// Closes with Cancel without writing the settings, so changes made in the dialog are not
        /// saved on this path.
        /// </summary>
        private void _cancelCmd(object? a)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            ((System.Windows.Window)Window).Close();
        }
        private bool CancelCmdCanExecute(object? arg)
        {

            return true;
        }



        private void _helpCmd(object? a)
        {
            try
            {
                // Loads the help text from "HelpConvertAxis.rtf" and gives the help window a title
                // based on this dialog's title.
                HelpCmdVM helpCmdVM = new(_ioSrv.GetHelpCmdRtfFile("HelpConvertAxis.rtf"))
                {
                    Title = "Help - " + GetDialogTitle()
                };
                _plSrv.ShowHelpCmd(helpCmdVM);
            }
            catch (Exception ex)
            {
                // A help failure is logged and shown as a warning, and the dialog stays open.
                _logSrv.Err(ex.Message + "\n");
                _dlgSrv.ShowWrn(GetDialogTitle() + " has an issue", ex.Message ?? "");
            }
        }
        private bool HelpCmdCanExecute(object? arg)
        {

            return true;
        }
        #endregion Private Methods

        /// <summary>
        /// Saves to the same file that the constructor reads and that execute writes.
        /// </summary>
        public void WriteSettings()
        {
            _ioSrv.Write<ConvertToAxisSettingsM>(Settings, settingsFilePath);
        }

        public override string GetDialogTitle() => $"{Title} [{Version}]";



    }
}
