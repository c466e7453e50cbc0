/*
 * After a licence check, creates a MakeDisVM, shows it through the presentation service and, when
 * ShowMakeDis returns true, saves its settings and reports success. Settings are also saved on the
 * error path before the error is logged and shown. The finally block closes the view model's
 * window whenever a view model exists. The constructor writes the version line to the editor and
 * builds the error dialog caption.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.IO;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.PL.Views;
using SyroVel.PL.ViewModels;
using SyroVel.Extensions;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SyroVel.C3DData.Commands
{
    public class MakeDisCMD : IC3DCMD
    {
        #region Const commandVersion message
        private const string COMMAND_VERSION_MESSAGE = "LorriTo Civil3DIL Make Dis, version: {0}";
        #endregion
        #region Const command line name
        private const string COMMAND_LINE_NAME = "ELLERIA_MakeDis";
        #endregion
        #region Const resource strings
        private const string RES_OPERATION_SUCCESS = "The make DIS command was successfully completed";
        private const string RES_OPERATION_ERR = "Failed to operate the make DIS command.";
        #endregion
        #region Const message strings
        private const string MSG_START_OF_COMMAND = "Start of command: ";
        private const string MSG_END_OF_COMMAND = "End of command: ";
        #endregion
        #region Undefined stuffs
        /// <summary>
        /// Kept as a field so that catch and finally can reach it; they test it for null because an
        /// exception or an early return can happen before Execute assigns it.
        /// </summary>
        private MakeDisVM vm;
        #endregion
        #region Interface's properties
        public Version Version
        {
            get
            {
                return ver;
            }

            set
            {
                ver = value;
            }
        }
        #endregion
        #region Readonly stuffs
        private readonly Services.ILogService logger = App.GetService<Services.ILogService>();
        private readonly Services.IPLSrv pls = App.GetService<Services.IPLSrv>();
        private readonly Services.ILicService lic = App.GetService<Services.ILicService>();
        private readonly Services.IDialogService dialog = App.GetService<Services.IDialogService>();
        #endregion
        #region Variables
        private Version ver = new Version(2024, 1, 1);
        private readonly string makeDisDir = Path.Combine(AppPath.AppDataC3DILDir, AppPath.MakeDis07Name) ?? "";
        private readonly Autodesk.AutoCAD.EditorInput.Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;
        private string DialogCaption;
        #endregion
        #region Constructors
        public MakeDisCMD()
        {
            acEd.WriteMessage(string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            DialogCaption = SD.APP_NAME + AppPath.MakeDis07Name;

        }
        #endregion
        #region Autocad commands
        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_MakeDis")]
        public void Execute()
        {
            try
            {
                // A return here still runs the finally block.
                if (!lic.CheckLic())
                {
                    return;
                }
                logger.Inf("Start of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);

                // A new view model is created on every run.
                vm = new MakeDisVM();
                // Only a true result saves settings and prints the success message; a false result
                // leaves the settings unwritten.
                if (pls.ShowMakeDis(vm))
                {
                    vm.WriteSettings();
                    acEd.WriteMessage(RES_OPERATION_SUCCESS);
                }
                logger.Inf("End of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            }
            catch (Exception ex)
            {
                // Settings are saved even when the run failed, as long as the view model was
                // created.
                if (vm != null)
                {
                    vm.WriteSettings();
                }
                logger.Err(RES_OPERATION_ERR + ex.Message + SD.NL);
                dialog.ShowErr(DialogCaption, RES_OPERATION_ERR);

                acEd.WriteMessage(MSG_END_OF_COMMAND + COMMAND_LINE_NAME);
            }
            finally
            {
                if (vm != null)
                {
                    // Runs after success, failure and cancel alike, so the window never outlives
                    // the command.
                    vm.Window.Close();
                }
            }
        }
        #endregion
    }
}
