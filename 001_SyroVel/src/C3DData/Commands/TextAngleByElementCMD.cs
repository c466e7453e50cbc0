/*
 * Starts a LISP routine from a registered AutoCAD command. Execute checks the license, logs a
 * start line tagged with the formatted version, and queues an AutoLISP expression on the document
 * captured by the constructor. That expression loads the routine on first use and then calls it.
 * An exception raised along the way is logged instead of propagating.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using System;
using System.IO;
using System.Reflection;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class TextAngleByElementCMD : IC3DCMD
    {
        /// <summary>
        /// The {0} placeholder takes Version, so with the default value the logged title ends in
        /// "version: 2024.1.1".
        /// </summary>
        private const string VERSION_TITLE = "LorriTo Civil3DIL Text Angle By Element, version: {0}";

        private Version _version = new Version(2024, 1, 1);

        private readonly ILogService log = App.GetService<ILogService>();
        private readonly ILicService licService = App.GetService<ILicService>();


        /// <summary>
        /// Set once in the constructor, so every call on this instance sends its input to the
        /// document that was active when the instance was created.
        /// </summary>
        private Document doc;

        public string AssemblyDirectory
        {
            get
            {
                // Going through a URI and UnescapeDataString turns escaped characters such as
                // "%20" back into spaces before the folder name is taken from the path.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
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
        public TextAngleByElementCMD()
        {
            doc = Application.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod("ELLERIA_TextAngleByElement")]
        public void Execute()
        {
            // Variable hauen beharrean konstanteak erabiltzea hobe dela ustematu da.
            const string ENGINE_START_COMMAND = "(if (and (findfile \"c3d.mnl\") (null c:tbe)) (progn (princ \"Initializing... \")(load\"tbe\")) ) tbe";
            const string APP_NAME = "ELLERIA_TextAngleByElement";
            const string ERR_COMMENT = "Failed to operate the command.";
            const string NOW_EXEC = "start of command: ";
            const string FINISH_EXEC = "End of command: ";

            try
            {
                // A failed license check returns before anything is logged, so neither a start
                // line nor an end line is written for that run.
                if (!licService.CheckLic()) { return; }

                log.Inf(NOW_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
                // The expression tests whether c3d.mnl can be found and c:tbe is still undefined,
                // and only then prints "Initializing... " and loads tbe. The trailing tbe then
                // runs the command either way.
                execCmd(ENGINE_START_COMMAND);
                // SendStringToExecute only queues input that runs after this command returns, so
                // this end line is logged before the LISP routine has actually run.
                log.Inf(FINISH_EXEC + string.Format(VERSION_TITLE, this.Version) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // The exception text is appended straight after the fixed sentence with no
                // separator.
                log.Err(ERR_COMMENT + ex.Message + Environment.NewLine);
            }
        }

        private void execCmd(string cmd)
        {
            if (cmd != "")
            {
                // The appended "\n" acts as Enter to submit the input. The flags activate the
                // document, leave an inactive one unwrapped and echo the input on the command
                // line.
                doc.SendStringToExecute(cmd.Trim() + "\n", true, false, true);
            }
        }
    }
}
