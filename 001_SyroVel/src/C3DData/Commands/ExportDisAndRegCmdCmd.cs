/*
 * Runs a settings-backed modal dialog for one command. Execute reads the saved
 * ExportDisAndRegVMData from _cmdSettingFilePath and builds the view model from it, the shared
 * services and a close callback. It then shows that view model as a modal dialog under
 * C3D_CMD_NAME. When the dialog closes, _closeDialog takes the view model's current data and saves
 * it to the same file, so the next run starts from the last values.
 */
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class ExportDisAndRegCmdCmd : IC3DCmd
    {

        private readonly ILogService _logSrv;
        private readonly IDataIOService _ioSrv;
        private readonly IPLSrv _plSrv;
        private readonly ILicService _licSrv;
        private readonly IC3DDataAccess _c3dSrv;
        private readonly string _cmdSettingFilePath;


        private const string C3D_CMD_NAME = "TCAD_ExportRegDisBou";
        private ExportDisAndRegVM _vm;

        public void Execute()
        {
            // Reads the stored state first, because the view model is built from it.
            var vmData = C3dCmdDataUtils.Read<ExportDisAndRegVMData>(_cmdSettingFilePath, _logSrv);
            _vm = new ExportDisAndRegVM(_logSrv, _ioSrv, vmData, _licSrv, _c3dSrv, _closeDialog);
            // The same _closeDialog delegate goes to both the view model and the dialog service.
            // _vm is assigned on the line above, so the callback always finds a view model.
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
        /// Reads _vm, so it can only run after Execute has created the view model.
        /// </summary>
        private void _closeDialog()
        {
            var vmData = _vm.GetVMData();
            C3dCmdDataUtils.Save(vmData, _cmdSettingFilePath, _logSrv);

        }
        #endregion
    }
}
