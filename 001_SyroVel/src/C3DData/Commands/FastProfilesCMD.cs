/*
 * Runs the fast-profiles dialog as an AutoCAD command. After the licence check, Execute creates a
 * fresh view model, shows it through the UI service and prints a success line when that call
 * returns true. Errors are logged and echoed to the command line, and the error dialog is skipped
 * for one specific hook message. The window held by the view model is closed in the finally block
 * if there is one.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands
{
    public class FastProfilesCMD : IC3DCMD
    {
        public Version Version { get; set; } = new Version(2024, 1, 1);
        #region "FIELDS"
        #region "CONSTANTS"
        //messages
        private const string COMMAND_NAME_MSG = "LorriTo Civil3DIL Fast Profiles, version: {0}";
        private const string FAST_PROFILES_COMMAND = "ELLERIA_FastProfiles";
        private const string COMMANDSUCCESS_MSG = "The command was successfully completed";
        private const string COMMANDFAIL_MSG = "Failed to operate the command.";
        private const string START_OF_COMMAND = "start of command: ";
        private const string END_OF_COMMAND = "End of command: ";

        private string ELLERIA_FastProfilesAPP;
        #endregion


        #region "CLASS INSTANCES"
        //logger
        private readonly ILogService _logService = App.GetService<ILogService>();

        private readonly IPLSrv _iplService = App.GetService<IPLSrv>();
        private readonly ILicService _licService = App.GetService<ILicService>();
        private readonly IDialogService _dialogService = App.GetService<IDialogService>();

        private readonly string _addConvertToProfileModelFilePath = Path.Combine(AppPath.AppDataC3DILDir, "viewconverttoprofile.c3edata") ?? "";

        private FastProfilesVM _fastProfilesVM;
        #endregion
        #region "VARIABLES"

        //editor
        private readonly Autodesk.AutoCAD.EditorInput.Editor _editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;
        
        #endregion
        #endregion

        /// <summary>
        /// Prints the banner once, when AutoCAD creates the command object, not on each run.
        /// </summary>
        public FastProfilesCMD()
        {
            //editor default info
            _editor.WriteMessage(string.Format(COMMAND_NAME_MSG, Version) + SD.NEW_LINE);
            ELLERIA_FastProfilesAPP = SD.APP_NAME + "Fast Profiles";
        }

        #region COMMANDS
        [CommandMethod(FAST_PROFILES_COMMAND)]
        public void Execute()
        {
            try
            {
                // Returning here still runs the finally block, which closes any window left on the
                // view model.
                if (!_licService.CheckLic())
                    return;

                //sumary
                _logService.Inf(START_OF_COMMAND + string.Format(COMMAND_NAME_MSG, Version) + SD.NEW_LINE);

                //commands
                _fastProfilesVM = new FastProfilesVM();

                if (_iplService.ShowFastProfiles(_fastProfilesVM))
                {
                    _editor.WriteMessage(COMMANDSUCCESS_MSG);
                }

                // The end-of-command entry is logged only when no exception occurred.
                _logService.Inf(END_OF_COMMAND + string.Format(COMMAND_NAME_MSG, Version) + SD.NEW_LINE);
            }
            catch (System.Exception ex)
            {
                _logService.Err("Fail in selecting to save settings" + ": Error: " + ex.Message + SD.NEW_LINE);
                // The message is compared as an exact string; for that one text the dialog is
                // suppressed, but the error is still logged and echoed.
                if(ex.Message != "Mouse global hook is not running.")
                    _dialogService.ShowErr(ELLERIA_FastProfilesAPP, COMMANDFAIL_MSG);
                _editor.WriteMessage("Fail in selecting to save settings" + SD.NEW_LINE);
            }
            finally
            {
                // Runs after success, cancel or failure alike.
                Close();
            }
        }

        private bool CanSearchReplace(object obj) => true;
        private void SearchReplace(object obj)
        {
            try
            {
                Close();
            }
            catch (System.Exception ex)
            {
                _logService.Err(_fastProfilesVM.GetDialogTitle() + SD.ERR_SPLIT + ex.Message + SD.NEW_LINE);
            }
        }
        private bool CanSaveAndClose(object obj) => true;
        private void SaveSettingsAndClose(object obj)
        {
            try
            {
                if (!CanWork())
                    return;

                Close();
            }
            catch (System.Exception ex)
            {
                _logService.Err("Fail in selecting to save settings" + ": Error: " + ex.Message + SD.NEW_LINE);
                _editor.WriteMessage("Fail in selecting to save settings" + SD.NEW_LINE);
            }
        }
        private bool CanWork() => true;
        /// <summary>
        /// Does nothing when no view model or window exists.
        /// </summary>
        private void Close()
        {
            if (_fastProfilesVM == null || _fastProfilesVM.Window == null)
                return;

            _fastProfilesVM.Window.Close();
        }
        #endregion
    }
}
