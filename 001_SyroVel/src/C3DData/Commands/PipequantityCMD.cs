/*
 * Starts a pipe quantity routine from the drawing's folder. After the licence check and the start
 * log, it resolves the active drawing's file path and makes sure that folder is on the AutoCAD
 * support path. It then queues a NETLOAD and the pipe quantity command to the document's command
 * line. SendStringToExecute only queues input, so both commands run after Execute returns, and the
 * end log line marks the queuing, not completion. LoadApp and CheckIfDrwExist wrap the host's
 * application loader and file search, each re-reading the active document.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.Models.PSCMD;
using SyroVel.Services;
using System;
using System.IO;
using System.Reflection;

namespace SyroVel.C3DData.Commands
{
    public class PipequantityCMD : IC3DCMD
    {
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly ILicService licSrv = App.GetService<ILicService>();
        /// <summary>
        /// This document is captured in the constructor, and SendCommand always targets it, even if
        /// another document becomes active later.
        /// </summary>
        private readonly Document acDoc;
        private Version version = new Version(2024, 1, 1);
        /// <summary>
        /// The assembly location goes through UriBuilder and UnescapeDataString so escaped
        /// characters such as %20 become plain text before the folder is taken.
        /// </summary>
        public string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
        public Version Version { get => version; set => version = value; }

        private const string cmdMsg = "LorriTo Civil3DIL Pipe quantity, version: {0}";
        private const string cmdName = "ELLERIA_Pipequantity";
        private const string pipeQuantityCmd = "mt_pipe_quantity ";
        private const string failMsg = "Failed to operate the command.";
        private const string startMsg = "start of command: ";
        private const string endMsg = "End of command: ";

        public PipequantityCMD()
        {
            acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        }

        [CommandMethod("ELLERIA_Pipequantity")]
        public void Execute()
        {
            try
            {
                if (!licSrv.CheckLic())
                    return;

                logService.Inf("start of command: " + string.Format(cmdMsg, Version) + Environment.NewLine);

                _ = AssemblyDirectory;
                string drwName = GetCurrentFilePath();

                // GetCurrentFilePath yields a full file name, so its directory is what gets added
                // to the support path, which lets the host find files that sit beside the drawing
                // by name alone.
                ACLoadDynamicApp(Path.GetDirectoryName(drwName));

                // загружаем наш плагин

                SendCommand("NETLOAD ");

                // запускаем нашу команду
                SendCommand(pipeQuantityCmd);

                logService.Inf("End of command: " + string.Format(cmdMsg, Version) + Environment.NewLine);
            }
            catch (System.Exception ex)
            {
                logService.Err("Ошибка выполнения команды:" + ex.Message + Environment.NewLine);
            }
        }

        private void SendCommand(string cmd)
        {
            if (cmd != "")
            {
                // Trimming and appending a newline makes each string submit as one command line
                // entry. The flags activate the document, leave inactive documents alone and echo
                // the input. An empty string queues nothing.
                acDoc.SendStringToExecute((cmd.Trim() + Environment.NewLine), true, false, true);
            }
        }

        private void ACLoadDynamicApp(string curDir)
        {
            // Preferences is the COM preferences object, used late-bound through dynamic. Its
            // Files.SupportPath is a single ';'-separated string.
            dynamic profile = Application.Preferences;
            string[] dirs = ((string)profile.Files.SupportPath).Split(';');
            bool pathExist = false;

            foreach (string dir in dirs)
            {
                // Both sides are expanded to full paths and stripped of one trailing backslash
                // before a case-insensitive compare, so C:\Dwg\ and c:\dwg count as the same
                // entry.
                if (string.Compare(Path.GetFullPath(curDir).TrimEnd('\\'), Path.GetFullPath(dir).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    pathExist = true;
                }
            }

            if (!pathExist)
            {
                // The folder is appended only when no entry matched, so repeated runs from the
                // same drawing don't add duplicates.
                profile.Files.SupportPath += ";" + curDir;
            }
        }

        private void LoadApp(string localC3DFileName)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The module path is handed to the host loader with the on-command-invocation load
            // reason.
            HostApplicationServices.Current.LoadApplication(localC3DFileName, ApplicationLoadReasons.OnCommandInvocation, true, true);
        }

        private bool CheckIfDrwExist(string drwName)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // FindFile resolves the name through the host's search locations. The result counts
            // only when it is non-empty and the file exists on disk.
            string fileLocalC3DPath = HostApplicationServices.Current.FindFile(drwName, acDoc.Database, FindFileHint.Default);

            if (!string.IsNullOrEmpty(fileLocalC3DPath) && System.IO.File.Exists(fileLocalC3DPath))
            {
                return true;
            }
            return false;
        }

        private string GetCurrentFilePath()
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // For a saved drawing the document name is already a path. FindFile returns it
            // resolved, and Execute then takes its directory.
            return HostApplicationServices.Current.FindFile(acDoc.Name, acDoc.Database, FindFileHint.Default);
        }
    }
}
