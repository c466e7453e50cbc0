/*
 * Starts a LISP profile-division routine by queuing an AutoLISP string on the document active when
 * the command object was built. After the licence check and start log, RunCommand sends the
 * string. The LISP then runs once Execute has returned, so the end log and the catch block only
 * cover queuing the input.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using System.Reflection;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Command to divide a profile.
    /// </summary>
    public class ProfileDivisionCMD : IC3DCMD
    {
        private const string commandGreeting = "LorriTo Civil3DIL Profile Division, version: {0}";
        private const string commandName = "ELLERIA_ProfileDivision";
        /// <summary>
        /// C3d-Pipe-Quant.vlx is loaded only when c:MT_profile_division is not defined, so repeat
        /// runs skip the load. There is no findfile guard, so the load relies on AutoCAD's search
        /// path. The trailing name then starts the routine.
        /// </summary>
        private const string commandLisp = @"(if (null c:MT_profile_division) (progn (princ ""Initializing... "")(load""C3d-Pipe-Quant.vlx""))) MT_profile_division";
        private const string commandFailure = "Failed to operate the command.";
        private const string cmdStart = "start of command: ";
        private const string cmdEnd = "End of command: ";
        public string AssemblyDirectory
        {
            get
            {
                // The Location is passed through a URI and unescaped so that characters such as
                // spaces, encoded as %20, come back before Path.GetDirectoryName returns the
                // folder.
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

        private readonly Document currentDoc;

        public ProfileDivisionCMD()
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
                // The empty-string check skips sending. Trim plus a single appended space means
                // the input ends with exactly one Enter.
                currentDoc.SendStringToExecute(_cmd.Trim() + MSG.SPACE_STR, true, false, true);
            }
        }
    }
}
