/*
 * Registers an AutoCAD command that, after a license check, hands its work to an AutoLISP routine
 * by typing text into the active document's command line. Execute logs a start line, sends a LISP
 * expression that loads a .vlx file only when the routine is not yet defined and then runs it, and
 * logs an end line. Any exception along the way is caught and logged, not rethrown.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Services.Dialogs;
using System;
using C3D = Autodesk.Civil.ApplicationServices;
using Do = Autodesk.AutoCAD.DatabaseServices;
using Ed = Autodesk.AutoCAD.EditorInput;
using Ge = Autodesk.AutoCAD.Geometry;
using Gi = Autodesk.AutoCAD.GraphicsInterface;
using Ge7 = Autodesk.Civil.Geometry;
using Appsvc = SyroVel.Services.ILogService;


namespace SyroVel.C3DData.Commands
{
    public class RenameSampleLineCDM : IC3DCMD
    {
        /// <summary>
        /// Both services are resolved from the application container as field initializers, before
        /// the constructor body runs.
        /// </summary>
        private readonly Appsvc _logService = App.GetService<Appsvc>();
        private readonly ILicService _licSrv = App.GetService<ILicService>();

        /// <summary>
        /// Captured once at construction, so the command text goes to the document that was active
        /// when this instance was made.
        /// </summary>
        private readonly Document _doc;
        private const string _cmdHeader = "LorriTo Civil3DIL Rename Sample Line, version: {0}";
        private const string CommandName = "ELLERIA_RenameSampleLine";


        public string AssemblyDirectory
        {
            get
            {
                // Assembly location is passed through UriBuilder and unescaped so encoded
                // characters such as %20 come back as spaces before the directory is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }
        private Version _version = new Version(2024, 1, 1);

        public RenameSampleLineCDM()
        {
            _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod(CommandName)]
        public void Execute()
        {

            try
            {
                // A failed license check returns silently, with no start or end line logged.
                if (!_licSrv.CheckLic())
                {
                    return;
                }
                _logService.Inf("Start of command: " + string.Format(_cmdHeader, Version) + "\n");
                // The LISP if runs princ and load only when c:ISR_rename_sl is undefined, so later
                // runs skip the reload; the text after the newline is then read as the command
                // that invokes the routine.
                ExecuteRenameSampleLine("(if (null c:ISR_rename_sl) (progn (princ \"Initializing... \")" +
                    "(load\"C3d-Pipe-Quant.vlx\")))\n" +
                    "ISR_rename_sl");
                _logService.Inf("End of command: " + string.Format(_cmdHeader, Version) + "\n");
            }
            catch (System.Exception ex)
            {
                _logService.Err("Failed to operate the command." + ex.Message + "\n");
            }
        }
        private void ExecuteRenameSampleLine(string strCommand)
        {
            // An empty string sends nothing; Trim plus one "\n" leaves exactly one terminating
            // newline so the text is executed. SendStringToExecute queues the text, so the end
            // line is logged before the LISP routine actually runs.
            if (strCommand != "")
            {
                // Send command to Autocad.
                _doc.SendStringToExecute(strCommand.Trim() + "\n", true, false, true);
            }
        }

    }
}
