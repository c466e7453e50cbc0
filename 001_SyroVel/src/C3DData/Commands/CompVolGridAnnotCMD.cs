/*
 * Shows the grid volume annotation dialog after a license check. The command's Version is passed
 * to the view model. The finally block always runs, including after a license failure. It logs the
 * end, writes the view model's settings, and closes its window. _HandleError reports errors to the
 * log, a dialog and the command line.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands
{
    public class CompVolGridAnnotCMD : IC3DCMD
    {
        private const string _title = "LorriTo Civil3DIL Grid volume report (by TIN volume surface), Version: {0}";
        private const string _cmdName = "ELLERIA_CompVolGridAnnot";
        private const string _msgDone = "The comp vol grid annotation command was successfully completed";
        private const string _msgFailed = "Failed to operate the comp vol grid annotation command.";
        private const string _msgStart = "Start of command: ";
        private const string _msgEnd = "End of command: ";
        public const string XDATA_APPNAME = "ELLERIA_CMPVOLGRIDANNOT";
        public const string XDATA_APPNAME_old = "RDVTINGRIDVOL";

        private readonly Editor _ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
        /// <summary>
        /// Services are resolved by field initializers, which run before the constructor body
        /// prints the title.
        /// </summary>
        private readonly ILogService _s = App.GetService<ILogService>();
        private readonly IDataIOService _dr = App.GetService<IDataIOService>();
        private readonly IPLSrv _sp = App.GetService<IPLSrv>();
        private readonly ILicService _lc = App.GetService<ILicService>();
        private readonly IDialogService _dlg = App.GetService<IDialogService>();
        private CompVolGridAnnotVM _vm;
        private string _me;
        /// <summary>
        /// Passed into CompVolGridAnnotVM and used in every formatted title.
        /// </summary>
        private Version _v = new Version(2025, 2, 23);

        public Version Version { get => _v; set => _v = value; }

        public CompVolGridAnnotCMD()
        {
            _ed.WriteMessage(string.Format(_title, Version) + "\n");
            _me = SD.APP_NAME + " - ";
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod(_cmdName)]
        public void Execute()
        {
            try
            {
                if (!_lc.CheckLic())
                {
                    // The finally block still runs, so the end of the command is logged without a
                    // matching start.
                    return;
                }
                _s.Inf(_msgStart + string.Format(_title, Version) + "\n");

                _vm = new CompVolGridAnnotVM(Version);
                // The completion message appears only when the dialog returns true; cancelling
                // still saves settings in finally.
                if (_sp.ShowCompVolGridAnnot(_vm))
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
                // The end is logged first, then settings are written before the window is closed.
                _s.Inf(_msgEnd + string.Format(_title, Version));
                _CloseProps();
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
        /// The error dialog's title is the formatted title with Version.
        /// </summary>
        private void _HandleError(Exception ex, string message)
        {
            _s.Err(message + " - " + ex.Message);
            _dlg.ShowErr(string.Format(_title, Version), message);
            _ed.WriteMessage(message + "\n");
        }

        private void _CloseWindow()
        {
            if (_vm != null && _vm.Window != null)
            {
                ((System.Windows.Window)_vm.Window).Close();
            }
        }
    }
}
