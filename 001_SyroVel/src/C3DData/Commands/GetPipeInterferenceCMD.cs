/*
 * Defines an AutoCAD command that checks the license, sets three system variables and opens a
 * transaction through the data-access service. It reports the outcome to the editor, the log and
 * the dialog service. ObjectToTypedValue, also used by the pipe-network LISP function, turns
 * strings, null and collections into LISP-ready data.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;

namespace SyroVel.C3DData.Commands
{
    public class GetPipeInterferenceCMD
    {
        #region Fields

        private const string VERSION_MSG = "LorriTo Civil3DIL Get Pipe Interference, version: {0}";
        private const string CMD_NAME = "TCAD_GetPipeInterference";
        private const string SUCCESS_MSG = "The command was successfully completed";
        private const string FAILED_MSG = "Failed to operate the command.";
        private const string START_MSG = "start of command: ";
        private const string END_MSG = "End of command: ";
        private string msgTitle;
        public System.Version Version { get; set; } = new System.Version(2024, 1, 1);
        #endregion
        // Main services.

        private readonly ILogService? ls = App.GetService<ILogService>();
        private readonly IDataIOService? dataio = App.GetService<IDataIOService>();
        private readonly IPLSrv? pl = App.GetService<IPLSrv>();
        private readonly ILicService lic = App.GetService<ILicService>();
        private readonly IC3DDataAccess c3dda = App.GetService<IC3DDataAccess>();
        private readonly IDialogService ds = App.GetService<IDialogService>();

        // Path for configurations.
        private readonly string configsPath =
            System.IO.Path.Combine(AppPath.AppDataC3DILDir, "GetPipeInterferenceConfigs.json") ?? "";

        /// <summary>
        /// Captured once at construction, so messages go to the document that was active when the
        /// instance was created.
        /// </summary>
        private readonly Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

        public GetPipeInterferenceCMD()
        {
            ed.WriteMessage(string.Format(VERSION_MSG, this.Version) + "\n");
            msgTitle = SD.APP_NAME + ": " + CMD_NAME;
        }

        /// <summary>
        /// Entry point of the command
        /// </summary>
        [CommandMethod(CMD_NAME)]
        public void Execute()
        {
            ResultBuffer results = new();
            string Result = string.Empty;
            try
            {
                // A failed license check returns silently; nothing is logged or written to the
                // editor.
                if (!lic.CheckLic())
                    return;
                ls?.Inf("Start of the " + string.Format(VERSION_MSG, this.Version) + "\n");

                // Each call sets a system variable directly.
                Application.SetSystemVariable("roundtrip", 0);
                Application.SetSystemVariable("peditaccept", 1);
                Application.SetSystemVariable("cmdecho", 0);

                // isDiag is an out value from the data-access service; the transaction is
                // committed only when it is true, otherwise the using declaration disposes it
                // uncommitted at the end of the try block.
                using var tr = c3dda.StartTransaction(out var isDiag, false);

                if (isDiag) tr.Commit();

                results.Add((TypedValue)ObjectToTypedValue.Convert(Result));

                ed.WriteMessage(SUCCESS_MSG);
                ls?.Inf("End of the " + string.Format(VERSION_MSG, this.Version) + "\n");
            }
            catch (System.Exception ex)
            {
                // Any exception above, including from the license or system variable calls, is
                // reported to the log, to an error dialog titled with msgTitle, and to the editor.
                ls?.Err("The error: " + ex.Message + "\n");
                ds.ShowErr(msgTitle, FAILED_MSG);
                ed.WriteMessage(FAILED_MSG);
            }
        }
    }

    public static class ObjectToTypedValue
    {
        public static object Convert(string value)
        {
            return new TypedValue((int)LispDataType.Text, value);
        }

        /// <summary>
        /// Null becomes a LISP nil, a non-string collection becomes a ResultBuffer filled item by
        /// item, and a string reaches the else branch and is wrapped as text. Strings are excluded
        /// from the collection test because a string is itself enumerable and would otherwise be
        /// split into characters.
        /// </summary>
        public static object Convert(object value)
        {
            if (value == null)
            {
                return new TypedValue((int)LispDataType.Nil); // Data type LispDataType.Nil 
            }
            else if (value is System.Collections.IEnumerable enumerable && value is not string)
            {
                var resbuf = new ResultBuffer();
                AddItems(resbuf, enumerable);

                return resbuf;
            }
            else
            {
                return Convert(value as string);
            }
        }

        /// <summary>
        /// Each item goes back through the object overload, so it is classified by the same null,
        /// collection and string rules.
        /// </summary>
        private static void AddItems(ResultBuffer resbuf, System.Collections.IEnumerable items)
        {
            foreach (object item in items)
                resbuf.Add(Convert(item));
        }
    }
}
