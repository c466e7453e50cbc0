/*
 * Opens the Xdata manager dialog from a registered command. Each run checks the license, builds a
 * fresh view model, and sets its title, window title and version before the presentation service
 * shows it. A true result prints a success message on the command line. Errors go to the log, to
 * an error dialog and to the command line. The finally block only closes the window: this command
 * saves no settings and writes no end-of-command log line.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using SyroVel.PL.Services;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using AutoCAD = Autodesk.AutoCAD.Runtime;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Xdata Manager Command Version
    /// </summary>
    public class XdataManagerCMD : IC3DCMD
    {
        private const string VERSION_TITLE = "LorriTo Xdata manager, version: {0}";

        private readonly ILogService log = App.GetService<ILogService>();
        private readonly IDataIOService dataIO = App.GetService<IDataIOService>();
        private readonly IPLSrv plSrv = App.GetService<IPLSrv>();
        private readonly ILicService licService = App.GetService<ILicService>();
        private readonly IDialogService dialogSrv = App.GetService<IDialogService>();

        private XdataManagerVM mVM;

        /// <summary>
        /// Shown in the log title and the window title. With this value, Version.ToString() gives
        /// "2025.5.8".
        /// </summary>
        private Version _version = new Version(2025, 5, 8);

        /// <summary>
        /// Captured from the active document when the instance is created, and used for the success
        /// and error messages.
        /// </summary>
        private readonly Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

        public Version Version { get { return this._version; } set { this._version = value; } }

        [AutoCAD.CommandMethod("ELLERIA_XdataManager")]
        public void Execute()
        {
            const string SUCCESS_COMMENT = "The command was successfully completed";
            const string ERR_COMMENT = "Failed to operate the command.";
            const string NOW_EXEC = "start of command: ";
            const string FINISH_EXEC = "End of command: ";

            // Built on every run from SD.APP_NAME, two spaces, the tool name, two spaces and the
            // version, for example SD.APP_NAME + "  Xdata Manager  2025.5.8".
            string APP_NAME = SD.APP_NAME + @"  " + "Xdata Manager" + @"  " + Version.ToString();

            try
            {

                // Returning here still runs the finally block, which only closes a window if mVM
                // already refers to one from an earlier run.
                if (!this.licService.CheckLic()) { return; }

                this.log.Inf(NOW_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);

                // Assigned to the field before it is shown, so closeWindow can reach it even if
                // ShowXdataManager throws.
                this.mVM = new XdataManagerVM();
                // Initialize VM properties
                mVM.Title = "Xdata Manager"; // VM Property
                mVM.WindowTitle = APP_NAME;
                mVM.Version = this.Version;

                // The nullable result is compared with true, so a cancelled or undecided dialog
                // prints nothing.
                bool? isOk = this.plSrv.ShowXdataManager(mVM);

                if (isOk == true)
                {
                    this.ed.WriteMessage(SUCCESS_COMMENT);
                }
            }
            catch (Exception ex)
            {
                // The exception message goes only to the log; the user sees the fixed text.
                this.showErrMessage(ex, ERR_COMMENT);

            }
            finally
            {
                this.closeWindow();
            }
        }

        /// <summary>
        /// Show Error message.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="extError"></param>
        private void showErrMessage(Exception ex, string extError)
        {

            this.log.Err(extError + ": " + ex.Message);
            // The formatted version title is passed first, followed by the short error text.
            this.dialogSrv.ShowErr(string.Format(VERSION_TITLE, this.Version), extError);
            this.ed.WriteMessage(extError + Environment.NewLine);
        }

        /// <summary>
        /// Close windows
        /// </summary>
        private void closeWindow()
        {
            // Closing is skipped when no view model exists or its Window was never assigned.
            if (this.mVM != null && this.mVM.Window != null) { this.mVM.Window.Close(); }
        }

    }
}
