/*
 * Runs as an AutoCAD command that, after a license check, asks for an .xlsx path, gathers the
 * alignments of the active Civil 3D document inside a transaction from IC3DDataAccess, and passes
 * them with the path to HTM.PlotTables. Failures inside the transaction are logged, wrapped and
 * rethrown. The outer handler then logs again, shows an error dialog and prints a failure line in
 * place of the success lines. Services and the Editor are resolved when the object is built, so
 * they belong to the document active at that moment.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using SyroVel.Services;
using System;
using System.Collections.Generic;
using SysVer = System.Version;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class ExportAlignmentPrpertiesCmd : IC3DCMD
    {
        public SysVer Version
        {
            get => _version;
            set => _version = value;
        }

        const string VersString = "LorriTo Civil3DIL Export Alignment Prperties, version: {0}";
        const string CmdName = "TCAD_ExportAlignmentPrperties";
        const string SuccesfulResStr = "The command was successfully completed";
        const string FailedCmdStr = "Failed to operate the command.";
        const string StartCmdStr = "start of command: ";
        const string EndCmdStr = "End of command: ";
        const string ResultSavedStr = "Export result saved to: ";

        readonly ILogService _log = App.GetService<ILogService>();
        readonly ILicService _lic = App.GetService<ILicService>();
        readonly IDialogService _diag = App.GetService<IDialogService>();
        private readonly IC3DDataAccess _c3dData = App.GetService<IC3DDataAccess>();

        readonly string _dialogTitle;

        SysVer _version = new(2024, 1, 1);

        /// <summary>
        /// Taken from the document that is active when the instance is created; all command-line
        /// messages of this command go to that Editor.
        /// </summary>
        readonly Editor _ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        public ExportAlignmentPrpertiesCmd()
        {
            _ed.WriteMessage(string.Format(VersString, Version) + Environment.NewLine);

            _dialogTitle = SD.APP_NAME + " - Export Alignments' Properties Data";
        }

        [CommandMethod(CmdName)]
        public void Execute()
        {
            try
            {
                if (!_lic.CheckLic())
                {
                    return;
                }

                _log.Inf(StartCmdStr + string.Format(VersString, Version) + Environment.NewLine);

                string filename = _diag.SaveFileDialogShow("Select result file", "Excel file (*.xlsx)|*.xlsx");
                // A null or empty name means the save dialog was dismissed, so the command ends
                // before any transaction is opened and without an end log entry.
                if (string.IsNullOrEmpty(filename))
                {
                    return;
                }

                List<Autodesk.Civil.DatabaseServices.Alignment> alignments = new();

                // isOwn reports whether this call started the transaction; only then is it
                // committed below, leaving an existing outer transaction to its owner.
                using var tr = _c3dData.GetTransaction_v2(out bool isOwn);
                try
                {
                    CivilDocument cdoc = CivilApplication.ActiveDocument;

                    // The alignments are opened for read through their ids, which needs the active
                    // transaction, and PlotTables uses them before that transaction ends.
                    PopulateAlignments(cdoc, ref alignments);

                    HTM htm = new(alignments);
                    htm.PlotTables(filename);
                }
                catch (Exception ex)
                {
                    _log.Err(ex.Message ?? "");
                    throw new Exception("Failed to export alignments properties." + ex.Message);
                }
                finally
                {
                    // Runs even when reading or plotting threw, so an owned transaction is still
                    // committed before the wrapped exception reaches the outer catch.
                    if (isOwn)
                        tr.Commit();
                }

                CmdMsgString(ResultSavedStr + filename);
                _ed.WriteMessage("\r\n" + SuccesfulResStr);

                _log.Inf(EndCmdStr + string.Format(VersString, Version) + Environment.NewLine);
            }
            catch (Exception e)
            {
                // handle exception
                _log.Err("Failed to operate the command." + e.Message + Environment.NewLine);
                _diag.ShowErr(_dialogTitle, FailedCmdStr);
                _ed.WriteMessage("\r\nFailed to operate the export alignments properties command.");
            }
        }
        void CmdMsgString(string v)
        {
            _ed.WriteMessage(Environment.NewLine + v + Environment.NewLine);
        }
        /// <summary>
        /// Adds each id that opens as an Alignment and skips any other object; with five ids of
        /// which four are alignments, four are added and the final log line reports 4.
        /// </summary>
        private void PopulateAlignments(CivilDocument cdoc, ref List<Autodesk.Civil.DatabaseServices.Alignment> alignments)
        {
            foreach (var e in cdoc.GetAlignmentIds())
            {
                var alg = e.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;
                if (alg != null)
                {
                    alignments.Add(alg);
                    _log.Inf($"added to the list: {alg.DisplayName}" + Environment.NewLine);
                }
            }

            _log.Inf($"added length list: {alignments.Count}" + Environment.NewLine);
        }
    }
}
