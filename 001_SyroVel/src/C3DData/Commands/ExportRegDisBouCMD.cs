/*
 * Runs an AutoCAD command that, after a license check, creates an ExportRegDisBouVM for the
 * current Version and shows it through IPLSrv, printing a cancel message when ShowExportRegDisBou
 * returns false. Unlike the reg and dis command, no commands are attached to the view model here,
 * so the export itself is left to the dialog and its view model. The finally step saves the view
 * model's settings, logs the end and closes its window on every exit, including the license-check
 * return.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using SysVer = System.Version;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class ExportRegDisBouCMD : IC3DCMD
    {
        public SysVer Version
        {
            get => _version;
            set => _version = value;
        }

        const string VersString = "LorriTo Civil3DIL Export Reg Dis And Bou, version: {0}";
        const string CmdName = "TCAD_ExportRegDisBou";
        const string SuccesfulResStr = "The export reg dis and Bou command was successfully completed";
        const string FailedCmdStr = "Failed to operate the export reg dis and Bou command.";
        const string StartCmdStr = "Start of command: ";
        const string EndCmdStr = "End of command: ";
        const string CancelFailureStr = "Cancel Command failure";

        readonly ILogService _log = App.GetService<ILogService>();
        readonly ILicService _lic = App.GetService<ILicService>();
        readonly IDialogService _diag = App.GetService<IDialogService>();
        readonly IDataIOService iOService = App.GetService<IDataIOService>();
        readonly IPLSrv _plSrv = App.GetService<IPLSrv>();

        readonly string _appDataDir = Path.Combine(AppPath.AppDataC3DILDir, @"Settings2022") ?? "";

        readonly string _dialogTitle;

        SysVer _version = new(2024, 1, 1);

        /// <summary>
        /// Bound to the document active when the instance is built; all command-line messages go
        /// there.
        /// </summary>
        readonly Editor _ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        private ExportRegDisBouVM? _erdbVM;

        public ExportRegDisBouCMD()
        {
            _ed.WriteMessage(string.Format(VersString, Version) + Environment.NewLine);

            _dialogTitle = SD.APP_NAME + " - Export Reg ,Dis and Bou data";
        }

        [CommandMethod(CmdName)]
        public void Execute()
        {
            try
            {
                if (!_lic.CheckLic())
                {
                    return;
                }

                _log.Inf(StartCmdStr + string.Format(VersString, Version) + Environment.NewLine);

                // Assigned before the dialog is shown so the finally step can save settings from
                // this view model and close its window.
                _erdbVM = new(Version);

                // The export runs from the dialog's own Execute; any other close is a cancel.
                if (!_plSrv.ShowExportRegDisBou(_erdbVM))
                {
                    _ed.WriteMessage("\r\nThe command was cancelled.");
                }

            }
            catch (Exception e)
            {
                // handle exception
                FunLogErr(e, FailedCmdStr);

                return;
            }
            finally
            {
                // Also runs after the license-check return, when _erdbVM may still be null;
                // WriteSettings and Close both allow for that.
                WriteSettings();
                _log.Inf($"End of command: {VersString} v{Version}");

                Close();
            }
        }

        #region settings and windows handle

        private void WriteSettings()
        {
            _erdbVM?.WriteSettings();
        }

        /// <summary>
        /// Logs the title and exception message, shows an error dialog titled with VersString
        /// followed by the version, and echoes the title to the command line.
        /// </summary>
        private void FunLogErr(Exception e, string title)
        {
            _log.Err(title + Environment.NewLine + e.Message);
            _diag.ShowErr($"{VersString} v{Version}", title);
            _ed.WriteMessage(title + Environment.NewLine);
        }

        private void Close()
        {
            if (_erdbVM != null && _erdbVM.Window != null)
                ((System.Windows.Window)_erdbVM.Window).Close();

        }

        #endregion
    }
}
