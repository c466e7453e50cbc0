using SyroVel.Core.MVVM;
using SyroVel.PL.Models;

namespace SyroVel.PL.ViewModels
{
    /// <summary>
    /// View model of the MVVM test view (ELLERIA_DEBUG_TEST): the form that hosts the view, and the
    /// test model the view binds to.
    /// </summary>
    public class MVVMTestVM : BaseVM
    {
        public MVVMTestVM(HostForm hostForm)
        {
            HostView = hostForm;
        }

        public AppTestM AppTest { get; } = new AppTestM();
    }
}
