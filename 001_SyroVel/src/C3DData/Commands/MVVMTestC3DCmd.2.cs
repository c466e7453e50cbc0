/*
 * Execute queries the dialog service's companion, _dllSrv, for information about the executing
 * assembly.
 */
using System;
using SyroVel.Services;

namespace SyroVel.C3DData.Commands
{
    public class MVVMTestC3DCmd : IC3DCmd
    {
        /// <summary>
        /// The service is resolved from App when the command object is constructed, so App's
        /// services must be available by then.
        /// </summary>
        private readonly IDllService _dllSrv = App.GetService<IDllService>();
        private readonly ILicService _licSrv;
        private readonly IDialogService _dlgSrv;
        public Version Version { get; set; }

        private const string C3D_CMD_NAME = "TCAD_DEBUG_TEST";
        private const string C3D_CMD_NAME_TITLE = "LorriTo MVVM Test View";
        public MVVMTestC3DCmd()
        {

        }

        public void Execute()
        {
            var info = _dllSrv.GetAssemblyInformation(System.Reflection.Assembly.GetExecutingAssembly());
        }



    }
}
