/*
 * Asks the user for a number and, after a licence check, passes it to the data-access service's
 * SetMetricScale when it is positive. The constructor writes the version line to the editor and
 * builds the dialog caption; the services come from App.GetService when the instance is created.
 * Execute logs the start and end of the command. On an exception it logs the error, shows an error
 * dialog with DialogCaption and writes an end message to the editor.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.IO;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.Extensions;

namespace SyroVel.C3DData.Commands
{
    public class MScale2CMD : IC3DCMD
    {
        #region Const commandVersion message
        private const string COMMAND_VERSION_MESSAGE = "LorriTo Civil3DIL MScale 2, version: {0}";
        #endregion
        #region Const command line name
        private const string COMMAND_LINE_NAME = "ELLERIA_MSCALE2";
        #endregion
        #region Const resource strings
        private const string RES_OPERATION_SUCCESS = "The mscale 2 command was successfully completed";
        private const string RES_OPERATION_ERR = "Failed to operate the mscale 2 command.";
        #endregion
        #region Const message strings
        private const string MSG_START_OF_COMMAND = "Start of command: ";
        private const string MSG_END_OF_COMMAND = "End of command: ";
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
        public MScale2CMD()
        {
            // Runs on every construction; Version is still the 2024.1.1 default here because
            // nothing can set it before the constructor body runs.
            acEd.WriteMessage(string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            // The caption is joined directly from the two parts, with no separator.
            DialogCaption = SD.APP_NAME + AppPath.MScaleOutFileName;
        }
        #endregion
        #region Autocad commands
        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_MSCALE2")]
        public void Execute()
        {
            try
            {
                // If the licence check fails, Execute returns with no message from this class.
                if (!lic.CheckLic())
                {
                    return;
                }
                logger.Inf("Start of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);

                // The value is applied only when the status is OK and the value is above zero, so
                // a cancel or an input of 0 or -2 leaves the scale unchanged.
                var prOpt = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetDouble("\nВведете желана видлчина на един метар над окръжността: ");
                if (prOpt.Status ==Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                {
                    if (prOpt.Value > 0)
                    {
                        entityGetter.SetMetricScale(prOpt.Value);
                    }
                }

                // Written whether or not SetMetricScale was called.
                acEd.WriteMessage(RES_OPERATION_SUCCESS);

                logger.Inf("End of command: " + string.Format(COMMAND_VERSION_MESSAGE, Version) + SD.NL);
            }
            catch (Exception ex)
            {
                // Logs the exception message after the fixed error text; the user sees only the
                // fixed text in the dialog.
                logger.Err(RES_OPERATION_ERR + ex.Message + SD.NL);
                dialog.ShowErr(DialogCaption, RES_OPERATION_ERR);

                acEd.WriteMessage(MSG_END_OF_COMMAND + COMMAND_LINE_NAME);
            }
        }
        #endregion
    }
}
