/*
 * Checks the licence, loads the command libraries and then shows a WPF test view inside a host
 * dialog created by the dialog service. The view's DataContext is a view model that receives the
 * host form, and the form is shown modally over the AutoCAD main window. No exception is caught
 * here.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.PL.Views;

namespace SyroVel.C3DData.Commands
{
    public class MVVMTestC3DCMD : IC3DCMD
    {
        #region Const command line name
        private const string COMMAND_LINE_NAME = "ELLERIA_DEBUG_TEST";
        private const string txtFormTitle = "LorriTo MVVM Test View";
        #endregion
        public Version Version
        {
            get
            {
                return ver;
            }

            set
            {
                ver = value;
            }
        }
        #region Readonly stuffs
        private readonly IDllService manager = App.GetService<IDllService>();
        private readonly ILicService lic = App.GetService<ILicService>();
        private readonly IDialogService dialog = App.GetService<IDialogService>();
        #endregion
        #region Variables
        private Version ver = new Version(2024, 1, 1);
        #endregion
        #region Constructors
        public MVVMTestC3DCMD()
        {

        }
        #endregion
        #region Autocad commands
        /// <summary>
        /// Uses the constant, so the registered command name and COMMAND_LINE_NAME cannot drift
        /// apart.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod(COMMAND_LINE_NAME)]
        public void Execute()
        {
            if (!lic.CheckLic())
            {
                return;
            }

            // Called before the view is built, and again on every run of the command.
            manager.LoadCommandLibs();

            // Example title: "<APP_NAME> LorriTo MVVM Test View v.2024.1.1".
            string txtFrmTitle = $"{SD.APP_NAME} {txtFormTitle} v.{Version}";
            var hostForm = dialog.CreateCmdHostDialog(600, 800, txtFrmTitle);
            var view = new MVVMTestView();
            // The view model gets the host form it lives in, so it can act on that form.
            var vModel = new PL.ViewModels.MVVMTestVM(hostForm);
            view.DataContext = vModel;
            hostForm.eHost.Child = view;
            // Blocks until the dialog closes, with the AutoCAD main window as its owner.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, hostForm);
        }
        #endregion
    }
}
