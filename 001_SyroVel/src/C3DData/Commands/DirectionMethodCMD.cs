/*
 * Registers a command that, after a license check, queues a LISP expression on the active
 * document. The expression loads a VLX package only if the direction_method function is not yet
 * defined, then invokes it. SendStringToExecute queues the string rather than running it at once,
 * so the end-of-command log line is written before the LISP runs, and errors raised by the LISP
 * itself never reach this catch block.
 */
using System;
using System.IO;
using System.Reflection;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class DirectionMethodCMD : IC3DCMD
    {
        const string CMD = "ELLERIA_DirectionMethod";   // Command name

        private readonly Document _doc;
        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly ILicService _lic = App.GetService<ILicService>();
        private Version _version = new(2024, 1, 1);   // Command version
        public string AssemblyDirectory
        {
            get
            {
                // Round-tripping the location through a URI and unescaping its path, e.g.
                // C:\Tools\My Addin\a.dll becomes C:/Tools/My%20Addin/a.dll and then C:/Tools/My
                // Addin/a.dll, yields the folder C:\Tools\My Addin.
                UriBuilder uri = new(Assembly.GetExecutingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        const string _lspCommand = "(if (null c:direction_method) (progn (princ \"Initializing... \")(load\"C3d-Pipe-Quant.vlx\"))) direction_method";   // Directionmethod lsp commandn

        public Version Version { get => _version; set => _version = value; }
        public DirectionMethodCMD()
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

                _log.Inf("start of command: " + "LorriTo Civil3DIL Direction Method, version: " + Version + "\n");   // Log start command
                RunDirectionMethod(_lspCommand);
                _log.Inf("End of command: " + "LorriTo Civil3DIL Direction Method, version: " + Version + "\n");   // Log end command
            }
            catch (System.Exception ex)
            {
                _log.Err("Failed to operate the command." + ex.Message + "\n");   // Log error
            }
        }

        private void RunDirectionMethod(string lspCommand)
        {
            if (lspCommand != "")
            {
                // The trailing newline acts as Enter; the flags activate the document, do not wrap
                // up an inactive document, and echo the command.
                _doc.SendStringToExecute(lspCommand.Trim() + "\n", true, false, true);
            }
        }
    }
}
