/*
 * Registers an AutoCAD command that checks the licence, logs the start, and shows the import
 * dialog through the presentation service with a new view model. When the dialog returns true, a
 * success message goes to the command line. Any exception is logged, shown in an error dialog and
 * echoed to the editor. On every path, including a failed licence check or a cancelled dialog, the
 * finally block saves the view model's settings if one was created and logs the end of the
 * command.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands {
    /// <summary>
    /// C3D komand for import descp. register
    /// </summary>
    public class ImportDisRegCMD : IC3DCMD {
        private const string AppName = "LorriTo Civil3DIL Import Dis And Reg, version: {0}";
        private const string CmdName = "ELLERIA_ImportDisReg";
        private const string Section2 = "The import Dis Reg command was successfully completed";
        private const string Section3 = "Failed to operate the import Dis Reg command.";
        private const string Section5 = "Cancel Command failure";
        public Version Version { get; set; } = new Version( 2025, 06, 29 );

        private readonly ILogService _logSrv = App.GetService<ILogService>();
        private readonly IDataIOService _inOutSrv = App.GetService<IDataIOService>();
        private readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licSrv = App.GetService<ILicService>();
        private readonly IDialogService _dlgSrv = App.GetService<IDialogService>();
        /// <summary>
        /// The editor is captured when the command object is created, so messages go to the
        /// document that was active at that moment.
        /// </summary>
        private readonly Editor _ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private ImportDisRegVM _vm;
        
        /// <summary>
        /// C3D komand for import descp. register - constructor
        /// </summary>
        public ImportDisRegCMD() {

        }
        [Autodesk.AutoCAD.Runtime.CommandMethod(CmdName)]
        public void Execute() {
            try {
                // Returning here still runs the finally block, so an end-of-command entry is
                // logged even though no start entry was written.
                if (!_licSrv.CheckLic()) return;
                SysInf( $"{SD.COMMAND_START}{AppName}{SD.LINE_SEP}{Version}" );
                _vm = new ImportDisRegVM( Version );
                if( _plSrv.ShowImportDisReg( _vm ) ) {
                    _ed.WriteMessage(Section2 + SD.LineSep);
                } else {
                    return;
                }
            } catch (Exception e) {
                SysErr(e, Section3);
                return;
            } finally {
                ClosingCommand();
                SysInf( $"{SD.COMMAND_END}{AppName}{SD.LINE_SEP}{Version}" );
            }
        }
        
        private void ClosingCommand() {
            if (_vm != null) _vm.WriteSettings();
        }
        private void SysInf(string message) {
            _logSrv.Inf( message ?? "" );
        }

        
        private void SysErr(Exception e, string title) {
            _logSrv.Err( $"{title}{SD.COLON}{e.Message}" );
            _dlgSrv.ShowErr( $"{AppName}{SD.LINE_SEP}{Version}", title );
            _ed.WriteMessage( $"{title}{SD.LineSep}" );
        }
    }
}
