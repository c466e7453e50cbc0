/*
 * After a licence check, builds an Objects2SectionsVM with the command's Version, shows it through
 * the presentation service and writes a confirmation message to the editor if that call returns
 * true. The finally block always logs the end of the command; when a view model exists it also
 * saves its settings and closes its window if one is set. Unlike MakeDisCMD, settings are saved
 * whatever the dialog result is. The constructor writes the version line to the editor.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.Extensions;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.EditorInput;
using SyroVel.PL.Views;
using SyroVel.PL.ViewModels;

namespace SyroVel.C3DData.Commands
{
    public class Objects2SectionsCMD : IC3DCMD
    {
        #region Const commandVersion message
        private const string COMMAND_VERSION_MESSAGE = "LorriTo Civil3DIL Objects To Sections, version: {0}";
        #endregion
        #region Const command line name
        private const string COMMAND_LINE_NAME = "ELLERIA_Objects2Sections";
        #endregion
        #region Const resource strings
        private const string RES_OPERATION_SUCCESS = "The command was successfully completed";
        private const string RES_OPERATION_ERR = "Failed to operate the command Objects2Sections.";
        #endregion
        #region Const message strings
        private const string MSG_START_OF_COMMAND = "start of command: ";
        private const string MSG_END_OF_COMMAND = "End of command: ";
        public const string XDATA_APPNAME = "ELLERIA_OBJ2SEC";
        #endregion
        #region Undefined stuffs
        private Objects2SectionsVM vm;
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
        private readonly IDataIOService dataAccess = App.GetService<IDataIOService>();
        private readonly Services.IPLSrv pls = App.GetService<Services.IPLSrv>();
        private readonly Services.ILicService lic = App.GetService<Services.ILicService>();
        private readonly Services.IDialogService dialog = App.GetService<Services.IDialogService>();
        #endregion
        #region Variables
        /// <summary>
        /// This version, 2025.5.25, is passed to the view model and appears in the log and dialog
        /// text.
        /// </summary>
        private Version ver = new Version(2025, 5, 25);
        private readonly Autodesk.AutoCAD.EditorInput.Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;
        private string DialogCaption;

        #endregion
        #region Constructors
        public Objects2SectionsCMD()
        {
            acEd.WriteMessage(string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            DialogCaption = SD.APP_NAME + " Objects to sections";
         
        }
        #endregion
        #region Autocad commands
        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_Objects2Sections")]
        public void Execute()
        {
            try
            {
                // Returning here still runs finally, so the end-of-command line is logged even
                // when the licence check fails.
                if (!lic.CheckLic())
                {
                    return;
                }
                logger.Inf("Start of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
                // The view model receives the current Version, including any value set through the
                // property before Execute runs.
                vm = new Objects2SectionsVM(Version);
                if (pls.ShowObjects2Sections(vm))
                {
                    // Written only when ShowObjects2Sections returns true; a false result ends the
                    // run quietly.
                    acEd.WriteMessage("\nДата експортът е успешно завършен...");
                }
            }
            catch (Exception ex)
            {
                logger.Err(RES_OPERATION_ERR + ex.Message + SD.NL);
                // The caption is built from the message constant and Version, not from
                // DialogCaption.
                dialog.ShowErr($"{COMMAND_VERSION_MESSAGE} v.{Version}", RES_OPERATION_ERR);

                acEd.WriteMessage(RES_OPERATION_ERR + SD.NL);
            }
            finally
            {
                if (vm != null)
                {
                    // Runs on success, on cancel and on error, as long as the view model was
                    // created.
                    vm.WriteSettings();
                }
                // Logged on every path, including the early return after a failed licence check.
                logger.Inf($"End of command: {COMMAND_VERSION_MESSAGE} v.{Version}");

                // Window is tested for null and cast to a WPF Window before Close is called.
                if (vm != null && vm.Window != null)
                {
                    ((System.Windows.Window)vm.Window).Close();
                }
            }
        }
        #endregion
    }
}
