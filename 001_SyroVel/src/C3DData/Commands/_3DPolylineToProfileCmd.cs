/*
 * Shows a modal dialog for this command and keeps its settings between runs. Execute reads
 * _3DPolylineToProfileVMData from _cmdSettingFilePath and builds the view model with the log, IO
 * and licence services plus a close callback. It then shows the view model under C3D_CMD_NAME.
 * When the callback fires, it pulls the view model's data and saves it to the same path, so the
 * next run starts where this one ended.
 */
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class _3DPolylineToProfileCmd : IC3DCmd
    {

        private readonly ILogService _logSrv;
        private readonly IDataIOService _ioSrv;
        private readonly IPLSrv _plSrv;
        private readonly ILicService _licSrv;
        private readonly string _cmdSettingFilePath;

        private const string C3D_CMD_NAME = "TCAD_PLine2Plof";
        private _3DPolylineToProfileVM _vm;

        public void Execute()
        {
            var vmData = C3dCmdDataUtils.Read<_3DPolylineToProfileVMData>(_cmdSettingFilePath, _logSrv);
            // Unlike the corridor and junction commands, this view model gets no C3D data access
            // service.
            _vm = new _3DPolylineToProfileVM(_logSrv, _ioSrv, vmData, _licSrv, _closeDialog);
            _plSrv.ShowModalDialog(C3D_CMD_NAME, _vm, false, _closeDialog);
        }

        #region ButCancel
        private bool CanCancel(object obj)
        {
            return true;
        }
        private void OnCancel(object obj)
        {
            
        }
        #endregion

        #region ButOk
        private bool CanExecute(object obj)
        {
            return true;
        }

        private void OnExecute(object obj)
        {
        }

        private bool IsCanExecute()
        {
            return true;
        }

        #endregion
        #region Close Dialog
        /// <summary>
        /// Runs only after Execute has set _vm, since the callback exists only once the view model
        /// is built.
        /// </summary>
        private void _closeDialog()
        {
            var vmData = _vm.GetVMData();
            C3dCmdDataUtils.Save(vmData, _cmdSettingFilePath, _logSrv);

        }
        #endregion
    }
}
