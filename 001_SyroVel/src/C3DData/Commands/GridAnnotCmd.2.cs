/*
 * Shows a modal dialog whose state persists between runs. Execute loads GridAnnotVMData from
 * _cmdSettingFilePath, wraps it in a GridAnnotVM together with the log, IO and licence services,
 * and shows the dialog under C3D_CMD_NAME. _closeDialog is handed to both the view model and the
 * dialog service. When it is called, it writes the view model's data back to the same file.
 */
using Autodesk.Aec.Geometry;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Models.GridAnnot;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class GridAnnotCmd : IC3DCmd
    {

        private readonly ILogService _logSrv;
        private readonly IDataIOService _ioSrv;
        private readonly IPLSrv _plSrv;
        private readonly ILicService _licSrv;
        private readonly string _cmdSettingFilePath;

        private const string C3D_CMD_NAME = "TCAD_GridAnnot";
        private GridAnnotVM _vm;

        public void Execute()
        {
            var vmData = C3dCmdDataUtils.Read<GridAnnotVMData>(_cmdSettingFilePath, _logSrv);
            // _vm is set before the dialog is shown, which _closeDialog depends on.
            _vm = new GridAnnotVM(_logSrv, _ioSrv, vmData, _licSrv, _closeDialog);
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
        /// Saves to the same path Execute read from, so the stored settings round-trip.
        /// </summary>
        private void _closeDialog()
        {
            var vmData = _vm.GetVMData();
            C3dCmdDataUtils.Save(vmData, _cmdSettingFilePath, _logSrv);

        }
        #endregion
    }
}
