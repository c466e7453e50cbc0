/*
 * Exports both ends of each pipe in the active drawing's pipe networks to a semicolon-separated
 * text file beside the plug-in assembly, then starts Notepad with that file's folder. Execute
 * wraps the export with the licence check, start and end logging and the error dialog.
 * MTPipesIElevation does the work inside a transaction from the data-access service, builds the
 * whole text in memory and writes it in one call. Each pipe yields two lines whose Z values are
 * lowered by half the inner diameter.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace SyroVel.C3DData.Commands
{
    public class PipesElevationCMD : IC3DCMD
    {
        private readonly ILogService logService = App.GetService<ILogService>();
        private readonly ILicService licSrv = App.GetService<ILicService>();
        private readonly IC3DDataAccess c3dDataAccess = App.GetService<IC3DDataAccess>();
        private readonly IDialogService dialogService = App.GetService<IDialogService>();

        /// <summary>
        /// This is the output file next to the plug-in assembly; each run replaces its contents.
        /// </summary>
        private readonly string filepath = Path.Combine(AppPath.AssemblyDir, "PipesElevation.txt") ?? "";
        /// <summary>
        /// The editor is taken from the document active at construction, so creating this class
        /// needs an open document.
        /// </summary>
        private readonly Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private string msgCaption;
        private const string cmdMsg = "LorriTo Civil3DIL Pipes Elevation, version: {0}";
        private const string cmdName = "ELLERIA_PipesElevation";
        private const string successMsg = "The command was successfully completed";
        private const string failMsg = "Failed to operate the command.";
        private const string startMsg = "start of command: ";
        private const string endMsg = "End of command: ";
        private const string elevationFailMsg = "Failed operate pipes elevation: ";
        private Version version = new Version(2024, 1, 1);
        public Version Version { get => version; set => version = value; }
        public PipesElevationCMD()
        {
            ed.WriteMessage(string.Format(cmdMsg, Version) + Environment.NewLine);
            msgCaption = SD.APP_NAME + " . " + OutputStrings.CMD_PIPESELEVATION;
        }

        [CommandMethod("ELLERIA_PipesElevation")]
        public void Execute()
        {
            try
            {
                if (!licSrv.CheckLic())
                    return;

                logService.Inf(startMsg + string.Format(cmdMsg, Version) + Environment.NewLine);

                // Errors inside this method are logged there and rethrown, so a failed export
                // is reported as a failure; a viewer that fails to start after the file is
                // written is only logged.
                MTPipesIElevation();

                ed.WriteMessage("The command was successfully completed");

                logService.Inf(endMsg + string.Format(cmdMsg, Version) + Environment.NewLine);
            }
            catch (System.Exception ex)
            {
                logService.Err("Ошибка выполнения команды:" + ex.Message + Environment.NewLine);
                dialogService.ShowErr(msgCaption, "Failed to operate the command.");
                ed.WriteMessage("");
            }
        }

        public void MTPipesIElevation()
        {
            try
            {
                string answer = string.Empty;

                // Through comitTrans, the service tells this method whether to commit. The using
                // block disposes the transaction either way.
                using (Transaction trans = c3dDataAccess.GetTransaction(out bool comitTrans, false))
                {
                    // All pipe networks of the active Civil 3D document are walked. If there are
                    // none, an empty file is still written.
                    ObjectId[] pipeNetIds = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument.GetPipeNetworkIds();
                    foreach (ObjectId pipeNetId in pipeNetIds)
                    {
                        Network pipeNet = trans.GetObject(pipeNetId, OpenMode.ForWrite) as Network;
                        ObjectIdCollection pipeIds = pipeNet.GetPipeIds();

                        foreach (ObjectId pipeId in pipeIds)
                        {
                            Pipe pipe = trans.GetObject(pipeId, OpenMode.ForRead) as Pipe;

                            // The as cast yields null for objects that aren't pipes, and those are
                            // skipped.
                            if (pipe == null)
                                continue;

                            Autodesk.AutoCAD.Geometry.Point3d startPoint = pipe.StartPoint;
                            Autodesk.AutoCAD.Geometry.Point3d endPoint = pipe.EndPoint;
                            double innerDiameter = pipe.InnerDiameterOrWidth;
                            double outerDiameter = pipe.OuterDiameterOrWidth;
                            string pipename = pipe.Name;

                            // Half the inner diameter is subtracted from each end's Z, taking the
                            // point as the centre of the section. For example, an inner diameter
                            // of 0.6 and a start Z of 12.40 give a startz of 12.10.
                            var innerWallRadius = (innerDiameter) / 2;
                            double startz = startPoint.Z - innerWallRadius;
                            double endz = endPoint.Z - innerWallRadius;
                            // Each pipe gives two records, start then end. The fields are name,
                            // inner diameter, X, Y, lowered Z, handle, cover at that end and wall
                            // thickness, each record ending in \n. Interpolation uses the current
                            // culture, so decimal separators follow the machine's settings.
                            var text = $"{pipename};{innerDiameter};{startPoint.X};{startPoint.Y};{startz};{pipe.Handle.ToString()};{pipe.CoverOfStartPoint};{pipe.WallThickness}\n";
                            text += $"{pipename};{innerDiameter};{endPoint.X};{endPoint.Y};{endz};{pipe.Handle.ToString()};{pipe.CoverOfEndpoint};{pipe.WallThickness}\n";

                            answer += text;
                        }
                    }

                    // The file is written only after every network has been read, and an existing
                    // file is overwritten.
                    File.WriteAllText(filepath, answer);
                    FileInfo file = new FileInfo(filepath);
                    // Notepad receives the folder of the written file as its argument.
                    Process.Start(@"notepad.exe", file.Directory.FullName);
                    ed.WriteMessage("The file was saved in the folder {0}", filepath);
                    // The commit comes after the file write and the Notepad launch, so an
                    // exception from either leaves the transaction to be disposed without
                    // committing.
                    if (comitTrans)
                        trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                logService.Err(elevationFailMsg + ex.Message + Environment.NewLine);
                // Every error is logged with the elevation prefix first. Only non-Win32 exceptions
                // reach Execute's handler, which shows the error dialog.
                if (ex is not System.ComponentModel.Win32Exception)
                    throw;
            }
        }
    }
}
