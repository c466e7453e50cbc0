/*
 * Registers the AutoCAD command ELLERIA_ImportDisReg on an IC3DCmd class that keeps logging, data
 * I/O, presentation, Civil 3D access and licence services, a settings file path and a
 * DisAndRegToDrawingVM view model. CanExecute, CanCancel and IsCanExecute all return true whatever
 * their input.
 */
using Autodesk.AutoCAD.Runtime;
using SyroVel.PL.Core.MVVM;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.Services;
using SyroVel.Utils.Enums;

namespace SyroVel.C3DData.Commands
{
    public class DisAndRegToDrawingCmd : IC3DCmd
    {
        private readonly ILogService _logSrv;

        private readonly IDataIOService _ioSrv;

        private readonly IPLSrv _plSrv;

        private readonly IC3DDataAccess _c3dSrv;

        private readonly ILicService _licSrv;

        private readonly string _cmdSettingFilePath;

        /// <summary>
        /// Same text as the CommandMethod attribute on Execute, so changing one without the other
        /// leaves the two names out of step.
        /// </summary>
        private const string C3D_CMD_NAME = "ELLERIA_ImportDisReg";

        private DisAndRegToDrawingVM _vm;

        /// <summary>
        /// AutoCAD calls Execute when this name is typed on its command line.
        /// </summary>
        [CommandMethod("ELLERIA_ImportDisReg")]
        public void Execute()
        {
        }

        private bool CanCancel(object obj)
        {
            return true;
        }

        private void OnCancel(object obj)
        {
        }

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

        private void _closeDialog()
        {
        }

        public DisAndRegToDrawingCmd()
        {
        }
    }
}
