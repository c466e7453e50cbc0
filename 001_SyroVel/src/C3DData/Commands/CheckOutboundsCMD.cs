/*
 * Licensed command that queues a LISP expression on the active document. If
 * c:mt_structure_quantity is not defined, the expression prints a message and loads
 * C3d-Pipe-Quant.vlx, then evaluates mt_id_obj_err. The expression is queued through
 * SendStringToExecute, so it runs only after Execute has returned and logged its end.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class CheckOutboundsCMD
    {
        private const string _title = "LorriTo Civil3DIL Structure Quantity, version: {0}";
        private const string _cmdName = "ELLERIA_CheckOutbounds";
        private const string _lispCmd = "(if (null c:mt_structure_quantity) (progn (princ \"Initializing... \")(load\"C3d-Pipe-Quant.vlx\"))) mt_id_obj_err";
        private const string _msgFailed = "Failed to operate the command.";
        private const string _msgStart = "start of command: ";
        private const string _msgEnd = "End of command: ";
        private readonly ILogService _s;
        private readonly ILicService _lc;
        private readonly Document _od;
        /// <summary>
        /// UnescapeDataString turns percent-escapes in the URI path back into characters, such as
        /// %20 into a space, before the folder is taken.
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().Location;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
        public CheckOutboundsCMD()
        {
            // The document is captured at construction, and commands are later sent to it.
            _od = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            _s = App.GetService<ILogService>();
            _lc = App.GetService<ILicService>();
        }
        private Version _v = new Version(2024, 1, 1);
        public Version Version { get => _v; set => _v = value; }

        [CommandMethod(_cmdName)]
        public void Execute()
        {
            try
            {
                // validate license
                if (!_lc.CheckLic())
                {
                    return;
                }

                _s.Inf(_msgStart + string.Format(_title, Version) + "\n");
                
                SendCommand(_lispCmd);
                
                _s.Inf(_msgEnd + string.Format(_title, Version) + "\n");
            }
            catch (System.Exception ex)
            {
                // Errors are only logged; no dialog or command-line message is shown.
                _s.Err(_msgFailed + ex.Message + "\n");
            }
        }
        /// <summary>
        /// An empty string sends nothing. The trailing space submits the expression, and the flags
        /// activate the document and echo the command.
        /// </summary>
        private void SendCommand(string command)
        {
            if (command != "")
            {
                _od.SendStringToExecute(command.Trim() + " ", true, false, true);
            }
        }
    }
}
