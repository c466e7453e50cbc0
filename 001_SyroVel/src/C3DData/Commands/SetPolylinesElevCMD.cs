using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using SyroVel.Setup;
using SyroVel.Utils;
using System;
using System.IO;
using System.Reflection;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// AUTOCAD command implementation
    /// </summary>
    public class SetPolylinesElevCMD : IC3DCMD
    {
        #region Class-specific constants --------------------------------------

        /// <summary>
        /// Version info string of the executed assembly
        /// </summary>
        private const string VERSION_INFO = "LorriTo Civil3DIL Set Polylines Elev, version: {0}";

        /// <summary>
        /// Name of the command appeared in the command-line when executed
        /// </summary>
        private const string COMMAND_NAME = "ELLERIA_SetPolylinesElev";

        /// <summary>
        /// ACAD Command
        /// </summary>
        private const string ACCMD_INIT = @"(if (and (findfile ""c3d.mnl"")  (null c:PLSETELEVATION)) (progn (princ ""Initializing... "")(load""polycontours"")))(prin1) PLSETELEVATION";

        /// <summary>
        /// Failure message for the command in the command-line
        /// </summary>
        private const string FAIL_MESSAGE = "Failed to operate the command.";

        /// <summary>
        /// Logging message for the beginning of the command
        /// </summary>
        private const string START_OF_COMMAND_MESSAGE = "start of command: ";

        /// <summary>
        /// Logging message for the end of the command
        /// </summary>
        private const string END_OF_COMMAND_MESSAGE = "End of command: ";

        #endregion --------------------------------------- Class-specific constants

        #region Variables -----------------------------------------------------
        /// <summary>
        /// Services are resolved from the application container when the command object is built.
        /// </summary>
        private readonly ILogService _log
            = App.GetService<ILogService>();
        private readonly ILicService _licSrv
        = App.GetService<ILicService>();

        /// <summary>
        /// Assembly directory property
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                // UriBuilder plus UnescapeDataString turns the location into a plain path, so an
                // escaped character such as %20 becomes a space again.
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }

        /// <summary>
        /// Assembly version
        /// </summary>
        private Version _version = new Version(
            2024,
            1,
            1);

        /// <summary>
        /// The active document
        /// </summary>
        readonly Autodesk.AutoCAD.ApplicationServices.Document? _acDoc;

        #endregion --------------------------------------------------- Variables

        #region Constructors --------------------------------------------------
        /// <summary>
        /// Default constructor
        /// </summary>
        public SetPolylinesElevCMD()
        {
            // The active document is captured once at construction, and InvokeAcCmd later sends
            // text to this document.
            _acDoc = Application.DocumentManager.MdiActiveDocument;
        }
        #endregion ------------------------------------------------- Constructors

        #region Properties ----------------------------------------------------
        /// <summary>
        /// Assembly version
        /// </summary>
        public Version Version
        {
            get => _version;
            set => _version = value;
        }
        #endregion ------------------------------------------------- Properties

        #region Command methods -----------------------------------------------
        /// <summary>
        /// AUTOCAD command implementation
        /// </summary>
        [CommandMethod(COMMAND_NAME)]
        public void Execute()
        {
            try
            {
                // A failed licence check returns without logging or sending the script.
                if (!_licSrv.CheckLic())
                {
                    return;
                }

                _log.Inf(START_OF_COMMAND_MESSAGE + string.Format(
                    VERSION_INFO, this.Version) + "\n");

                // The script loads polycontours only when c3d.mnl is found and PLSETELEVATION is
                // undefined. (prin1) suppresses the echo of the result, and PLSETELEVATION is then
                // called regardless, so it is undefined if the load was skipped.
                InvokeAcCmd(ACCMD_INIT);

                _log.Inf(END_OF_COMMAND_MESSAGE + string.Format(
                    VERSION_INFO, this.Version) + "\n");
            }
            catch (System.Exception ex)
            {
                // Errors are only logged; the user sees no dialog or command-line message.
                _log.Err(FAIL_MESSAGE + ex.Message + "\n");

            }
        }

        #endregion ------------------------------------------- Command methods

        #region Helper methods ------------------------------------------------
        /// <summary>
        /// Invoke ACAD commands
        /// </summary>
        /// <param name="cmd"></param>
        private void InvokeAcCmd(string cmd)
        {
            // An empty string is skipped. The text is trimmed and ended with a newline so AutoCAD
            // treats it as a complete command line.
            if (cmd != "")
            {
                // SendStringToExecute queues the text to run after this command returns, so the
                // end-of-command log entry is written before the routine runs.
                _acDoc!.SendStringToExecute(cmd.Trim() + "\n", true, false, true);
            }
        }
        #endregion --------------------------------------------- Helper methods
    }
}
