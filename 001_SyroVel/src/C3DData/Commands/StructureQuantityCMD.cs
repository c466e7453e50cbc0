using System;
using System.Reflection;
using System.IO;


using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.Civil.DatabaseServices.Styles;
using SyroVel.Commands;
using SyroVel.Services;
using MIConvexHull;

namespace SyroVel.C3DData.Commands
{
    // This class is instantiated by AutoCAD for each document when
    // a command is called by the user the first time in the context
    // of a given document. In other words, non static data in this class
    // is implicitly per-document!
    public class StructureQuantityCMD : IC3DCMD
    {
        #region Private Fields
        private readonly Document doc;
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly ILicService licService = App.GetService<ILicService>();

        /// <summary>
        /// The command string is sent as typed Lisp: if the mt_structure_quantity function is not
        /// yet defined, the VLX is loaded first, then the function is invoked as a command. Loading
        /// only on first use keeps repeated calls from reloading the file.
        /// </summary>
        private string startStructureCMD = "(if (null c:mt_structure_quantity) (progn (princ \"Initializing... \")(load\"C3d-Pipe-Quant.vlx\"))) mt_structure_quantity";

        private string startCMD= "LorriTo Civil3DIL Structure Quantity, version: {0}";
        private string endCMD = "LorriTo Civil3DIL Structure Quantity, version: {0}";

        private string command = "ELLERIA_StructureQuantity";
        const string FailedCommand = "Failed to operate the command.";
        const string StartingCommand = "start of command: ";
        const string EndingCommand = "End of command: ";

        private Version version = new Version(2024, 1, 1);


        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the directory where assembly exists in
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                // UriBuilder plus UnescapeDataString turns escaped characters such as %20 in the
                // location back into a plain file path before the directory is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public Version Version { get => version; set => version = value; }
        #endregion

        public StructureQuantityCMD()
        {
            // The document is captured once, when AutoCAD creates this per-document instance, so
            // later calls send their strings to that same document.
            this.doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        }

        // The CommandMethod attribute can be applied to any public  member 
        // function of any public class.
        // The function should take no arguments and return nothing.
        // If the method is an intance member then the enclosing class is 
        // intantiated for each document. If the member is a static member then
        // the enclosing class is NOT intantiated.
        //
        // NOTE: CommandMethod has overloads where you can provide helpid and
        // context menu.
        [Autodesk.AutoCAD.Runtime.CommandMethod(nameof(LorriToCommandT.ELLERIA_StructureQuantity))]
        public void Execute()
        {
            // Failures are only logged here; unlike the other commands, no dialog or command-line
            // message is shown to the user.
            try
            {
                if (!licService.CheckLic())
                    return;
                // A failed licence check returns silently, without logging a start or end entry.
                logService.Inf(StartingCommand + string.Format(startCMD, Version) + "\n");

                // We need to call the CadCode
                callAcadCMD(startStructureCMD);

                // SendStringToExecute queues the string rather than running it, so this end entry
                // is written before the Lisp routine actually runs.
                logService.Inf(EndingCommand + string.Format(endCMD, Version) + "\n");
            }
            catch (System.Exception ex)
            {
                logService.Err(FailedCommand + ex.Message + "\n");
            }
        }

        private void callAcadCMD(string startCMD)
        {
            // An empty string sends nothing, which avoids queuing a bare newline that would repeat
            // the last command.
            if (startCMD != "")
            {
                // The trailing newline submits the input. Trim drops stray whitespace that would
                // otherwise act as an extra Enter.
                doc.SendStringToExecute(startCMD.Trim() + "\n", true, false, true);
            }
        }
    }
}
