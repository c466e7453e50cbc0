/*
 * Shows the compound volume annotation dialog after a license check. The view model gets this
 * command's Version. The finally block writes the view model's settings, logs the end, and closes
 * its window. It does this whether the dialog returns true, is cancelled, or an exception occurs.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using SyroVel.PL.ViewModels;
using SyroVel.Services;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands
{
    public class CompVolAnnotCMD : IC3DCMD
    {
        private const string _title = "LorriTo Civil3DIL Comp Vol Annot, version: {0}";
        private const string _cmdName = "ELLERIA_CompVolAnnot";
        private const string _msgDone = "The command was successfully completed";
        private const string _msgFailed = "Failed to operate the command.";
        private const string _msgStart = "start of command: ";
        private const string _msgEnd = "End of command: ";
        public const string XDATA_APPNAME = "ELLERIA_CMPVOLANNOT";

        private readonly Editor _ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
        private readonly ILogService _s;
        private readonly IDataIOService _dr;
        private readonly IPLSrv _sp;
        private readonly ILicService _lc;
        private readonly IDialogService _dlg;
        private CompVolAnnotVM _vm;
        private string _me;
        /// <summary>
        /// This version is passed into CompVolAnnotVM and appears in every title, including error
        /// dialogs.
        /// </summary>
        private Version _v = new Version(2025, 5, 8);
        public Version Version { get => _v; set => _v = value; }

        public CompVolAnnotCMD()
        {
            _ed.WriteMessage(string.Format(_title, Version) + "\n");
            _s = App.GetService<ILogService>();
            _dr = App.GetService<IDataIOService>();
            _sp = App.GetService<IPLSrv>();
            _lc = App.GetService<ILicService>();
            _dlg = App.GetService<IDialogService>();
            _me = SD.APP_NAME + " - ";
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod(_cmdName)]
        public void Execute()
        {
            try
            {
                if (!_lc.CheckLic())
                {
                    // Returning here still runs the finally block, so "End of command" is logged
                    // even though no start was logged.
                    return;
                }
                _s.Inf(_msgStart + string.Format(_title, Version) + "\n");

                _vm = new CompVolAnnotVM(Version);
                // The success message is printed only when the dialog returns true.
                if (_sp.ShowCompVolAnnot(_vm))
                {
                    _ed.WriteMessage("\n" + _msgDone + "\n");
                }
                return; 

            }
            catch (Exception ex)
            {
                _HandleError(ex, _msgFailed);
            }
            finally
            {
                // Settings are written before the window is closed, while the view model still has
                // its state.
                _CloseProps();
                _s.Inf(_msgEnd + string.Format(_title, Version));
                _CloseWindow();
            }
        }

        private void _CloseProps()
        {
            if (_vm != null)
            {
                _vm.WriteSettings();
            }
        }
        /// <summary>
        /// Logs the message with the exception text, shows it in a dialog titled with the formatted
        /// title, and echoes it to the command line.
        /// </summary>
        private void _HandleError(Exception ex, string message)
        {
            _s.Err(message + " - " + ex.Message);
            _dlg.ShowErr(string.Format(_title, Version), message);
            _ed.WriteMessage(message + "\n");
        }

        /// <summary>
        /// Does nothing when Execute returned before _vm was created.
        /// </summary>
        private void _CloseWindow()
        {
            if (_vm != null && _vm.Window != null)
            {
                ((System.Windows.Window)_vm.Window).Close();
            }
        }
    }
}
