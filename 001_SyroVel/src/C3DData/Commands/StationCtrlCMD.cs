/*
 * Runs the ELLERIA_StationCtrl command, which checks the licence and shows the station control
 * dialog through the PL service with a new view model. It saves the view model's settings when the
 * dialog returns true. On any exception, the settings are still written if the view model exists,
 * and the error is logged and shown. In every case, the finally block closes the view model's
 * window if one is open. The remaining private handlers either close the window or write the
 * settings to the station data file, and the CanXxx methods all return true.
 */
using SyroVel.PL.Models.StationCtrl;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using System;
using System.IO;

namespace SyroVel.C3DData.Commands
{
    public class StationCtrlCMD : IC3DCMD
    {
        public Version Version { get; set; } = new(2024, 7, 21);
        private readonly Autodesk.AutoCAD.EditorInput.Editor _editor
            = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        private readonly ILogService _logService = App.GetService<ILogService>();
        private readonly IDataIOService _dataIOService = App.GetService<IDataIOService>();
        private readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
        private readonly ILicService _licService = App.GetService<ILicService>();
        private readonly IDialogService _dialogService = App.GetService<IDialogService>();
        private readonly string _stationDataPath 
            = Path.Combine(AppPath.AppDataC3DILDir, SD.STATION_CTRL_DATA_FILE_NAME) ?? String.Empty;
        private StationCtrlVM? _vm;
        private string _appNameTitle;

        public StationCtrlCMD()
        {
            // The start message is written to the command line as soon as the object is
            // constructed, before Execute runs.
            _editor.WriteMessage($"{string.Format(SD.C3DIL_CMD_START_MSG, Version)}\n");
            _appNameTitle = SD.APP_NAME + " Station Ctrl";
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod("ELLERIA_StationCtrl")]
        public void Execute()
        {
            try
            {
                // A failed licence check returns at once, and the finally block still runs
                // CloseStationCtrl.
                if (!_licService.CheckLic()) return;

                _logService.Inf($"{SD.COMMON_CMD_START_MSG}{string.Format(SD.C3DIL_CMD_START_MSG, Version)}\n");
                _vm = new StationCtrlVM();
                if (_plSrv.ShowStationCtrl(_vm))
                {
                    _vm.WriteSettings();
                    _editor.WriteMessage(SD.COMPLETED_SUCCESSFULLY);
                }
                _logService.Inf($"{SD.COMMON_CMD_END_MSG}{string.Format(SD.C3DIL_CMD_END_MSG, Version)}\n");
            }
            catch (Exception e)
            {
                if (_vm != null)
                    _vm.WriteSettings();
                _logService.Err($"{SD.ERR_DETAIL_ERR_MSG} {e.Message}\n");
                _dialogService.ShowErr(_appNameTitle, SD.ERR_GENERAL);
                _editor.WriteMessage(SD.ERR_RESTARTING_CIV);
            }
            finally
            {
                CloseStationCtrl();
            }
        } /////////////////////////////////////////////////////////////////

        private bool CanOpenSettingCMD(object obj) { return true; }

        private void OnOpenSettingCMD(object obj)
        {
            try
            {
                CloseStationCtrl();
            }
            catch (Exception e)
            {
                // This log line reads _vm, so it expects a view model to have been created.
                _logService.Err($"{_vm.GetDialogTitle()} {SD.ERR_DETAIL_ERR_MSG} {e.Message}\n");
            }
        } ////////////////////////////////////////////////////////////////////

        private bool CanCloseSettingCMD(object obj) { return true; }

        private void OnCloseSettingCMD(object obj)
        {
            try
            {
                // The settings are written to the station data file before the window closes, so
                // they stay saved even if closing then throws.
                if (!CanSaveSettingCMD()) return;
                _dataIOService.Write(_vm.Settings, _stationDataPath);
                CloseStationCtrl();
            }
            catch (Exception e)
            {
                _logService.Err($"{SD.ERR_DETAIL_ERR_MSG} {e.Message}\n");
                _editor.WriteMessage(SD.ERR_RESTARTING_CIV);
            }
        } ////////////////////////////////////////////////////////////////////

        private bool CanSaveSettingCMD() { return true; }

        private void CloseStationCtrl()
        {
            // Both the view model and its window may be null, for example when the licence check
            // failed or the dialog was never shown.
            if (_vm != null && _vm.Window != null)
                _vm.Window.Close();
        } /////////////////////////////////////////////////////////////////
    }
}
