/*
 * Runs the grid points annotation command. After a license check it builds a GridAnnotVM for the
 * current version and hands it to the presentation service, which shows the view and reports
 * whether it succeeded. Whatever the outcome, the finally block saves the view model's settings,
 * logs the end and closes its window, in that order.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using SyroVel.Services;
using SyroVel.PL.ViewModels;
using SyroVel.PL;
using SyroVel.Utils;

namespace SyroVel.C3DData.Commands
{
    public class GridAnnotCMD : IC3DCMD
    {
        #region Fields

        private const string VERSION_MSG = "LorriTo Civil3DIL Grid volume report (by Grid volume surface), version: {0}";
        private const string CMD_NAME = "TCAD_GridAnnot";
        private const string SUCCESS_MSG = "The grid points annotation command was successfully completed";
        private const string FAILED_MSG = "Failed to operate the grid points annotation command.";
        private const string START_MSG = "Start of command: ";
        private const string END_MSG = "End of command: ";

        /// <summary>
        /// Used in the start, end and error texts through VERSION_MSG, giving text ending in
        /// "version: 2025.2.23".
        /// </summary>
        public System.Version Version { get; set; } = new System.Version(2025, 2, 23);
        public static string CMD_XDATA_TITLE = "Civil3DIL_CMD";

        private string msgTitle;
        private GridAnnotVM? vm;
        #endregion
        // Main services.

        private readonly ILogService? ls = App.GetService<ILogService>();
        private readonly IPLSrv? pl = App.GetService<IPLSrv>();
        private readonly ILicService lic = App.GetService<ILicService>();
        private readonly IDialogService ds = App.GetService<IDialogService>();
        private readonly Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

        public GridAnnotCMD()
        {
            ed.WriteMessage(string.Format(VERSION_MSG, this.Version) + "\n");
            msgTitle = SD.APP_NAME + ": " + CMD_NAME;
        }

        /// <summary>
        /// Entry point of the command
        /// validate license
        /// </summary>
        [CommandMethod(CMD_NAME)]
        public void Execute()
        {
            try
            {
                if (!lic.CheckLic())
                    return;
                ls?.Inf(START_MSG + string.Format(VERSION_MSG, this.Version) + "\n");

                vm = new(Version);
                // Only a true result from the view prints the success message; a false one ends
                // quietly with no failure message.
                if (pl!.ShowGridAnnot(vm))
                {
                    ed.WriteMessage(SUCCESS_MSG);
                }
            }
            catch (System.Exception ex)
            {
                ShowErrMsg(ex, FAILED_MSG);
            }
            finally
            {
                // Runs even after the early return at the license check, which also logs an end
                // without a start. Because vm is a field, a repeat run that fails the check saves
                // and closes the previous run's view model again, while on a first such run both
                // calls do nothing.
                CloseView();
                ls?.Inf(END_MSG + string.Format(VERSION_MSG, this.Version) + "\n");
                ViewClose();
            }
        }

        private void CloseView()
        {
            if (vm != null)
                vm.WriteSettings();
        }
        private void ShowErrMsg(System.Exception ex, string failMsg)
        {
            ls?.Err(failMsg + " The error: " + ex.Message);
            // The dialog title is the formatted version text, not msgTitle.
            ds.ShowErr(string.Format(VERSION_MSG, this.Version), failMsg);
            ed.WriteMessage(failMsg + "\n");
            return;
        }

        private void ViewClose()
        {
            if (vm != null && vm.Window != null)
                vm.Window.Close();
        }
    }
}
