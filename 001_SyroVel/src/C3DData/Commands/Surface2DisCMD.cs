/*
 * Registers an AutoCAD command that checks the licence, builds a Surface2DisVM for the current
 * Version and hands it to the presentation service to display. Execute's finally block runs on
 * every exit from the try, including the early licence return and the catch path. In that order it
 * saves the view model's settings, logs the end of the command and closes the window. _AnuDisVM is
 * the state shared by Execute and the helpers, and each helper tests it for null, so they do
 * nothing when no view model was created. Failures in Execute go through catch_handler.
 */
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using System;
using System.Windows;

namespace SyroVel.C3DData.Commands
{
    public class Surface2DisCMD : IC3DCMD
    {
        private const string CMD_CARACTERSITIC_ZONE = "LorriTo Civil3DIL Surface 2 Dis, version: {0}";

        //ELLERIA_SURFACE2DIS
        private const string CMD = "ELLERIA_SURFACE2DIS";
        private string AppName;
        private const string _CommandsComandSucceccMessage = "The Surface 2 Dis command was successfully completed";
        private const string _Err_FailedToOperate = "Failed to operate the Surface 2 Dis command.";
        private const string _Comment_Start_OfCommand = "Start of command: ";
        private const string _Comment_End_OfCommand = "End of command: ";
        private const string _CommandCancelFailure = "Cancel Command failure";

        public Version Version { get => _version; set => _version = value; }

        private Version _version = new(2024, 1, 1);

        /// <summary>
        /// Assigned in Execute only after the licence check passes. It remains on the instance
        /// after the command returns.
        /// </summary>
        private Surface2DisVM _AnuDisVM;

        private readonly IPLSrv _cmdSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licenceManager = App.GetService<ILicService>();
        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IDataIOService _data = App.GetService<IDataIOService>();
        private readonly IDialogService _ide = App.GetService<IDialogService>();
        private readonly string COMMAND_SETTINGS_FILE_PATH = System.IO.Path.Combine(Utils.AppPath.AppDataC3DILDir, Include.Surface2DisSettingsFile) ?? "";
        private readonly Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        public Surface2DisCMD()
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

                _AnuDisVM = new Surface2DisVM(Version);


                // Success is reported only when ShowSurface2Dis returns true. A false result
                // writes nothing and is not treated as an error.
                if (_cmdSrv.ShowSurface2Dis(_AnuDisVM))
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
                // Settings are saved whenever a view model exists, including after an exception or
                // a false result from the dialog.
                _saveSettings();

                _log.Inf(_Comment_End_OfCommand + string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version));

                _kill_window();
            }

        }

        #region window CanExecute and Executed methods
        /// <summary>
        /// Cancel pair for the window: the check always returns true, and the handler closes the
        /// window and logs any failure under the view model's dialog title.
        /// </summary>
        private bool CanCancel_Executed(object a) { return true; }
        private void Cancel_Executed(object a)
        {
            try
            {
                _kill_window();

            }
            catch (Exception ex)
            {
                _log.Err(_AnuDisVM.GetDialogTitle() + ": " + _CommandCancelFailure + Environment.NewLine + ex.Message + Environment.NewLine);
            }
        }
        #endregion

        private void _saveSettings()
        {
            if (_AnuDisVM != null)
            {
                _AnuDisVM.WriteSettings(_AnuDisVM.Settings);
            }

        }
        /// <summary>
        /// Reports a failure three ways: a log entry, an error dialog and a command-line line. Only
        /// the log entry includes ex.Message.
        /// </summary>
        private void catch_handler(Exception ex, string msg)
        {
            _log.Err(msg + Environment.NewLine + ex.Message);
            _ide.ShowErr(string.Format("{0}, version : {1}", CMD_CARACTERSITIC_ZONE, Version), msg);
            ed.WriteMessage(msg + Environment.NewLine);
        }

        private void _kill_window()
        {
            // Either reference may be null, for example when the licence check failed before the
            // view model was built.
            if (_AnuDisVM != null && _AnuDisVM.Window != null)
            {
                _AnuDisVM.Window.Close();
            }
        }
    }
}
