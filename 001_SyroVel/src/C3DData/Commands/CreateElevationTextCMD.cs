/*
 * Starts the Civil 3D PLADDTEXT routine from the ELLERIA_CreateElevationText command, loading its
 * contour LISP first when needed. Execute checks the license, logs a start entry, passes a LISP
 * string to SendCommand and logs an end entry. SendCommand queues the string on the document
 * captured by the constructor, so both log entries are written before PLADDTEXT does any work.
 */
#region autocad dependencies

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using System;
using ACADApp = Autodesk.AutoCAD.ApplicationServices.Application;

#endregion autocad dependencies

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// public class that serves as an entry point for executing create Elevation Text from a surface drape file functions.
    /// </summary>
    public class CreateElevationTextCMD : IC3DCMD
    {
        #region INFO MESSAGES

        private const string CommandVersionMessage = "LorriTo Civil3DIL Create Elevation Text, version: {0}";

        #endregion INFO MESSAGES

        #region LISP COMMANDS

        private const string LispCommandName = "ELLERIA_CreateElevationText";

        #endregion LISP COMMANDS

        #region LISP COMMANDS

        /// <summary>
        /// The if loads "polycontours" only when c3d.mnl is on the search path and c:PLADDTEXT is
        /// not yet defined, so later runs skip the reload. (prin1) keeps the if's return value off
        /// the command line, and the bare PLADDTEXT then starts that command.
        /// </summary>
        private const string LoadPlAddTextLisp = "(if (and (findfile \"c3d.mnl\") (null c:PLADDTEXT)) " +
                                                                "(progn (princ \"Initializing... \")" +
                                                                "(load\"polycontours\")))" +
                                                                "(prin1) " +
                                                                "PLADDTEXT";

        #endregion LISP COMMANDS

        #region ERROR MESSAGES

        private const string ErrorCommandFailed = "Failed to operate the command.";

        #endregion ERROR MESSAGES

        #region STATIC MESSAGES

        private const string MessageStartOfCommand = "start of command: ";
        private const string MessageEndOfCommand = "End of command: ";

        #endregion STATIC MESSAGES

        #region FIELDS

        readonly ILogService _log = App.GetService<ILogService>();

        readonly ILicService _licService = App.GetService<ILicService>();

        #endregion FIELDS

        #region COMMAND SETTINGS UTILITIES

        /// <summary>
        /// Gets the assembly directory.
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                // UnescapeDataString turns sequences such as %20 in the URI path back into spaces
                // before GetDirectoryName drops the file name.
                var builder = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(builder.Path));
            }
        }

        /// <summary>
        /// Formatted through CommandVersionMessage, so the log lines read "...version: 2024.1.1".
        /// </summary>
        private Version _version = new Version(2024, 1, 1);

        /// <summary>
        /// Gets or sets the command version.
        /// </summary>
        public Version Version
        {
            get => _version;
            set => _version = value;
        }

        /// <summary>
        /// Autocad document.
        /// </summary>
        private readonly Document _document;

        #endregion COMMAND SETTINGS UTILITIES

        #region COMMAND CONSTRUCTOR 

        public CreateElevationTextCMD()
        {
            // Captured once at construction, so the queued string goes to the document that was
            // active then, even if another becomes active before Execute runs.
            _document = ACADApp.DocumentManager.MdiActiveDocument;
        }

        #endregion COMMAND CONSTRUCTOR 

        #region COMMAND EXECUTE 

        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_CreateElevationText")]
        public void Execute()
        {
            try
            {
                // Returns before any log entry is written, so a failed license check leaves
                // nothing in the log.
                if (!_licService.CheckLic())
                {
                    return;
                }

                _log.Inf(
                    SD.LOG_BEGIN_OF_COMMAND + ": " +
                    string.Format(CommandVersionMessage, Version) +
                    SD.EXCEPTION_BREAK_LINE);

                // The string loads the contour routine when needed and starts PLADDTEXT; the
                // editor runs it once the current command has ended.
                SendCommand(LoadPlAddTextLisp);

                // Logged as soon as the string is queued, not when PLADDTEXT finishes.
                _log.Inf(
                   SD.LOG_END_OF_COMMAND + ": " +
                   string.Format(CommandVersionMessage, Version) +
                   SD.EXCEPTION_BREAK_LINE);
            }
            catch (System.Exception ex)
            {
                // Failures are only logged; nothing is shown to the user.
                _log.Err(SD.ERROR_COMMAND_EXECUTION + ex.Message + SD.EXCEPTION_BREAK_LINE);
            }
        }

        #endregion COMMAND EXECUTE 

        #region HELPERS METHOD

        private void SendCommand(string command)
        {
            // An empty string is skipped. Whitespace is trimmed before the SD completion character
            // is appended. The flags activate the document, leave inactive documents alone and
            // echo the input on the command line.
            if (command != "")
            {
                _document.SendStringToExecute(command.Trim() + SD.SEND_STRING_COMPLETION_CHARACTER, true, false, true);
            }
        }

        #endregion HELPERS METHOD
    }
}
