/*
 * Registers the road elevation command and drives its dialog. Execute checks the license, builds a
 * view model whose Execute, About and Cancel buttons call back into this class, and creates
 * RoadElevationBL, which fills the dialog from the drawing's corridors, text styles and stored
 * settings before it is shown. While the dialog is open, Execute_Click validates the user's
 * choices, saves the settings, and asks the business logic to create elevations for each selected
 * corridor. The dialog's ErrorsColl is the shared state that decides closing: while it holds
 * messages the window stays open so the user can read them and correct the input.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Services.Dialogs;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using SyroVel.PL.Models.RoadElevation;
using SyroVel.PL.Views.RoadElevation;
using C3D = Autodesk.Civil.ApplicationServices;
using Ed = Autodesk.AutoCAD.EditorInput;
using SyroVel.C3DData.BL;
using System.Windows.Forms;
using Appsvc = SyroVel.Services.ILogService;


using Exception = System.Exception;
namespace SyroVel.C3DData.Commands
{
    public class RoadElevationCMD : IC3DCMD
    {
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }
        private Version _version = new Version(2024, 7, 21);

        // fields:
        //logservices:
        private readonly Appsvc logService = App.GetService<Appsvc>();
        private readonly IDataIOService dataIO = App.GetService<IDataIOService>();
        private readonly IPLSrv plSrv = App.GetService<IPLSrv>();
        private readonly ILicService licSrv = App.GetService<ILicService>();
        private readonly IDialogService dialogSrv = App.GetService<IDialogService>();

        private const string _cmdHeader = "LorriTo Civil3DIL Road Elevation, version: {0}";
        private const string CommandName = "ELLERIA_ROADELEVATIONS";
        private const string _winTitleSuffix = " - Road Elevation";
        /// <summary>
        /// Rebuilt on each Execute; the button handlers dereference it directly, so they rely on
        /// Execute having assigned it first.
        /// </summary>
        private RoadElevationVM _roadElevDialog;
        private readonly Ed.Editor editor;
        /// <summary>
        /// Created in Execute and reused by Execute_Click, so both work on the same dialog,
        /// settings path and editor.
        /// </summary>
        private RoadElevationBL _roadElevBL;//logic operaions
        private string winTitle;
        /// <summary>
        /// Static, so all instances share it; it is handed to RoadElevationBL at construction and
        /// also used by WriteSettings.
        /// </summary>
        public static string _cmdSettingFilePath = Path.Combine(AppPath.AppDataC3DILDir, "RoadElevationSettings.data") ?? "";
        public static string _cmdSettingPointsFilePath = Path.Combine(AppPath.AppDataC3DILDir, "RoadElevationPointsData.points") ?? "";
        public RoadElevationCMD()
        {
            this.editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            this.editor.WriteMessage(string.Format("LorriTo Civil3DIL Road Elevation, version: {0}" + "\n", Version));
            this.winTitle = SD.APP_NAME + _winTitleSuffix;
        }

        [CommandMethod(CommandName)]
        public void Execute()
        {
            string messageBoxTitle = $"{SD.APP_NAME} - {_winTitleSuffix} - {Version.ToString()}";
            try
            {
                // On a failed license check a start line and the reason are logged; the finally
                // block still runs, where the null checks skip the settings write and the close.
                if (!licSrv.CheckLic())
                {
                    logService.Inf($"Start of command: {CommandName}-{Version}\n" +
                        $"a valid license not found, the command will be interrupted.\n");
                    return;
                }
                logService.Inf($"Start of command: {string.Format(_cmdHeader, Version)}" + "\n");
                // Every can-execute callback wired here returns true, so the Execute, About and
                // Cancel buttons are always enabled.
                _roadElevDialog = new RoadElevationVM()
                {
                    ExecuteCmd = new RelayCommand<object>(Execute_Click, CanSave),
                    AboutCmd = new RelayCommand<object>(AboutCmd, CanAbout),
                    CancelCmd = new RelayCommand<object?>(CancelCmd_Click, CanCancel_Click)
                };
                _roadElevDialog.Title = _winTitleSuffix;
                _roadElevDialog.Version = Version;
                _roadElevDialog.WindowTitle = messageBoxTitle;
                //relevation buisness logic(bl):
                _roadElevBL = new RoadElevationBL(_roadElevDialog, _cmdSettingFilePath, editor);

                // Corridors and text styles are read from the drawing first; the three
                // Update…ByAppSettings calls run after them in this fixed order, and all of it
                // finishes before the dialog is shown.
                _roadElevBL.GetDocCorridors();
                _roadElevBL.GetDocTextStyles();
                _roadElevBL.UpdatePointsByAppSettings();
                _roadElevBL.UpdateTextStyleByAppSettings();
                _roadElevBL.UpdateCorridorsByAppSettings();
                // Execute_Click, AboutCmd and CancelCmd_Click run while this call has the dialog
                // open.
                if (plSrv.ShowRoadElevationMain(_roadElevDialog))
                {
                    this.editor.WriteMessage("The road elevation command was successfully completed" + "\n\n");
                }

            }
            catch (Exception ex)
            {
                ErrReport(ex, "Failed to operate the road elevation command.");
            }
            finally
            {
                WriteDialogSettings();
                logService.Inf($"End of command: {string.Format(_cmdHeader, Version)}");
                // The window is closed here only when no validation messages remain; with messages
                // present it is left open.
                if (_roadElevDialog != null && _roadElevDialog.ErrorsColl.Count == 0)
                {
                    CloseRoadElevationDialog();
                }

            }
        }
        private bool CanCancel_Click(object? obj)
        {
            return true;
        }

        private void CancelCmd_Click(object? obj)
        {
            try
            {
                // DialogResult is set before closing so the cancel outcome is already in place
                // when the window closes; a failure is only logged.
                _roadElevDialog.DialogResult = DialogResult.Cancel;
                CloseRoadElevationDialog();
            }
            catch (Exception ex)
            {
                logService.Err($"{_roadElevDialog.GetDialogTitle()}-Cancel Command failure" +
                    $"\n{ex.Message}" + "\n\n");
            }
        }

        private bool CanSave(object arg)
        {
            return true;
        }

        /// <summary>
        /// A failed validation returns early, but the finally block still runs and, because
        /// ErrorsColl is non-empty, leaves the dialog open with its messages.
        /// </summary>
        private void Execute_Click(object arg)
        {
            try
            {
                if (!CheckRoadElevationInput())
                {
                    return;
                }
                // Settings are refreshed from the current corridor and text choices and written to
                // disk before any elevation is created, so an exception in the loop still leaves
                // the choices saved.
                _roadElevBL.UpdateSettingsByCurrentCorridors();
                _roadElevBL.UpdateSettingsBySelectedText();
                WriteSettings();

                // Corridors are processed one after another; an exception in one skips the
                // remaining ones and goes to the catch.
                foreach (CorridorM item in _roadElevDialog.GetSelectedCorridors())
                {
                    logService.Inf("Create road elevation for corridor");
                    _roadElevBL.CreateRoadElevation(item, false);
                }
                editor.WriteMessage("The road elevation command was successfully completed" + "\n\n");
                logService.Inf($"End of command: {string.Format(_cmdHeader, Version)}");
            }
            catch (Exception ex)
            {
                logService.Err($"{CommandName}-roadElevation failure: {ex.Message}");
                // The command line gets only a pointer to the log; the exception text goes to the
                // log alone.
                editor.WriteMessage($"road elevation command failure, view the 'C3DIL - advanced tools log file'.");
            }
            finally
            {
                // Exceptions add nothing to ErrorsColl, so after a runtime failure with valid
                // input the dialog still closes with OK.
                if (_roadElevDialog.ErrorsColl.Count == 0)
                {
                    _roadElevDialog.DialogResult = DialogResult.OK;
                    CloseRoadElevationDialog();
                }
            }
        }

        /// <summary>
        /// Clears earlier messages first so stale ones do not keep the dialog open. With no
        /// corridor selected a single message is added and the per-corridor checks are skipped;
        /// otherwise each selected corridor can add messages for missing points, missing layer, and
        /// missing alignment or, when an alignment exists, missing sample line group. Example: two
        /// selected corridors, one with no selected points and no alignment, gives two messages and
        /// returns false.
        /// </summary>
        private bool CheckRoadElevationInput()
        {
            _roadElevDialog.ErrorsColl.Clear();
            bool isCorridorSelected = _roadElevDialog.Settings.CorridorsColl.Where(x => x.IsSelected == true).Count() > 0;
            if (!isCorridorSelected)
            {
                _roadElevDialog.ErrorsColl.Add(new PL.Models.RoadElevation.ErrorM()
                { Message = "Select at least one corridor for operation." });
            }
            else
            {
                foreach (CorridorM corridorItem in _roadElevDialog.Settings.CorridorsColl.Where(x => x.IsSelected == true))
                {
                    if (corridorItem.SubAssemblyPointsColl.Where(x => x.IsSelected == true).Count() == 0)
                    {
                        _roadElevDialog.ErrorsColl.Add(new PL.Models.RoadElevation.ErrorM()
                        { Message = $"The corridor {corridorItem.Name} missing selected subassemblies points." });
                    }
                    if (corridorItem.LayerName.Length == 0)
                    {
                        _roadElevDialog.ErrorsColl.Add(new PL.Models.RoadElevation.ErrorM()
                        { Message = $"The corridor {corridorItem.Name} missing selected layer." });
                    }
                    if (corridorItem.SelectedAlignment == null)
                    {
                        _roadElevDialog.ErrorsColl.Add(new PL.Models.RoadElevation.ErrorM()
                        { Message = $"The corridor {corridorItem.Name} missing selected alignment." });
                    }
                    else if (corridorItem.SelectedAlignment.SelectedSampleLineGroupModel == null)
                    {
                        _roadElevDialog.ErrorsColl.Add(new PL.Models.RoadElevation.ErrorM()
                        { Message = $"The corridor {corridorItem.Name} missing selected sample line group." });
                    }
                }
            }
            return _roadElevDialog.ErrorsColl.Count == 0;
        }
        private void CloseRoadElevationDialog()
        {
            // Nested checks cover a dialog that was never built and one whose window was never
            // assigned.
            if (_roadElevDialog != null)
                if (_roadElevDialog.Window != null)
                    _roadElevDialog.Window.Close();
        }
        /// <summary>
        /// Write settings to file path.
        /// </summary>
        public void WriteSettings()
        {
            // A write failure is logged and swallowed, so it does not stop Execute_Click from
            // creating elevations.
            try
            {
                dataIO.WriteAll<RoadElevationSettingsM>(_roadElevDialog.Settings, _cmdSettingFilePath);
            }
            catch (Exception ex)
            {
                logService.Err($"Error on writing to file:{_cmdSettingFilePath} \nerror:{ex.Message}" + "\n");
            }
        }

        private bool CanAbout(object obj)
        {
            return true;
        }
        /// <summary>
        /// Delegates to the view model's own WriteSettings rather than the file write above;
        /// Execute's finally block calls it.
        /// </summary>
        private void WriteDialogSettings()
        {
            if (_roadElevDialog != null)
            {
                _roadElevDialog.WriteSettings();
            }
        }
        private void ErrReport(System.Exception ex, string strMsg)
        {
            // The log receives both the message and the exception text, while the error dialog and
            // the command line show only strMsg.
            logService.Err(strMsg + "\n" + ex.Message);
            dialogSrv.ShowErr(string.Format("LorriTo Civil3DIL Road Elevation, version: {0}", Version), strMsg);
            editor.WriteMessage(strMsg + "\n\n");
        }

        private void AboutCmd(object? obj)
        {
            try
            {
                // The help RTF is looked up by the command name; any failure to find or show it
                // goes to the catch.
                var vm = new HelpCmdVM(dataIO.GetHelpCmdRtfFile("ELLERIA_ROADELEVATIONS"));
                // This changes the main dialog's title, not the help window's, and the new title
                // remains after help closes.
                _roadElevDialog.WindowTitle = "Help for:" + _roadElevDialog.GetDialogTitle();

                plSrv.ShowHelpCmd(vm);
            }
            catch (Exception ex)
            {
                // A missing help file is logged and shown as a warning only; the main dialog stays
                // open.
                string msg = _roadElevDialog.GetDialogTitle() + "-cmdHelp NOT found";
                logService.Inf(msg ?? "");
                logService.Err(ex.Message ?? "");
                dialogSrv.ShowWrn(_roadElevDialog.GetDialogTitle() + "-about", "the help file NOT found" + "\n" + msg);
            }
        }
    }
}
