/*
 * Opens a new drawing from a template kept beside the add-in assembly and makes it the active
 * document when ELLERIA_CreateNewDrawing runs. Execute checks the license, logs a start entry,
 * builds the template path, then adds and activates the document and reports completion. Any
 * exception goes to HandleError, which logs it, shows an error dialog and echoes it on the command
 * line. The finally block writes the end entry on every exit.
 */
#region autocad framework assemblies

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Windows;

#endregion autocad framework assemblies

using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using ACADApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// public class that serves as an entry point for executing create new drawing based on a template functions.
    /// </summary>
    /// <remarks>
    /// The template is located in the 'Data' folder of application.
    /// </remarks>
    public class CreateNewDrawingCMD : IC3DCMD
    {

        #region MESSAGES

        private const string CommandVersionMessage = "LorriTo Civil3DIL Create a new drawing, version: {0}";

        #endregion MESSAGES

        #region LISP COMMANDS

        private const string LispCommandName = "ELLERIA_CreateNewDrawing";

        #endregion LISP COMMANDS

        #region INFOD MESSAGES

        private const string MessageCommandCompleted = "The command was successfully completed";

        #endregion INFOD MESSAGES

        #region ERROR MESSAGES

        private const string ErrorCommandFailed = "Failed to operate the command.";

        #endregion ERROR MESSAGES

        #region COMMAND SETTINGS UTILITIES

        public Version Version
        {
            get => _version;
            set => _version = value;
        }

        private readonly ILogService _log = App.GetService<ILogService>();

        private readonly ILicService _licService = App.GetService<ILicService>();

        private readonly IDialogService _dialogService = App.GetService<IDialogService>();

        #region COMMAND SETTINGS UTILITIES 

        #region Lisp command variable 

        private string _lispCommandVariable;

        #endregion Lisp command variable 

        private Version _version = new Version(2024,1,1);

        /// <summary>
        /// Field initializers run before the constructor, so this is the editor of the drawing
        /// active when the command object was made. The completion and error text goes there, not
        /// to the new drawing.
        /// </summary>
        private readonly Editor _editor = ACADApp.DocumentManager.MdiActiveDocument.Editor;

        #endregion COMMAND SETTINGS UTILITIES

        #endregion COMMAND SETTINGS UTILITIES

        #region COMMAND CONSTRUCTOR 

        public CreateNewDrawingCMD()
        {
            // Joins SD.APP_NAME and the SD variable-name suffix into one name.
            _lispCommandVariable = SD.APP_NAME + SD.LISP_UDSF_CREATENEWDRAWINGCMD_VAR;
        }

        #endregion COMMAND CONSTRUCTOR 

        #region COMMAND EXECUTE 

        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_CreateNewDrawing")]
        public void Execute()
        {
            try
            {
                // This return still runs the finally block, so an end-of-command entry is logged
                // even though no start entry was.
                if(!_licService.CheckLic())
                {
                    return;
                }

                _log.Inf(
                    SD.LOG_BEGIN_OF_COMMAND + ": " +
                    string.Format(CommandVersionMessage, Version) +
                    SD.EXCEPTION_BREAK_LINE);

                // Create a document based on a template.
                DocumentCollection documents = ACADApp.DocumentManager;
                // The SD template file name is resolved against the assembly's folder, so the
                // template has to be deployed next to the add-in.
                string templatePath = Path.Combine(PathUtils.AssemblyDirectory, SD.NEW_DRAWING_TEMPLATE);
                // If creating the drawing from the template throws, activation and the success
                // message are skipped and the exception goes to HandleError.
                Document document = documents.Add(templatePath);
                // Setting MdiActiveDocument switches the user to the new drawing.
                documents.MdiActiveDocument = document;

                _editor.WriteMessage(MessageCommandCompleted);
            }
            catch (System.Exception ex)
            {
                HandleError(ex, ErrorCommandFailed);
            }
            finally
            {
                _log.Inf($"{SD.LOG_END_OF_COMMAND}: {string.Format(CommandVersionMessage, Version)}");
            }
        }

        #endregion COMMAND EXECUTE 

        #region HELPERS METHOD

        private void HandleError(System.Exception ex, string message)
        {
            // One failure is reported three ways: a log entry made of the message,
            // SD.EXCEPTION_ELLIPSES and the exception text; a dialog titled with the version line;
            // and the message on the command line. Only the log carries the exception text.
            _log.Err($"{message}{SD.EXCEPTION_ELLIPSES}{ex.Message}");
            _dialogService.ShowErr(string.Format(CommandVersionMessage, Version), message);
            _editor.WriteMessage($"{message}{SD.EXCEPTION_BREAK_LINE}");
        }

        #endregion HELPERS METHOD
    }
}
