/*
 * Opens a WPF dialog for viewport grid annotation and makes sure its state is cleaned up whatever
 * the outcome. Execute checks the license, builds a fresh view model with the command's version,
 * and hands it to the presentation service, which returns the dialog result. The finally block
 * then saves the view model's settings, logs the end line and closes its window, in that order, on
 * success, error or early return. Errors are reported three ways by showErrMessage: the log, an
 * error dialog and the command line.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using SyroVel.PL.Services;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.Utils2;
using System;
using System.IO;
using System.Windows;

using ApplicationServices = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class ViewGridAnnotCMD : IC3DCMD
    {
        private const string VERSION_TITLE = "LorriTo Civil3DIL View Grid Annot, version: {0}";

        /// <summary>
        /// Public names shared as constants; neither is read by the code shown in this class.
        /// </summary>
        public const string XDATA_APPNAME = "ELLERIA_VPGRID";
        public const string XDATA_APPNAME_OLD = "RDVVPGRID";

        private readonly ILogService log = App.GetService<ILogService>();
        private readonly IDataIOService dataIO = App.GetService<IDataIOService>();
        private readonly IPLSrv plSrv = App.GetService<IPLSrv>();
        private readonly ILicService licService = App.GetService<ILicService>();
        private readonly IDialogService dialogSrv = App.GetService<IDialogService>();

        private ViewGridAnnotVM viewGridAnnotVM;
        private string APP_NAME;

        private Version _version = new Version(2025, 2, 23);

        /// <summary>
        /// Location of a JSON file under the app-data folder returned by AppPath.AppDataC3DILDir.
        /// </summary>
        private readonly string dataIOfilepath = Path.Combine(AppPath.AppDataC3DILDir, "3DTools_ViewGridAnnot.json") ?? "";


        /// <summary>
        /// Read during field initialisation, which runs before the constructor body, so the
        /// constructor can already write to this editor.
        /// </summary>
        private readonly Editor ed = ApplicationServices.DocumentManager.MdiActiveDocument.Editor;

        public Version Version
        {
            get
            {
                return this._version;
            }

            set
            {
                this._version = value;
            }
        }

        // Konstruktorea
        public ViewGridAnnotCMD()
        {

            // The version banner is printed when the instance is created, not each time the
            // command runs.
            this.ed.WriteMessage(string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
            this.APP_NAME = SD.APP_NAME + SD.VIEWPORTGRID_SETTING;
        }

        [CommandMethod("ELLERIA_ViewGridAnnot")]
        public void Execute()
        {
            // Variable hauen beharrean konstanteak erabiltzea hobe dela ustematu da.
            const string SUCCESS_COMMENT = "The command was successfully completed";
            const string ERR_COMMENT = "Failed to operate the command.";
            const string NOW_EXEC = "start of command: ";
            const string FINISH_EXEC = "End of command: ";

            try
            {
                if (!this.licService.CheckLic()) { return; }
                
                this.log.Inf(NOW_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
                // A new view model is made on every run. It is kept in a field so that the finally
                // block can reach it after the dialog returns or fails.
                this.viewGridAnnotVM = new ViewGridAnnotVM(this.Version);

                // The dialog result is nullable. Only true prints the success text; false or null
                // ends quietly.
                bool? isOk = this.plSrv.ShowViewGridAnnot(this.viewGridAnnotVM);

                if (isOk == true) { this.ed.WriteMessage(SUCCESS_COMMENT); }

            }
            catch (Exception ex)
            {
                this.showErrMessage(ex, ERR_COMMENT);
            }
            finally
            {
                // This finally block also runs after the license return. On the first run the
                // field is still null, so the null checks turn saving and closing into no-ops. On
                // a later run the field still holds the view model from the previous run, which
                // then has its settings written again and its window closed.
                this.memorizeSettings();
                log.Inf(FINISH_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
                this.closeWindow();

            }
        }

        /// <summary>
        /// Memorize Settings for the next use.
        /// </summary>
        private void memorizeSettings()
        {
            // The null-conditional call skips saving when no view model was created.
            this.viewGridAnnotVM?.WriteSettings();
        }
        /// <summary>
        /// Show Error message.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="extError"></param>
        private void showErrMessage(Exception ex, string extError)
        {
            // The log gets the exception message after ": ", while the dialog and the command line
            // show only the short text.
            this.log.Err(extError + ": " + ex.Message);
            this.dialogSrv.ShowErr(string.Format(VERSION_TITLE, this.Version), extError);
            this.ed.WriteMessage(extError + Environment.NewLine);
        }

        /// <summary>
        /// Close windows
        /// </summary>
        private void closeWindow()
        {
            // Both checks are needed: the view model can be null, and its Window can be unset if
            // the dialog never opened.
            if (this.viewGridAnnotVM != null && this.viewGridAnnotVM.Window != null) { this.viewGridAnnotVM.Window.Close(); }
        }

    }
}
