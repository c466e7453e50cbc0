/*
 * Runs the Convert Axis tool: after a license check it builds a fresh ConvertToAxisVM, hands it to
 * the presentation service to show the dialog, and saves the view model's settings only when that
 * call returns true. Log lines go to the log service and status text goes to the active editor,
 * while failures also raise an error dialog. The finally block closes the view model's window
 * however the run ends, and the Close and ExecFc handlers close that same window from the dialog
 * side.
 */
using System;
using System.IO;
using System.Windows;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;

using AcadDoc = Autodesk.AutoCAD.ApplicationServices.Document;
using AcadEd = Autodesk.AutoCAD.EditorInput.Editor;

using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace SyroVel.C3DData.Commands
{
    public class ConvertAxisCMD : IC3DCMD
    {
        private const string

            CMD_FAILED = "Failed to operate the command.",

            ASSEMBLY = @"LorriTo Civil3DIL Convert Axis By Objects, version: {0}",

            CMD = "ELLERIA_ConvertAxis",

            CMD_HAS_COMPLETED = "The command was successfully completed",

            INF_CM_START = "start of command: ",

            INF_CM_END = "End of command: ";

        public Version Version { get => mVersion; set => mVersion = value; }

        private ConvertToAxisVM vmFcConvertAxis;

        private readonly ILogService srvLog = App.GetService<ILogService>();

        private readonly IDataIOService srvDataIO = App.GetService<IDataIOService>();
        private readonly IPLSrv srvPL = App.GetService<IPLSrv>();

        private readonly ILicService srvLic = App.GetService<ILicService>();

        private readonly IDialogService srvDialogs = App.GetService<IDialogService>();

        private Version mVersion = new Version(2024, 1, 1);

        private readonly string dcim = Path.Combine(AppPath.AppDataC3DILDir, @"localization\dcim.json") ?? "";

        /// <summary>
        /// Evaluated as a field initializer, so messages go to the editor of the document active
        /// when the instance was constructed.
        /// </summary>
        private readonly AcadEd acadEd = Application.DocumentManager.MdiActiveDocument.Editor;

        private string msgBoxTitle;

        public ConvertAxisCMD()
        {
            // The version banner is printed when the instance is constructed, not on each run of
            // the command.
            acadEd.WriteMessage(String.Format(ASSEMBLY, Version) + SD.INLINE_SEPARATOR);
            msgBoxTitle = SD.APP_NAME + " - " + CMD;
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

                // A new view model is built on every run, so this object reuses no dialog state
                // from an earlier run.
                vmFcConvertAxis = new ConvertToAxisVM();

                // On a false result, settings are not written and no completion message appears,
                // but the end line is still logged.
                if (srvPL.ShowConvertAxis(vmFcConvertAxis))
                {
                    vmFcConvertAxis.WriteSettings();
                    acadEd.WriteMessage(CMD_HAS_COMPLETED);
                }

                srvLog.Inf(INF_CM_END + String.Format(ASSEMBLY, Version) + SD.INLINE_SEPARATOR);
            }
            catch (Exception ex)
            {
                srvLog.Err(CMD_FAILED + ex.Message + SD.INLINE_SEPARATOR);
                srvDialogs.ShowErr(msgBoxTitle, "Unable to convert Axis.");
                acadEd.WriteMessage(CMD_FAILED);
            }
            finally
            {
                // Runs after success, cancel and failure alike; CloseFetchWindow's null checks
                // cover a view model that was never created or that has no window.
                CloseFetchWindow();
            }
        }

        #region Fetch Command

        private bool CanClose(object p)
        {
            return true;
        }

        private void Close(object p)
        {
            try
            {
                CloseFetchWindow();
            }
            catch (Exception ex)
            {
                // Uses vmFcConvertAxis, which Execute sets before the dialog is shown.
                srvLog.Err(vmFcConvertAxis.GetDialogTitle() + " - Close." + ex.Message + SD.INLINE_SEPARATOR);
            }
        }

        private bool CanExecFc(object p)
        {
            return true;
        }

        private void ExecFc(object p)
        {
            try
            {

                // CanEx returns true, so this guard does not stop the handler.
                if (!CanEx())
                {
                    return;
                }

                ((Window)vmFcConvertAxis.Window).Close();
                acadEd.WriteMessage(CMD_HAS_COMPLETED);
                srvLog.Inf(INF_CM_END + String.Format(ASSEMBLY, Version) + SD.INLINE_SEPARATOR);
            }
            catch (System.Exception ex)
            {
                srvLog.Err(CMD_FAILED + ex.Message + SD.INLINE_SEPARATOR);
                acadEd.WriteMessage(CMD_FAILED);
            }
        }

        private bool CanEx()
        {
            return true;
        }

        private void CloseFetchWindow()
        {
            // The view model holds its window untyped, and it is cast to a WPF Window here so that
            // Close can be called.
            if (vmFcConvertAxis != null && vmFcConvertAxis.Window != null)
            {
                ((Window)vmFcConvertAxis.Window).Close();
            }

        }
        #endregion
    }

}
