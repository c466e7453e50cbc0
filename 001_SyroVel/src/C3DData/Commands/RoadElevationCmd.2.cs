/*
 * Opens a modal dialog for a command that works on corridors read from the drawing, and persists
 * the dialog's settings. Execute first collects every corridor through _c3dSrv, then loads
 * RoadElevationVMData from _cmdSettingFilePath. It builds a RoadElevationVM from that data and the
 * log, IO, dialog, licence and C3D services, and shows it under C3D_CMD_NAME. On close,
 * _closeDialog saves the view model's data back to the same file. The corridor query runs before
 * the settings are read, so an exception from it ends the command before any dialog appears.
 */
using System.Collections.Generic;
using System.Linq;
using SyroVel.PL.Models.RoadElevation;
using SyroVel.PL.ViewModels;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class RoadElevationCmd : IC3DCmd
    {

        private readonly ILogService _logSrv;
        private readonly IDataIOService _ioSrv;
        private readonly IPLSrv _plSrv;
        private readonly ILicService _licSrv;
        private readonly IDialogService _dlgSrv;
        private readonly IC3DDataAccess _c3dSrv;
        private readonly string _cmdSettingFilePath;


        private const string C3D_CMD_NAME = "TCAD_RoadElevations";
        private RoadElevationVM _vm;

        public void Execute()
        {
            // Holds null when the drawing has no corridors, or a list of all of them otherwise.
            var selection = GetSelectedCorridors();
            var vmData = C3dCmdDataUtils.Read<RoadElevationVMData>(_cmdSettingFilePath, _logSrv);
            // This view model also receives _dlgSrv, which the other dialog commands in this
            // folder do not pass.
            _vm = new RoadElevationVM(_logSrv, _ioSrv, vmData, _dlgSrv, _licSrv, _c3dSrv, _closeDialog);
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

        /// <summary>
        /// Returns null instead of an empty list, so any caller must check for null before
        /// iterating. For example, no corridors gives null, and three corridors give a list of
        /// those three.
        /// </summary>
        private List<CorridorM> GetSelectedCorridors()
        {
            // The predicate accepts every element, so the list keeps everything GetAllCorridors
            // yields, in the same order.
            var corridorsSel = _c3dSrv.GetAllCorridors().Where(x => true).ToList();
            if (corridorsSel.Count == 0)
            {
                return null;
            }
            else
            {
                return corridorsSel;
            }
        }
        private bool IsCanExecute()
        {
            return true;
        }


        #endregion
        #region Close Dialog
        /// <summary>
        /// Writes the current view model data over the file Execute read at start.
        /// </summary>
        private void _closeDialog()
        {
            var vmData = _vm.GetVMData();
            C3dCmdDataUtils.Save(vmData, _cmdSettingFilePath, _logSrv);

        }
        #endregion
        #region ButHelp
        private bool CanHelp(object obj)
        {
            return true;
        }
        private void OnHelp(object obj)
        {
            
        }
        #endregion
    }
}
