/*
 * Runs the rail-slope-update command in the document active at construction. Execute checks the
 * licence, logs the start, and constructs RailSlopUpdatesBL, which is where the command's work
 * happens. It then prints a success line and logs the end. Any exception is logged with the
 * MSG.EmProcessFail prefix and reported both in an error dialog, whose title comes from
 * SD.APP_NAME and SD.KSpaceRailSlopUpdates, and on the command line.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Command to update rail slopes.
    /// </summary>
    public class RailSlopUpdatesCMD : IC3DCMD
    {
        private const string commandGreeting = "LorriTo Civil3DIL Rail Slop Updates, version: {0}";
        private const string commandName = "ELLERIA_RailSlopUpdates";
        private const string commandSuccessEnd = "The command was successfully completed";
        private const string commandFailureEnd = "Failed to operate the command.";
        private const string cmdStart = "start of command: ";
        private const string cmdEnd = "End of command: ";

        /// <summary>
        /// Version of the command.
        /// </summary>
        public Version Version { get => version; set => version = value; }

        #region Service providers
        private readonly ILogService logService =
            App.GetService<ILogService>();

        private readonly ILicService licService =
            App.GetService<ILicService>();

        private readonly IDialogService dialogService =
            App.GetService<IDialogService>();

        #endregion

        Version version = new Version(2024, 1, 1);

        private readonly Autodesk.AutoCAD.EditorInput.Editor editor =
            Application
            .DocumentManager
            .MdiActiveDocument
            .Editor;
        private string? dialogTitle;

        public RailSlopUpdatesCMD()
        {
            // For an instance CommandMethod, AutoCAD builds this object per document on first use,
            // so the greeting and the dialog title are set once per document.
            editor.WriteMessage(string.Format(commandGreeting, Version) + MSG.PTC);
            dialogTitle = SD.APP_NAME + SD.KSpaceRailSlopUpdates;
        }

        [CommandMethod(commandName)]
        public void Execute()
        {
            try
            {
                if (!licService.CheckLic())
                    return;

                logService.Inf(cmdStart + string.Format(commandGreeting, Version) + MSG.PTC);

                // Success depends only on this constructor returning without throwing. No other
                // call performs the update.
                var pva = new BusinessLogic.RailSlopUpdatesBL();

                editor.WriteMessage(commandSuccessEnd);

                logService.Inf(cmdEnd + string.Format(commandGreeting, Version) + MSG.PTC);
            }
            catch (System.Exception ex)
            {
                // On failure the end-of-command line is not logged. The exception text goes only
                // to the log, and the dialog and editor show the generic failure text.
                logService.Err(MSG.EmProcessFail + ex.Message + MSG.PTC);
                dialogService.ShowErr(dialogTitle!, commandFailureEnd);
                editor.WriteMessage(commandFailureEnd);
            }
        }
    }
}
