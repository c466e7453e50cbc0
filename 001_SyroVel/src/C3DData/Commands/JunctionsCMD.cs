/*
 * Registers an AutoCAD command that runs a licence check and then opens the junctions dialog,
 * whose view model has its Execute and Cancel commands bound to this class. Executing builds a
 * JunctionsBL from the view model's settings, calls SetJunctionsData, sets an OK dialog result and
 * closes the window. Cancelling sets Cancel and closes the window. Once the dialog returns or an
 * error occurs, the finally block saves the settings, logs the end and closes any window still
 * open. Both handlers use the _vm field, so Execute must assign it before the dialog is shown.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using CommunityToolkit.Mvvm.Input;
using SyroVel.C3DData.BL;
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands {
    /// <summary>
    /// C3D Command for creating tables for jucntions
    /// </summary>
    public class JunctionsCMD : IC3DCMD {
        private string _cmdDisplayingName;
        private const string AppName = "LorriTo Civil3DIL Junctions, version: {0}";
        private const string CmdName = "ELLERIA_Junctions";
        private const string Section2 = "The junctions command was successfully completed";
        private const string Section3 = "Failed to operate the junctions command.";
        private const string MsgStart = "start of command: ";
        private const string MsgEnd = "End of command: ";
        public const string XDATA_APPNAME = "ELLERIA_JUNCTION";
        public const string XDATA_APPNAME_old = "MT_JUNCTION";

        public Version Version { get; set; } = new Version( 2025, 02, 23 );

        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IDataIOService _inOutSrv = App.GetService<IDataIOService>();
        private readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licSrv = App.GetService<ILicService>();
        private readonly IDialogService _dlgSrv = App.GetService<IDialogService>();
        private readonly Editor _ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private JunctionsVM _vm;
        
        /// <summary>
        /// The constructor prints the versioned application name to the command line before the
        /// licence check runs.
        /// </summary>
        public JunctionsCMD() {
            _ed.WriteMessage($"{string.Format(AppName, Version)}{SD.LineSep}");
            _cmdDisplayingName = $"{SD.APP_NAME}{SD.COMMAND_START}";
        }

        /// <summary>
        /// C3D entry operation - invoking command from C3D
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod(CmdName)]
        public void Execute() {
            try {
                if( !_licSrv.CheckLic() ) return;
                _log.Inf($"{MsgStart}{string.Format(AppName, Version)}{SD.LineSep}");
                // Both commands can always run. Their handlers read this _vm, so it has to be
                // assigned before ShowJunctions is called.
                _vm = new JunctionsVM( Version ) {
                    ExecuteCmd = new RelayCommand<object>(ExecuteCmd_Executed, ExecuteCmd_CanBeExecuted),
                    CancelCmd = new RelayCommand<object>(CancelCmd_Executed, CancelCmd_CanBeExecuted)
                };
                if( _plSrv.ShowJunctions( _vm ) ) {
                    _ed.WriteMessage( Section2 + SD.LineSep );
                } else {
                    return;
                }
            } catch (Exception e) {
                SysErr(e, Section3);
                return;
            } finally {
                ClosingCommand();
                _log.Inf($"{SD.COMMAND_END}{AppName}{SD.LINE_SEP}{Version}");
                // Closing here covers the exception path, where no handler closed the window.
                // CloseVisibleWnd does nothing if _vm was never created.
                CloseVisibleWnd();
            }
        }

        /// <summary>
        /// Checking command conditions to be set CancelCommandCMD is designed to be started
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CancelCmd_CanBeExecuted(object obj) {
            return true;
        }

        private void CancelCmd_Executed(object obj)
        {
            try
            {
                // The dialog result is set before the window is closed. A failure in either step
                // is only logged and is not rethrown.
                _vm.DialogResult = DialogResult.Cancel;
                CloseVisibleWnd();
            }
            catch (Exception e)
            {
                _log.Err( $"{_vm.GetDialogTitle()}{SD.COLON}{e.Message}{SD.LineSep}" );
            }
        }
        private bool ExecuteCmd_CanBeExecuted(object obj) {
            return true;
        }

        private void ExecuteCmd_Executed(object obj) {
            try {
                // When CreateJnc returns false, nothing is done and the dialog is left open.
                if( !CreateJnc() ) return;
                var jBl = new JunctionsBL(_vm.Settings);
                jBl.SetJunctionsData();
                _ed.WriteMessage( Section2 + SD.LineSep );
                _vm.DialogResult = DialogResult.OK;
                CloseVisibleWnd();
            } catch (Exception e) {
                _log.Err( $"Failure creating tables for junctions: {e.Message}{SD.LineSep}" );
                _ed.WriteMessage( Section3 + SD.LineSep );
            }

        }

        private bool CreateJnc() {
            return true;
        }
        
        private void ClosingCommand() {
            if (_vm != null) _vm.WriteSettings();
        }
        
        private void SysErr(Exception e, string title) {
            _log.Err( $"{title}{SD.COLON}{e.Message}" );
            _dlgSrv.ShowErr($"{AppName}{SD.LINE_SEP}{Version}", title);
            _ed.WriteMessage( $"{title}{SD.LineSep}");
        }
        private void CloseVisibleWnd() {
            if (_vm != null) _vm?.Window?.Close();
        }
    }
}
