/*
 * Exposes a LISP function that takes a pipe's object id as its first argument and returns the name
 * of the pipe network it belongs to as a one-element result buffer. The id is opened inside a
 * transaction from the data-access service, and the name is wrapped as text through
 * ObjectToTypedValue. A failure before the value is added is logged and shown in a dialog, and
 * leaves the returned buffer empty.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace SyroVel.C3DData.Commands
{
    public class GetPipeNetInfCMD
    {
        #region Fields

        private const string VERSION_MSG = "LorriTo Civil3DIL Get Pipe Net Inf, version: {0}";
        private const string CMD_NAME = "TCAD_GetPipeNetInf";
        private const string SUCCESS_MSG = "The command was successfully completed";
        private const string FAILED_MSG = "Failed to operate the command.";
        private const string END_MSG = "End of command: ";
        private string msgTitle;
        public System.Version Version { get; set; } = new System.Version(2024, 1, 1);
        #endregion
        // Main services.

        private readonly ILogService? ls = App.GetService<ILogService>();
        private readonly IC3DDataAccess c3dda = App.GetService<IC3DDataAccess>();
        private readonly IDialogService ds = App.GetService<IDialogService>();

        private readonly Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        public GetPipeNetInfCMD()
        {
            ed.WriteMessage(string.Format(VERSION_MSG, this.Version) + "\n");
            msgTitle = SD.APP_NAME + ": " + CMD_NAME;
        }

        /// <summary>
        /// Entry point 
        /// </summary>
        [LispFunction(CMD_NAME)]
        public ResultBuffer Execute(ResultBuffer args)
        {
            ResultBuffer results = new();
            string Result = string.Empty;
            try
            {
                #region 1. validate input parameters
                // Only the first argument is read. A missing argument list, an empty one, or a
                // first value that is not an ObjectId throws here and is handled by the catch, so
                // no name is returned.
                var arg1 = (TypedValue)args.AsArray().GetValue(0);
                var arg23Id = (ObjectId)arg1.Value;
                #endregion

                #region 2. Execution
                //-- Start --
                using Transaction tr = c3dda.StartTransaction(out var isDiag, false);
                // Get BlockTableRecord for model space
                CivilDocument currentDoc = CivilApplication.ActiveDocument;
                // Get Block table record of active document.
                BlockTableRecord btr;
                BlockTable bt =
                    tr.GetObject(c3dda.GetActiveDocBlockTableId(), OpenMode.ForRead)
                        as BlockTable;
                using (btr = c3dda.GetBlockTableRec(tr, bt, OpenMode.ForWrite))
                {
                    // Opened with openErased set to true, so an erased pipe still yields its
                    // network name. If the id is not a Pipe, the as-cast gives null and Result
                    // stays the empty string.
                    Pipe pipe = tr.GetObject(arg23Id, OpenMode.ForRead, true) as Pipe;
                    if (pipe != null)
                    {
                        Result = pipe.NetworkName;
                    }
                }
                // Committed only when the service reports isDiag; otherwise the transaction is
                // disposed uncommitted when the using scope ends.
                if (isDiag) tr.Commit();

                //-- End --
                #endregion
                #region 3. Prepare Return data, must be Result Buffer
                results.Add((TypedValue)ObjectToTypedValue.Convert(Result));
                #endregion Compelted. 
                ed.WriteMessage(SUCCESS_MSG);
                ls?.Inf("End of command: " + string.Format(VERSION_MSG, this.Version) + "\n");
            }
            catch (System.Exception ex)
            {
                ls?.Err("The error: " + ex.Message + "\n");
                ds.ShowErr(msgTitle, FAILED_MSG);
                ed.WriteMessage(FAILED_MSG);
            }
            // Returned on both paths; on success it holds a single text value, which may be empty.
            return results;
        }
    }

}
