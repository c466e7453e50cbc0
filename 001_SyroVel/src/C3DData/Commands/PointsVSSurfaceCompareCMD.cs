/*
 * Runs the points-versus-surface comparison dialog command. After the licence check, Execute
 * builds a PointsVSSurfaceCompareVM seeded with this command's Version and shows it through
 * IPLSrv. A true result saves the view model's settings and prints a success line. Any exception
 * saves settings if possible, logs the message, and shows the same failure text both in a dialog
 * and on the command line. The finally block closes the dialog window whenever one exists.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Command to compare points against a surface.
    /// </summary>
    public class PointsVSSurfaceCompareCMD : IC3DCMD
    {
        private const string commandGreeting = "LorriTo Civil3DIL Points VS Surface Compare, {0}";
        private const string commandName = "ELLERIA_PointsVSSurfaceCompare";
        private const string cmdStart = "start of command: ";
        private const string cmdEnd = "End of command: ";
        private const string PointsVSSurfaceCompareSuccess = "Point vs surface command success";
        private const string PointsVSSurfaceCompareFailure = "Point vs surface command failure";
        private const string ExportToCSVFailure = "Export To CSV failure";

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
        /// <summary>
        /// Passed into the view model, so the dialog gets the same 2025.5.8 value as the greeting
        /// and log lines.
        /// </summary>
        Version version = new Version(2025, 5, 8);
        PointsVSSurfaceCompareVM? pointsVSSurfaceCompareVM;

        private readonly Autodesk.AutoCAD.EditorInput.Editor editor =
            Application
            .DocumentManager
            .MdiActiveDocument
            .Editor;
        private string? dialogTitle;

        public PointsVSSurfaceCompareCMD()
        {
            editor.WriteMessage(string.Format(commandGreeting, Version) + MSG.PTC);
            dialogTitle = SD.APP_NAME + SD.KSpacePointVsSurface;
        }

        [CommandMethod(commandName)]
        public void Execute()
        {
            try
            {
                if (!licService.CheckLic())
                    return;

                logService.Inf(cmdStart + string.Format(commandGreeting, Version) + MSG.PTC);

                // Unlike the other dialog commands, this view model takes the Version at
                // construction.
                pointsVSSurfaceCompareVM = new PointsVSSurfaceCompareVM(Version);

                // Success output and the settings save depend only on this boolean. A false result
                // still logs the end line.
                if (plSrv.ShowPointsVSSurfaceCompare(pointsVSSurfaceCompareVM))
                {
                    pointsVSSurfaceCompareVM.WriteSettings();
                    editor.WriteMessage(PointsVSSurfaceCompareSuccess);
                }

                logService.Inf(cmdEnd + string.Format(commandGreeting, Version) + MSG.PTC);
            }
            catch (System.Exception ex)
            {
                // Runs before logging, so settings are kept even when the comparison fails,
                // provided the view model was created.
                pointsVSSurfaceCompareVM?.WriteSettings();
                logService.Err(MSG.DPROCESS_FIELD + ex.Message + MSG.PTC);
                dialogService.ShowErr(dialogTitle!, PointsVSSurfaceCompareFailure);
                editor.WriteMessage(PointsVSSurfaceCompareFailure);
            }
            finally
            {
                ClosePointsVSSurfaceCompareView();
            }
        }


        /// <summary>
        /// Closes the dialog only when both the view model and its Window are non-null, which makes
        /// it harmless on the early-return path.
        /// </summary>
        private void ClosePointsVSSurfaceCompareView()
        {
            if (pointsVSSurfaceCompareVM != null && pointsVSSurfaceCompareVM.Window != null)
                pointsVSSurfaceCompareVM.Window.Close();
        }
    }
}
