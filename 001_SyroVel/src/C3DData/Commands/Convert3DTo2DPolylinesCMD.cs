/*
 * Registers an AutoCAD command that, once the license check passes, queues the Civil 3D command
 * converting 3D polylines to 2D and logs around it. The native command is only queued, so it runs
 * after Execute returns and after the end line has been logged.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.Services;
using System;
using System.IO;
using System.Reflection;

using AcadDoc = Autodesk.AutoCAD.ApplicationServices.Document;
using AcadEd = Autodesk.AutoCAD.EditorInput.Editor;

namespace SyroVel.C3DData.Commands
{
    public class Convert3DTo2DPolylinesCMD : IC3DCMD
    {
        /// <summary>
        /// Sent to the command line as is; the underscore selects the untranslated global command
        /// name.
        /// </summary>
        private const string CommandEnd = "_AeccConvert3dPolys";

        private const string

            CMD_FAILED = "Failed to operate the command.",

            ASSEMBLY = @"LorriTo Civil3DIL Convert 3D To 2D Polylines, version: {0}",

            CMD = "ELLERIA_Convert3DTo2DPolylines",

            INF_CM_START = "start of command: ",

            INF_CM_END = "End of command: ";

        private readonly AcadDoc AcadActiveDoc;

        public string AssemblyDirectory => Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().Location).Path));

        /// <summary>
        /// Defaults to 2024.1.1 and appears in the start and end log lines.
        /// </summary>
        public Version Version { get => mVersion; set => mVersion = value; }


        private readonly ILogService srvLog = App.GetService<ILogService>();

        private readonly ILicService srvLic = App.GetService<ILicService>();

        private Version mVersion = new Version(2024, 1, 1);

        public Convert3DTo2DPolylinesCMD()
        {
            AcadActiveDoc = Application.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod(CMD)]
        public void Execute()
        {

            try
            {
                if (!srvLic.CheckLic())
                {
                    return;
                }

                srvLog.Inf(INF_CM_START + String.Format(ASSEMBLY, Version) + SD.INLINE_SEPARATOR);

                OperateCommand(CommandEnd);

                srvLog.Inf(INF_CM_END + String.Format(ASSEMBLY, Version) + SD.INLINE_SEPARATOR);
            }
            catch (System.Exception ex)
            {
                // Errors are logged; the user gets no editor message or dialog from this command.
                srvLog.Err(CMD_FAILED + ex.Message + SD.INLINE_SEPARATOR);
            }
        }

        private void OperateCommand(string cmd)
        {

            if (cmd != "")
            {
                // Trim drops stray spaces, and the single space appended then submits the command
                // like pressing Enter.
                AcadActiveDoc.SendStringToExecute(cmd.Trim() + " ", true, false, true);
            }
        }

    }
}
