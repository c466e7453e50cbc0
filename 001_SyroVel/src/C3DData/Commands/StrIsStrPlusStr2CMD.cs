/*
 * Runs the ELLERIA_StrIsStrPlusStr2 command. After a licence check, it sends a LISP expression to
 * the active document's command line. If c3d.mnl can be found and c:t+t is not yet defined, the
 * expression prints Initializing and loads TEXTS; then t+t is entered as a command.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;
using System.Reflection;

namespace SyroVel.C3DData.Commands
{
    public class StrIsStrPlusStr2CMD : IC3DCMD
    {
        /// <summary>
        /// The assembly location is unescaped through a UriBuilder, so encoded characters such as
        /// %20 become plain text before the directory is taken.
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);

                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
        public Version Version { get; set; } = new(2024, 1, 1);

        private readonly Document _activeDoc;
        private readonly ILogService _logService = App.GetService<ILogService>();
        private readonly ILicService _licService = App.GetService<ILicService>();

        public StrIsStrPlusStr2CMD()
        {
            // The document is captured at construction, so the LISP goes to the document that was
            // active at that time.
            _activeDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod("ELLERIA_StrIsStrPlusStr2")]
        public void Execute()
        {
            try
            {
                if (!_licService.CheckLic()) return;

                _logService.Inf($"{SD.COMMON_CMD_START_MSG}{string.Format(SD.C3DIL_CMD_START_MSG, Version)}\n");
                string lastLispAboutSTRIStrPlusString2 = @"(if (and (findfile ""c3d.mnl"") (null c:t+t)) (progn (princ ""Initializing... "")(load""TEXTS"")) ) t+t";
                SendCmd(lastLispAboutSTRIStrPlusString2);
                _logService.Inf($"{SD.COMMON_CMD_END_MSG}{string.Format(SD.C3DIL_CMD_END_MSG, Version)}\n");
            }
            catch (System.Exception e)
            {
                _logService.Err($"{SD.ERR_DETAIL_ERR_MSG} {e.Message}\n");
            }
        } /////////////////////////////////////////////////////////////////

        private void SendCmd(string lisp)
        {
            if (lisp != "")
            {
                // The trailing space acts as Enter and submits the expression. The string is
                // queued, so it runs after Execute has returned and logged its end message.
                _activeDoc.SendStringToExecute($"{lisp.Trim()} ", true, false, true);
            }
        } ///////////////////////////////////////////////////////////////
    }
}
