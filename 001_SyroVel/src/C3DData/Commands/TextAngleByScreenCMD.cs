/*
 * Mirrors the by-element command, but the registered command runs tbs. After a license check,
 * Execute logs a start line with the formatted version, queues the AutoLISP expression through
 * execCmd on the document held since construction, and logs an end line. Because the input is only
 * queued, both log lines are written before the LISP routine runs. Errors are written to the log
 * with their message and are not rethrown.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using System;
using System.IO;
using System.Reflection;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{

    public class TextAngleByScreenCMD : IC3DCMD
    {
        /// <summary>
        /// Filled through string.Format with Version, so the default value renders as "version:
        /// 2024.1.1".
        /// </summary>
        private const string VERSION_TITLE = "LorriTo Civil3DIL TextAngle By Screen, version: {0}";

        private Version _version = new Version(2024, 1, 1);

        private readonly ILogService log = App.GetService<ILogService>();
        private readonly ILicService licService = App.GetService<ILicService>();


        /// <summary>
        /// Assigned in the constructor from the active document, and used by execCmd as the target
        /// of the queued input.
        /// </summary>
        private Document doc;

        public string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                // Unescaping the URI path gives a normal file-system path, so a folder containing
                // a space keeps the space rather than showing "%20".
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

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
        public TextAngleByScreenCMD()
        {
            doc = Application.DocumentManager.MdiActiveDocument;
        }

        // Main Method
        [CommandMethod("ELLERIA_TextAngleByScreen")]
        public void Execute()
        {
            // Variable hauen beharrean konstanteak erabiltzea hobe dela ustematu da.
            const string ENGINE_START_COMMAND = "(if (and (findfile \"c3d.mnl\") (null c:tbs)) (progn (princ \"Initializing... \")(load\"tbe\")) ) tbs";
            const string APP_NAME = "ELLERIA_TextAngleByScreen";
            const string ERR_COMMENT = "Failed to operate the command.";
            const string NOW_EXEC = "start of command: ";
            const string FINISH_EXEC = "End of command: ";

            try
            {
                // Without a valid license the method returns at once, and nothing is logged.
                if (!this.licService.CheckLic()) { return; }


                log.Inf(NOW_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
                // The guard looks for c3d.mnl and checks that c:tbs is still undefined; only then
                // does it print a message and load tbe. Either way the final tbs token invokes the
                // command.
                execCmd(ENGINE_START_COMMAND);
                log.Inf(FINISH_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // The fixed error sentence is joined directly to ex.Message, followed by a
                // newline.
                log.Err(ERR_COMMENT + ex.Message + Environment.NewLine);
            }
        }

        private void execCmd(string cmd)
        {
            if (cmd != "")
            {
                // Trim removes surrounding whitespace, and "\n" is added so the command line
                // accepts the expression as one complete entry.
                doc.SendStringToExecute(cmd.Trim() + "\n", true, false, true);
            }
        }
    }
}
