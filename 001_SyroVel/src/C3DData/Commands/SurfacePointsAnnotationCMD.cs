/*
 * Registers the ELLERIA_SurfacePointsAnnotation1 AutoCAD command. After a licence check, it
 * creates a SurfacePointsAnnotationVM and passes it to the presentation service, which shows the
 * annotation dialog and returns whether it succeeded. Start and end of the run are logged. An
 * exception is passed to catch_handler, which logs it, shows an error dialog and writes it to the
 * command line. The finally block runs on every exit path: it persists the view model's settings
 * and then closes its window, and it skips both steps if the view model is null.
 */
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Windows;
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class SurfacePointsAnnotationCMD : IC3DCMD
    {
        /// <summary>
        /// One-placeholder template: with the default Version, string.Format gives "... Surface
        /// Points Annotation, version: 2024.1.1".
        /// </summary>
        private const string CMD_CARACTERSITIC_ZONE = "LorriTo Civil3DIL Surface Points Annotation, version: {0}";

        private const string CMD = "ELLERIA_SurfacePointsAnnotation1";
        private string AppName;
        private const string _CommandsComandSucceccMessage = "The Surface points annotation command was successfully completed";
        private const string _Err_FailedToOperate = "Failed to operate the Surface points annotation command.";
        private const string _Comment_Start_OfCommand = "Start of command: ";
        private const string _Comment_End_OfCommand = "End of command: ";
        private const string _CommandCancelFailure = "Cancel Command failure";

        public Version Version { get => _version; set => _version = value; }

        private Version _version = new(2024, 1, 1);

        /// <summary>
        /// Shared by Execute, _saveSettings and _kill_window. It is null until Execute passes the
        /// licence check.
        /// </summary>
        private SurfacePointsAnnotationVM _surfacePointsAnnotationVM;

        private readonly IPLSrv _cmdSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licenceManager = App.GetService<ILicService>();
        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IDataIOService _data = App.GetService<IDataIOService>();
        private readonly IDialogService _ide = App.GetService<IDialogService>();
        private readonly string COMMAND_SETTINGS_FILE_PATH = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, Include.SurfacePointsAnnotationSettingsFile) ?? "";
        private readonly Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        public SurfacePointsAnnotationCMD()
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

                // The Version passed in comes from this command, which defaults to 2024.1.1.
                _surfacePointsAnnotationVM = new SurfacePointsAnnotationVM(Version);


                // The success line depends only on this returned bool. A false result writes
                // nothing and is not reported as an error.
                if (_cmdSrv.ShowSurfacePointsAnnotation(_surfacePointsAnnotationVM))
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
                // Runs even after the licence return or an exception. It writes settings only when
                // the view model was created.
                _saveSettings();

                _log.Inf(_Comment_End_OfCommand + string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version));

                // Closing comes after saving, so the settings are taken from the view model before
                // its window is closed.
                _kill_window();
            }
        }



        private void _saveSettings()
        {
            if (_surfacePointsAnnotationVM != null)
            {
                _surfacePointsAnnotationVM.WriteSettings(_surfacePointsAnnotationVM.Settings);
            }

        }
        /// <summary>
        /// Only the log entry carries ex.Message. The dialog and the command line show just the
        /// fixed message.
        /// </summary>
        private void catch_handler(Exception ex, string msg)
        {
            _log.Err(msg + Environment.NewLine + ex.Message);
            _ide.ShowErr(string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version), msg);
            ed.WriteMessage(msg + Environment.NewLine);
        }

        private void _kill_window()
        {
            // Both checks are needed because the view model may not exist, and an existing view
            // model may have no Window.
            if (_surfacePointsAnnotationVM != null && _surfacePointsAnnotationVM.Window != null)
            {
                _surfacePointsAnnotationVM.Window.Close();
            }
        }
    }
}
