/*
 * Registers the ELLERIA_SurfaceBou command, which verifies the licence and then opens a
 * SurfaceBouVM through the presentation service. A true result from the service writes a success
 * line. Any exception is logged and reported in a dialog and on the command line. In every case
 * the finally block saves the view model's settings, logs the end and closes the window, and it
 * skips the view-model steps when _sboVm is null.
 */
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using System.Windows;

namespace SyroVel.C3DData.Commands
{
    public class SurfaceBouCMD : IC3DCMD
    {
        private const string CMD_CARACTERSITIC_ZONE = "LorriTo Civil3DIL Surface Bou, version: {0}";

        //ELLERIA_SurfaceBou
        private const string CMD = "ELLERIA_SurfaceBou";
        private string AppName;
        private const string _CommandsComandSucceccMessage = "The Surface Bou command was successfully completed";
        private const string _Err_FailedToOperate = "Failed to operate the Surface Bou command.";
        private const string _Comment_Start_OfCommand = "Start of command: ";
        private const string _Comment_End_OfCommand = "End of command: ";
        private const string _CommandCancelFailure = "Cancel Command failure";

        public Version Version { get => _version; set => _version = value; }

        private Version _version = new(2024, 1, 1);

        /// <summary>
        /// Only Execute creates it, after a passed licence check. _saveSettings and _kill_window
        /// rely on their null tests to handle the case where it was never created.
        /// </summary>
        private SurfaceBouVM _sboVm;

        private readonly IPLSrv _cmdSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licenceManager = App.GetService<ILicService>();
        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IDataIOService _data = App.GetService<IDataIOService>();
        private readonly IDialogService _ide = App.GetService<IDialogService>();
        private readonly string COMMAND_SETTINGS_FILE_PATH = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, Include.SurfaceBouSettingsFile) ?? "";
        private readonly Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        public SurfaceBouCMD()
        {
            ed.WriteMessage(string.Format(CMD_CARACTERSITIC_ZONE, Version) + Environment.NewLine);
            AppName = SD.APP_NAME + CMD;
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod(CMD)]
        public void Execute()
        {
            try
            {
                // on vérifie que la licence est correcte
                if (!_licenceManager.CheckLic())
                {
                    return;
                }

                _log.Inf(_Comment_Start_OfCommand + string.Format(CMD_CARACTERSITIC_ZONE, Version) + Environment.NewLine);

                _sboVm = new SurfaceBouVM(Version);


                // The bool from ShowSurfaceBou is the only success signal. A false result leaves
                // the command line silent and raises no error.
                if (_cmdSrv.ShowSurfaceBou(_sboVm))
                {
                    ed.WriteMessage(_CommandsComandSucceccMessage);
                }

                return;
            }
            catch (Exception ex)
            {
                catch_handler(ex, _Err_FailedToOperate);
                return;
            }
            finally
            {
                // Reached after either return above, so settings are written even when the command
                // failed, provided the view model was created.
                _saveSettings();

                _log.Inf(_Comment_End_OfCommand + string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version));

                _kill_window();
            }

        }



        private void _saveSettings()
        {
            if (_sboVm != null)
            {
                _sboVm.WriteSettings(_sboVm.Settings);
            }

        }
        /// <summary>
        /// Logs the message with the exception text, shows the message in an error dialog and
        /// echoes it on the command line.
        /// </summary>
        private void catch_handler(Exception ex, string msg)
        {
            _log.Err(msg + Environment.NewLine + ex.Message);
            _ide.ShowErr(string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version), msg);
            ed.WriteMessage(msg + Environment.NewLine);
        }

        private void _kill_window()
        {
            // Close is called only when both the view model and its Window exist.
            if (_sboVm != null && _sboVm.Window != null)
            {
                _sboVm.Window.Close();
            }
        }
    }
}
