/*
 * Registers an AutoCAD command that, after a license check, builds a view model for the
 * points-report dialog and shows it through the presentation service. A true result from the
 * dialog prints a success line to the command line. The finally block always runs the same cleanup
 * in order: persist the dialog's settings, log the end line, close the window. Exceptions are
 * reported three ways: to the log, to an error dialog and to the command line.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Services.Dialogs;
using SyroVel.Utils;
using System;
using System.IO;
using System.Windows;
using C3D = Autodesk.Civil.ApplicationServices;
using Do = Autodesk.AutoCAD.DatabaseServices;
using Ed = Autodesk.AutoCAD.EditorInput;
using Ge = Autodesk.AutoCAD.Geometry;
using Ge7 = Autodesk.Civil.Geometry;
using Appsvc = SyroVel.Services.ILogService;

using Exception = System.Exception;
namespace SyroVel.C3DData.Commands
{
    public class ReportPointsByAlingmentCMD : IC3DCMD
    {
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        private readonly Appsvc _logService = App.GetService<Appsvc>();
        private readonly IDataIOService _dataIO = App.GetService<IDataIOService>();
        private readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licSrv = App.GetService<ILicService>();
        private readonly IDialogService _dialogSrv = App.GetService<IDialogService>();

        private const string _cmdHeader = "LorriTo Civil3DIL Report Points By Alingment, version: {0}";
        private const string CommandName = "ELLERIA_ReportPointsByAlignment";
        /// <summary>
        /// Stays null until Execute builds it, which is why WriteSettings and
        /// CloseRptPtByAlgtDialog test for null: a failed license check returns before it is
        /// assigned, yet the finally block still runs.
        /// </summary>
        private ReportPointsByAlingmentVM? _dialog;

        private Version _version = new Version(2025, 5, 8);
        /// <summary>
        /// The editor is read from the active document when the instance is created, as a field
        /// initializer.
        /// </summary>
        private readonly Ed.Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private readonly string _cmdSettingFilePath = Path.Combine(AppPath.AppDataC3DILDir, "RptPtByAlrtSettings.data") ?? "";
        private string winTitle;

        public ReportPointsByAlingmentCMD()
        {
            // Prints the version banner to the command line each time an instance is constructed.
            editor.WriteMessage(string.Format("LorriTo Civil3DIL Report Points By Alingment, version: {0}" + "\n", Version));
            this.winTitle = SD.APP_NAME + " - Create Points Report By Station And Offset";
        }

        [CommandMethod(CommandName)]
        public void Execute()
        {
            string messageBoxTitle = $"{SD.APP_NAME} - Create Points Report By Station And Offset - {Version.ToString()}";
            try
            {
                // Returning here still runs the finally block, so an end line is logged without a
                // matching start line, while the null dialog makes the settings and close steps do
                // nothing.
                if (!_licSrv.CheckLic())
                {
                    return;
                }
                _logService.Inf("Start of command: " + string.Format(_cmdHeader, Version) + "\n");

                // The version is passed to the constructor and also assigned to the property just
                // after.
                _dialog = new ReportPointsByAlingmentVM(Version);
                _dialog.Version = this.Version;
                _dialog.Title = "Create Points Report By Station And Offset";
                _dialog.WindowTitle = messageBoxTitle;
                // Only a true result prints the success message; any other result ends quietly and
                // falls through to the finally block.
                if (_plSrv.ShowReportPointsByAlingment(_dialog))
                {
                    editor.WriteMessage("The report points by alignment command was successfully completed" + "\n\n");
                }

            }
            catch (Exception ex)
            {
                ErrReport(ex, "Failure to generate a point report by alignment");
            }
            finally
            {
                // Settings are written before the window is closed, so they are read from the view
                // model while its window still exists.
                WriteSettings();
                _logService.Inf("End of command: " + string.Format(_cmdHeader, Version) + "\n");
                CloseRptPtByAlgtDialog();
            }
        }
        private void WriteSettings()
        {
            if (_dialog != null)
            {
                _dialog.WriteSettings();
            }
        }
        /// <summary>
        /// The log receives both the message and the exception text, while the error dialog and the
        /// command line show only strMsg.
        /// </summary>
        private void ErrReport(System.Exception ex, string strMsg)
        {
            _logService.Err(strMsg + "\n" + ex.Message);
            _dialogSrv.ShowErr(string.Format("LorriTo Civil3DIL Report Points By Alingment, version: {0}", Version), strMsg);
            editor.WriteMessage(strMsg + "\n\n");
        }
        private void CloseRptPtByAlgtDialog()
        {
            // Nested checks cover two cases: no dialog was built, or the view model exists but its
            // window was never assigned.
            if (_dialog != null)
                if (_dialog.Window != null)
                    _dialog.Window.Close();
        }
    }
}
