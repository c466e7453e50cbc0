/*
 * Starts a LISP routine that sets polyline elevations from texts by queuing an AutoLISP string on
 * the active document. Execute checks the licence, logs start and end, and hands the string to
 * RunCommand. RunCommand sends it with SendStringToExecute. Because that call queues input, the
 * routine runs after Execute returns, so the end log marks queuing, not completion.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using System.Reflection;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Command to set polyline elevations by texts.
    /// </summary>
    public class PolylinesElevByTextsCMD : IC3DCMD
    {
        private const string commandGreeting = "LorriTo Civil3DIL Polylines Elev By Texts, version: {0}";
        private const string commandName = "ELLERIA_PolylinesElevByTexts";
        /// <summary>
        /// The routine is loaded only when c3d.mnl is found and c:PLCHANGEBYTEXT is not yet
        /// defined. (prin1) suppresses the return-value echo, and the trailing PLCHANGEBYTEXT then
        /// starts the command.
        /// </summary>
        private const string commandLisp =
            @"(if (and (findfile ""c3d.mnl"") (null c:PLCHANGEBYTEXT)) (progn (princ ""Initializing... "")(load""polycontours"")))(prin1) PLCHANGEBYTEXT";
        private const string commandFailure = "Failed to operate the command.";
        private const string cmdStart = "start of command: ";
        private const string cmdEnd = "End of command: ";
        public string AssemblyDirectory
        {
            get
            {
                // A folder name like "My Tools" appears as My%20Tools in the URI path.
                // UnescapeDataString restores the space before the directory is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path)!;
            }
        }

        /// <summary>
        /// Version of the command.
        /// </summary>
        public Version Version { get => version; set => version = value; }

        #region Service providers
        private readonly ILogService logService =
            App.GetService<ILogService>();

        private readonly ILicService licService =
            App.GetService<ILicService>();

        #endregion

        Version version = new Version(2024, 1, 1);

        /// <summary>
        /// Captured when the object is created, so the string is always sent to that document.
        /// </summary>
        private readonly Document currentDoc;

        public PolylinesElevByTextsCMD()
        {
            currentDoc = Application.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod(commandName)]
        public void Execute()
        {
            try
            {
                if (!licService.CheckLic())
                    return;

                logService.Inf(cmdStart + string.Format(commandGreeting, Version) + MSG.PTC);

                RunCommand(commandLisp);

                logService.Inf(cmdEnd + string.Format(commandGreeting, Version) + MSG.PTC);
            }
            catch (System.Exception ex)
            {
                logService.Err(commandFailure + ex.Message + MSG.PTC);
            }
        }

        private void RunCommand(string _cmd)
        {
            if (_cmd != "")
            {
                // The trailing space acts as Enter. The arguments activate the document, don't
                // wrap up an inactive one, and echo the command. Errors inside the LISP are not
                // caught by Execute's try.
                currentDoc.SendStringToExecute(_cmd.Trim() + MSG.SPACE_STR, true, false, true);
            }
        }
    }
}
