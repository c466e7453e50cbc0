/*
 * Runs the points-by-AOE dialog command. Execute checks the licence, creates a PointsByAOEVM and
 * lets IPLSrv display it. It persists the view model's settings only when the dialog reports true.
 * Failures are logged with the MSG.DPROCESS_FIELD prefix and shown in an error dialog titled from
 * SD, and settings are still saved if the view model was created. Close, cancel and confirm
 * helpers share the pointsByAOEVM field, and the finally block always tries to close its window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.Models.PointsByAOE;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System.IO;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Command to create points by AOE.
    /// </summary>
    public class PointsByAOECMD : IC3DCMD
    {
        private const string commandGreeting = "LorriTo Civil3DIL points by aoe, version: {0}";
        private const string commandName = "ELLERIA_PointsByAOE";
        private const string commandSuccessEnd = "The points by aoecommand was successfully completed";
        private const string commandFailureEnd = "Failed to operate the points by aoe command.";
        private const string cmdStart = "Start of command: ";
        private const string cmdEnd = "End of command: ";
        private const string cancelCommandFailure = "Cancel Command failure";

        /// <summary>
        /// Version of the command.
        /// </summary>
        public Version Version { get => version; set => version = value; }

        #region Service providers
        private readonly ILogService logService =
            App.GetService<ILogService>();

        private readonly IDataIOService dataIOService =
            App.GetService<IDataIOService>();

        private readonly IPLSrv plSrv =
            App.GetService<IPLSrv>();

        private readonly ILicService licService =
            App.GetService<ILicService>();

        private readonly IDialogService dialogService =
            App.GetService<IDialogService>(); 
        #endregion

        Version version = new Version(2024, 1, 1);

        /// <summary>
        /// Shared by Execute and the helpers. It is replaced on each run and stays null if the
        /// licence check fails before the first creation.
        /// </summary>
        PointsByAOEVM? pointsByAOEVM;

        /// <summary>
        /// Settings target built once per command object. Path.Combine throws if AppDataC3DILDir or
        /// an MSG part is null.
        /// </summary>
        private readonly string settingsFilePath =
            System.IO.Path.Combine(
                AppPath.AppDataC3DILDir!, MSG.KDataFiles, MSG.KPLCommandsSettingsDir, MSG.KPointsByAOEFile) ?? "";

        private readonly Autodesk.AutoCAD.EditorInput.Editor editor =
            Application
            .DocumentManager
            .MdiActiveDocument
            .Editor;

        private string? dialogTitle;

        public PointsByAOECMD()
        {
            // Writes to the editor captured from the document active at construction, so the
            // greeting goes to that document's command line.
            editor.WriteMessage(string.Format(commandGreeting, Version) + MSG.PTC);
            dialogTitle = SD.APP_NAME + SD.KSpacePointsByAOE;
        }

        [CommandMethod(commandName)]
        public void Execute()
        {
            try
            {
                if (!licService.CheckLic())
                    return;

                logService.Inf(cmdStart + string.Format(commandGreeting, Version) + MSG.PTC);

                pointsByAOEVM =new PointsByAOEVM();

                // True leads to saving settings and a success message. False ends quietly apart
                // from the end log line.
                if (plSrv.ShowPointsByAOE(pointsByAOEVM))
                {
                    pointsByAOEVM.WriteSettings();
                    editor.WriteMessage(commandSuccessEnd);
                }

                logService.Inf(cmdEnd + string.Format(commandGreeting, Version) + MSG.PTC);
            }
            catch (System.Exception ex)
            {
                // Saves whatever settings the dialog holds even on failure. The null check covers
                // exceptions raised before the view model exists.
                pointsByAOEVM?.WriteSettings();
                logService.Err(MSG.DPROCESS_FIELD + ex.Message + MSG.PTC);
                dialogService.ShowErr(dialogTitle!, commandFailureEnd);
                editor.WriteMessage(cancelCommandFailure);
            }
            finally
            {
                ClosePointsByAOEView();
            }
        }

        private bool CancelPointsByAOECanExecute(object arg)
        {
            return true;
        }

        private void CancelPointsByAOEExecute(object obj)
        {
            try
            {
                ClosePointsByAOEView();
            }
            catch (System.Exception ex)
            {
                logService.Err(
                    pointsByAOEVM!.GetDialogTitle() +
                    MSG.SPACE_STR +
                    ex.Message + MSG.PTC);
            }
        }


        private bool ConfirmPointsByAOECanExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// Confirm path: validation first, then the settings file write, then the window close. If
        /// the write throws, the window is left open and the cancel line is echoed.
        /// </summary>
        private void ConfirmPointsByAOEExecute(object obj)
        {
            try
            {
                if (!ValidateInput())
                    return;

                dataIOService.Write(pointsByAOEVM!.Settings!, settingsFilePath);
                
                ClosePointsByAOEView();
            }
            catch (System.Exception ex)
            {
                logService.Err(
                    MSG.DPROCESS_FIELD +
                    ex.Message + MSG.PTC);
                editor.WriteMessage(cancelCommandFailure);
            }
        }
        private bool ValidateInput()
        {
            return true;
        }

        private void ClosePointsByAOEView()
        {
            // Guards both the view model and its Window, since neither exists before the dialog
            // has been shown.
            if (pointsByAOEVM != null && pointsByAOEVM.Window != null)
                pointsByAOEVM.Window.Close();
        }
    }
}
