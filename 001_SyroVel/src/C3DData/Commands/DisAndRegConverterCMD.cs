/*
 * Opens the DIS/REG converter window through IPLSrv after a license check and reports success on
 * the command line only when that call returns true. The view model built here carries the title,
 * version and window title into the window. It is then used both to persist settings and to close
 * the window. The finally block does both regardless of how the try block ended, relying on null
 * checks because the license check can return before a view model is created.
 */
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.PL.Models;
using SyroVel.PL.ViewModels;
using System;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Exception = System.Exception;
using Autodesk.AutoCAD.Runtime;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Main class of AutoCAD command
    /// </summary>
    public class DisAndRegConverterCMD : IC3DCMD
    {
        const string CMD = "ELLERIA_DisAndRegConverter";   // Command name
        public static string _cmdSettingFilePath = Path.Combine(AppPath.AppDataC3DILDir, "DisAndRegConverter.settings.json") ?? "";
        const string productName = "DisAndRegConverter";   // Product name

        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IDataIOService _dataIO = App.GetService<IDataIOService>();
        private readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
        private readonly ILicService _lic = App.GetService<ILicService>();
        private readonly IDialogService _dialog = App.GetService<IDialogService>();
        private Version _version = new(2025, 5, 8);   // Command version
        private DisAndRegConverterVM _vm;
        private readonly Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;

        public Version Version { get => _version; set => _version = value; }

        

        [CommandMethod(CMD)]
        public void Execute()
        {
            string title = $"{SD.APP_NAME} - {productName} - {Version}";
            try
            {
                if (!_lic.CheckLic()) //Check license
                {
                    return;
                }
                _log.Inf("start of command: " + $"LorriTo Civil3DIL {productName}, version: {Version}\n");   // Log start command                

                // A new view model is built on each run, replacing any one kept in the field from
                // an earlier run on this instance.
                _vm = new()
                {
                    Title = productName,
                    Version = Version,
                    WindowTitle = title
                };

                if (_plSrv.ShowDisAndRegConverter(_vm))
                {
                    ed.WriteMessage("The command was successfully completed");  // Command is complete
                }

            }
            catch (Exception ex)
            {
                HandleError(ex, "Failed to operate the command.");
            }
            finally
            {
                // Runs even after an early return from the license check, so it depends on the
                // null guards in WriteSettings and CloseWindow.
                WriteSettings();
                _log.Inf("End of command: " + $"LorriTo Civil3DIL {productName}, version: {Version}");   // Log end command
                CloseWindow();
            }
        }

        /// <summary>
        /// Writes the current settings for the command.
        /// </summary>
        private void WriteSettings()
        {
            _vm?.WriteSettings();
        }

        /// <summary>
        /// Handles exceptions by logging the error and displaying a user-friendly error message.
        /// </summary>
        private void HandleError(Exception ex, string logMsg)
        {
            // The exception text reaches only the log; the dialog and the command line show the
            // fixed message.
            _log.Err(logMsg + ": " + ex.Message);   // Add Error to log message
            _dialog.ShowErr($"LorriTo Civil3DIL {productName}, version: {Version}", logMsg);  // Add Error to message box
            ed.WriteMessage(logMsg + "\n");   // Add Error to command line
        }

        private void CloseWindow()
        {
            // Either the view model or its Window may be null, e.g. when the license check failed
            // or no window was assigned.
            if (_vm != null && _vm.Window != null)
            {
                _vm.Window.Close();
            }

        }
    }
}
