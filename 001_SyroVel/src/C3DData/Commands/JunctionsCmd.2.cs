/*
 * Drives a modal dialog backed by a settings file. Execute restores JunctionsVMData from
 * _cmdSettingFilePath and builds a JunctionsVM from that data, the services and the C3D data
 * access. It then shows the view model under C3D_CMD_NAME. The close callback copies the view
 * model's data back into the same file, so each run reopens with the values left by the previous
 * one.
 */
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class JunctionsCmd : IC3DCmd
    {

        private readonly ILogService _logSrv;
        private readonly IDataIOService _ioSrv;
        private readonly IPLSrv _plSrv;
        private readonly ILicService _licSrv;
        private readonly IC3DDataAccess _c3dSrv;
        private readonly string _cmdSettingFilePath;


        private const string C3D_CMD_NAME = "TCAD_Junctions";
        private JunctionsVM _vm;

        public void Execute()
        {
            var vmData = C3dCmdDataUtils.Read<JunctionsVMData>(_cmdSettingFilePath, _logSrv);
            // The view model gets _c3dSrv in addition to the services the dialog itself uses.
            _vm = new JunctionsVM(_logSrv, _ioSrv, vmData, _licSrv, _c3dSrv, _closeDialog);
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
        /// Dereferences _vm, so this callback must not run before Execute assigns it.
        /// </summary>
        private void _closeDialog()
        {
            var vmData = _vm.GetVMData();
            C3dCmdDataUtils.Save(vmData, _cmdSettingFilePath, _logSrv);

        }
        #endregion
    }
}
