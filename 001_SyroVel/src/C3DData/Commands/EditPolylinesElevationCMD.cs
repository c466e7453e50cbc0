/*
 * Registers a command that, after a license check, queues the _AeccEditPlineElevs command string
 * on the active document and logs the start and end of the call. SendStringToExecute runs the
 * string only after this method returns. As a result, the end log line precedes the queued
 * command, and failures inside that command do not reach the catch block, which only logs.
 */
using System;
using System.IO;
using System.Reflection;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;

using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Main class of AutoCAD command
    /// </summary>
    public class EditPolylinesElevationCMD : IC3DCMD
    {
        const string CMD = "ELLERIA_EditPolylinesElevation";   // Command name

        private readonly Document _doc;
        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly ILicService _lic = App.GetService<ILicService>();
        private Version _version = new(2024, 1, 1);   // Command version
        /// <summary>
        /// Resolves the assembly folder by round-tripping the file location through a URI, so that
        /// escaped characters such as %20 turn back into spaces.
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        const string _lspCommand = "_AeccEditPlineElevs";   // Edit polylines elevation lsp command

        public Version Version { get => _version; set => _version = value; }
        public EditPolylinesElevationCMD()
        {
            _doc = AcAp.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod(CMD)]
        public void Execute()
        {
            try
            {
                if (!_lic.CheckLic())  // Check license
                {
                    return;
                }
                _log.Inf("start of command: " + "LorriTo Civil3DIL Edit Polylines Elevation, version: " + Version + "\n");   // Log start command
                EditPolylinesElevation(_lspCommand);
                _log.Inf("End of command: " + "LorriTo Civil3DIL Edit Polylines Elevation, version: " + Version + "\n");   // Log end command
            }
            catch (System.Exception ex)
            {
                _log.Err("Failed to operate the command." + ex.Message + "\n");   // Log error
            }
        }

        private void EditPolylinesElevation(string lspCommand)
        {
            if (lspCommand != "")
            {
                // Trim removes surrounding whitespace and the appended newline acts as Enter to
                // submit the command; the leading underscore in the string selects the command's
                // global name.
                _doc.SendStringToExecute(lspCommand.Trim() + "\n", true, false, true);
            }
        }
    }
}
