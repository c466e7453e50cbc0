/*
 * Runs the CLElev dialog after a license check. Each run makes a new CLElevVM and shows it through
 * IPLSrv. Settings are saved when the dialog returns true, and also when an exception is caught.
 * The finally block always closes the view model's window, including after a license failure or an
 * error.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.Windows;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.C3DData.Commands
{
    public class CLElevCMD : IC3DCMD
    {
        private const string _title = "LorriTo Civil3DIL CLElev, version: {0}";
        private const string _cmdName = "ELLERIA_CLElev";
        private const string _msgDone = "The command was successfully completed";
        private const string _msgFailed = "Failed to operate the command.";
        private const string _msgStart = "start of command: ";
        private const string _msgEnd = "End of command: ";

        private readonly ILogService _s;
        private readonly IDataIOService _dr;
        private readonly IPLSrv _sp;
        private readonly ILicService _lc;
        private readonly IDialogService _dlg;
        private string _me;
        private readonly Editor _ed = AcApp.DocumentManager.MdiActiveDocument.Editor;
        private CLElevVM _vm;

        public CLElevCMD()
        {
            // The field initializer runs before this body, so the title shows version 2024.1.1
            // here.
            _ed.WriteMessage(string.Format(_title, Version) + "\n");
            _s = App.GetService<ILogService>();
            _dr = App.GetService<IDataIOService>();
            _sp = App.GetService<IPLSrv>();
            _lc = App.GetService<ILicService>();
            _dlg = App.GetService<IDialogService>();
            _me = SD.APP_NAME + " - ";
        }
        private Version _v = new Version(2024, 1, 1);
        
        public Version Version { get => _v; set => _v = value; }

        [Autodesk.AutoCAD.Runtime.CommandMethod(_cmdName)]
        public void Execute()
        {
            try
            {
                // Returns without logging anything, but the finally block still runs Close.
                if (!_lc.CheckLic())
                {
                    return;
                }

                _s.Inf(_msgStart + string.Format(_title, Version) + "\n");

                _vm = new CLElevVM();

                // Settings are saved only when the dialog returns true; otherwise the changes are
                // not written.
                if (_sp.ShowCLElev(_vm))
                {
                    _vm.WriteSettings();
                    _ed.WriteMessage("\n" + _msgDone + "\n");
                }

                _s.Inf(_msgEnd + string.Format(_title, Version) + "\n");
                return;

            }
            catch (Exception ex)
            {
                // _vm is null if the exception happened before the view model was created.
                _vm?.WriteSettings();
                _s.Err(_msgFailed + ex.Message + "\n");
                _dlg.ShowErr(_me, "\n" + _msgFailed);
                _ed.WriteMessage("\n" + _msgFailed + "\n");
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Window is stored untyped and must be a System.Windows.Window for this cast to work.
        /// </summary>
        private void Close()
        {
            if (_vm != null && _vm.Window != null)
            {
                ((Window)_vm.Window).Close();
            }
        }
    }
}
