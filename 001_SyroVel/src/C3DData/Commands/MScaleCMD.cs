/*
 * After a licence check, sets a fixed metric scale through the data-access service's
 * SetMetricScale, with no prompt. The constructor writes the version line to the editor and builds
 * the dialog caption; the services are resolved from App.GetService when the object is created.
 * Execute logs the start and end of the command. On an exception it logs the error, shows an error
 * dialog and writes an end message to the editor.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.IO;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.Extensions;

namespace SyroVel.C3DData.Commands
{
    public class MScaleCMD : IC3DCMD
    {
        #region Const commandVersion message
        private const string COMMAND_VERSION_MESSAGE = "LorriTo Civil3DIL MScale, version: {0}";
        #endregion
        #region Const command line name
        private const string COMMAND_LINE_NAME = "ELLERIA_MSCALE";
        #endregion
        #region Const resource strings
        private const string RES_OPERATION_SUCCESS = "The mscale command was successfully completed";
        private const string RES_OPERATION_ERR = "Failed to operate the mscale command.";
        #endregion
        #region Const message strings
        private const string MSG_START_OF_COMMAND = "Start of command";
        private const string MSG_END_OF_COMMAND = "End of command";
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
        private readonly Services.ILicService lic = App.GetService<Services.ILicService>();
        private readonly Services.IC3DDataAccess entityGetter = App.GetService<Services.IC3DDataAccess>();
        private readonly Services.IDialogService dialog = App.GetService<Services.IDialogService>();
        #endregion
        #region Variables
        private Version ver = new Version(2024, 1, 1);
        private readonly string outputExcelDir = System.IO.Path.Combine(AppPath.AppDataC3DILDir, AppPath.MScaleOutFileName) ?? "";
        private readonly Autodesk.AutoCAD.EditorInput.Editor acEd = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private string DialogCaption;
        #endregion
        #region Constructors
        public MScaleCMD()
        {
            // Written on every construction, using the default 2024.1.1 Version.
            acEd.WriteMessage(string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            DialogCaption = SD.APP_NAME + AppPath.MScaleOutFileName;
        }
        #endregion
        #region Autocad commands
        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_MSCALE")]
        public void Execute()
        {
            try
            {
                // If the licence check fails, Execute returns without a log entry or an editor
                // message.
                if (!lic.CheckLic())
                {
                    return;
                }
                logger.Inf("Start of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);

                // The scale is always 500 on each run; MScale2CMD is the variant that asks the
                // user for the value.
                entityGetter.SetMetricScale(500);
                
                // Written without a leading newline, so it follows whatever text is already on the
                // command line.
                acEd.WriteMessage(RES_OPERATION_SUCCESS);
                logger.Inf("End of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            }
            catch (Exception ex)
            {
                // The exception text goes only to the log; the dialog shows the fixed error
                // string.
                logger.Err(RES_OPERATION_ERR + ex.Message + SD.NL);
                dialog.ShowErr(DialogCaption, RES_OPERATION_ERR);

                acEd.WriteMessage(MSG_END_OF_COMMAND + COMMAND_LINE_NAME);
            }
        }
        #endregion
    }
}
