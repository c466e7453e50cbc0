/*
 * Opens the plugin's dialogs inside AutoCAD and reports whether the user confirmed each one. Most
 * Show methods follow one sequence: create the dialog, hand it to the view model through
 * vm.Window, set it as DataContext, show it modally with AutoCAD's main window as owner, and then
 * compare vm.DialogResult with DialogResult.OK. The outcome therefore comes from the view model,
 * not from the window's return value. ShowHelpCmd reads the window's own return value instead.
 * ShowPktUpdate wraps a user control in a WinForms host form built by CreateHostDialog and opens a
 * modeless progress window first, which ClosePktUpdateAsync later fills and closes through the
 * shared pWindow field.
 */
using System;
using System.Threading.Tasks;

using Autodesk.AutoCAD.ApplicationServices.Core;

using SyroVel.PL;
using SyroVel.PL.Core.Interfaces;
using SyroVel.PL.ViewModels;
using SyroVel.PL.Views;
using SyroVel.PL.Views.ExportRegDisViews;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SyroVel.Services
{
    public class PLSrv : IPLSrv
    {
        /// <summary>
        /// Static, so it is shared by every PLSrv instance, and each CreateHostDialog call
        /// overwrites it with the newest host form.
        /// </summary>
        static IDialogHost Idialog = null;
        /// <summary>
        /// Holds the progress window opened by ShowPktUpdate. It stays null until that method runs,
        /// which makes ClosePktUpdateAsync do nothing, and each ShowPktUpdate call replaces it with
        /// a new window.
        /// </summary>
        ServicePktUpdateDialog pWindow;
        /// <summary>
        /// Wraps a WPF user control in a HostForm and returns it as the dialog host. The control's
        /// DataContext must implement ICommandInfo, otherwise the cast throws. Its Width and Height
        /// become both the starting size and the minimum size, truncated to whole pixels (420.7 by
        /// 300.2 gives a 420 by 300 form that cannot be made smaller). A null title leaves the form
        /// caption empty.
        /// </summary>
        public IDialogHost CreateHostDialog(System.Windows.Controls.UserControl cmdCtrlView, string? title = null, bool isAllowGrow = true)
        {
            var iInfo = (ICommandInfo)cmdCtrlView.DataContext;
            var eHost = new HostForm
            {
                MinimumSize = new System.Drawing.Size((int)iInfo.Width, (int)iInfo.Height),
                Size = new System.Drawing.Size((int)iInfo.Width, (int)iInfo.Height),
                Text = title
            };
            // The border is set to Sizable only when growth is allowed. Otherwise the form keeps
            // whatever border style HostForm gives it, while the minimum size set above still
            // applies.
            if (isAllowGrow) eHost.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            // The control goes into HostForm's own eHost member, which holds the WPF content
            // inside the WinForms window.
            eHost.eHost.Child = cmdCtrlView;
            // The host is stored before it is returned, so the static field always points at the
            // most recently built host.
            Idialog = eHost;
            return eHost;
        }
        /// <summary>
        /// Shows the dialog owned by AutoCAD's main window and returns true only when the view
        /// model ends with DialogResult.OK. Cancel, any other value, or a result left unset all
        /// return false.
        /// </summary>
        public bool ShowDisRegToSurface(DisAndRegToSurfaceVM vm)
        {
            var view = new DisAndRegToSurfaceDialog();
            // The view model gets its window before the dialog is displayed, so it already holds
            // the window while the dialog is open.
            vm.Window = view;
            view.DataContext = vm;
            // ShowModalWindow blocks until the window closes, so vm.DialogResult is read only
            // after the user is done. The final false asks AutoCAD not to keep the window's size
            // and position.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
            Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, view, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Same show-and-read sequence as above, with the converter dialog and its view model.
        /// </summary>
        public bool ShowDisAndRegConverter(DisAndRegConverterVM vm)
        {
            var dlg = new DisAndRegConverterDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// The import dialog follows the same sequence; the caller sees true only for an OK result
        /// stored on the view model.
        /// </summary>
        public bool ShowImportDisReg(ImportDisRegVM vm)
        {
            var view = new ImportDisRegDialog();
            vm.Window = view;
            view.DataContext = vm;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
            Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, view, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowExportRegDisBou(ExportRegDisBouVM vm)
        {
            var dlg = new ExportRegDisBouDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowHelpCmd(HelpCmdVM vm)
        {
            // Sizes come from the view model, and the help file path is given to the dialog before
            // it is shown.
            var dlg = new HelpCmdDialog()
            {
                DataContext = vm,
                Height = vm.Height,
                Width = vm.Width,
                MinHeight = vm.MinHeight,
                MinWidth = vm.MinWidth,
                Path = vm.HelpFilePath
            };
            vm.Window = dlg;
            // Navigation starts before the modal loop, so the help content is requested while the
            // window is still being set up.
            dlg.Navigate();
            // Unlike the other Show methods, this one uses the window's own nullable return value
            // and does not read a result from the view model.
            var result = Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            // A null result (the window closed without setting one) counts as declined, the same
            // as an explicit false. Only true makes the method return true.
            if (!result.HasValue)
                return false;
            if (result == false)
                return false;
            return true;
        }
        /// <summary>
        /// The road elevation dialog uses the plain sequence: wire up the view model, show modally,
        /// then compare the view model's result with OK.
        /// </summary>
        public bool ShowRoadElevationMain(RoadElevationVM vm)
        {
            var view = new RoadElevationDialog();
            vm.Window = view;
            view.DataContext = vm;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
            Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, view, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowRoadElevationPointsDialog(RoadElevationPointsVM vm)
        {
            var dlg = new RoadElevationPointsDialog();
            // Only the wiring and the display are guarded; an exception thrown while constructing
            // the dialog above still reaches the caller.
            try
            {
                vm.Window = dlg;
                dlg.DataContext = vm;
                Application.ShowModalWindow(
                                     Application.MainWindow.Handle,
                                     dlg,
                                     false);
            }
            catch (Exception ex) { App.GetService<ILogService>().Err(ex.Message); }
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Junctions dialog, same sequence; the result comes only from the view model once the
        /// window has closed.
        /// </summary>
        public bool ShowJunctions(JunctionsVM vm)
        {
            var dlg = new JunctionsDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowGridAnnot(GridAnnotVM vm)
        {
            var dlg = new GridAnnotDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowCompVolGridAnnot(CompVolGridAnnotVM vm)
        {
            var dlg = new CompVolGridAnnotDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowPLine2Plof(PLine2PlofVM vm)
        {
            var dlg = new PLine2PlofDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Same sequence for the make dialog, using the fully qualified Application type rather
        /// than the alias.
        /// </summary>
        public bool ShowMakeDis(MakeDisVM vm)
        {
            var view = new MakeDisDialog();
            vm.Window = view;
            view.DataContext = vm;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
            Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, view, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowSurface2Dis(Surface2DisVM vm)
        {
            var dlg = new Surface2DisDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowSurfaceBou(SurfaceBouVM vm)
        {
            var dlg = new SurfaceBouDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            // Single-line form of the same modal call: owner handle, dialog, and no saved size or
            // position.
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowSurfacePointsAnnotation(SurfacePointsAnnotationVM vm)
        {
            var dlg = new SurfacePointsAnnotationDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowPGroup2REG(PGroup2REGVM vm)
        {
            var dlg = new PGroup2REGDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowPktUpdate(PktUpdateVM vm)
        {
            // This view is a user control, not a window, because CreateHostDialog accepts only a
            // UserControl. The host form takes its size from the view model through ICommandInfo,
            // so this view model must implement that interface.
            var view = new PktUpdateDialog()
            {
                DataContext = vm,
                Height = vm.Height,
                Width = vm.Width,
                MinHeight = vm.MinHeight,
                MinWidth = vm.MinWidth
            };
            // The dialog title comes from the view model, and the default isAllowGrow of true
            // makes the host form resizable.
            var viewHost = CreateHostDialog(view, vm.GetDialogTitle());
            // The view model receives the host form rather than the view, which gives it access to
            // the WinForms window that actually shows the dialog.
            vm.HostView = viewHost;
            // A new progress window is created on every call, and ClosePktUpdateAsync later uses
            // it through pWindow.
            pWindow = new ServicePktUpdateDialog();
            // The progress window is shown modeless first because the next call blocks; opened
            // afterwards, it would not appear until the dialog had closed.
            Application.ShowModelessWindow(Application.MainWindow.Handle, pWindow, false);
            // The cast depends on CreateHostDialog returning a HostForm, which must be a WinForms
            // Form for AutoCAD to show it as a modal dialog.
            Application.ShowModalDialog((System.Windows.Forms.Form)viewHost);
            // The outcome is read from the hosted dialog once it closes. It is true only when the
            // host reports a result and that result is true, so a dialog with no result counts as
            // cancelled.
            if (viewHost.HasResult() && viewHost.DialogResult == true)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Completes and closes the progress window opened by ShowPktUpdate. If ShowPktUpdate has
        /// not run yet, pWindow is null and the method returns right away.
        /// </summary>
        public async Task ClosePktUpdateAsync()
        {
            if (pWindow != null)
            {
                // The bar is set to 100, then the 750 ms pause keeps the finished bar on screen
                // briefly before the window closes.
                pWindow.pbStatus.Value = 100;
                await Task.Delay(750);
                pWindow.Close();
            }
        }
        /// <summary>
        /// The export dialog follows the plain sequence; true means the view model reported OK
        /// after the window closed.
        /// </summary>
        public bool ShowExportDisReg(ExportDisRegVM vm)
        {
            var view = new ExportDisRegDialog();
            vm.Window = view;
            view.DataContext = vm;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
            Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, view, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Same sequence for the points dialog: the view model is wired to its window before
        /// display and is read once the window closes.
        /// </summary>
        public bool ShowPointsByAOE(PointsByAOEVM vm)
        {
            var dlg = new PointsByAOEDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowReportPointsByAlingment(ReportPointsByAlingmentVM vm)
        {
            var dlg = new ReportPointsByAlingmentDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowPointsVSSurfaceCompare(PointsVSSurfaceCompareVM vm)
        {
            var dlg = new PointsVSSurfaceCompareDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowRotatePointsByObjects(RotatePointsByObjectsVM vm)
        {
            var dlg = new RotatePointsByObjectsDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowRotatePointsByAlignment(RotatePointsByAlignmentVM vm)
        {
            var dlg = new RotatePointsByAlignmentDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// The view model type ConvertToAxisVM pairs with ConvertAxisDialog, and the method name
        /// follows the dialog's name.
        /// </summary>
        public bool ShowConvertAxis(ConvertToAxisVM vm)
        {
            var dlg = new ConvertAxisDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowCLElev(CLElevVM vm)
        {
            var dlg = new CLElevDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowFastProfiles(FastProfilesVM vm)
        {
            var dlg = new FastProfilesDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowObjects2Sections(Objects2SectionsVM vm)
        {
            var dlg = new Objects2SectionsDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowCompVolAnnot(CompVolAnnotVM vm)
        {
            var dlg = new CompVolAnnotDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;

            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Grid annotation for views uses the same wiring, with the same owner and the same
        /// no-persist flag as the other grid annotation dialogs.
        /// </summary>
        public bool ShowViewGridAnnot(ViewGridAnnotVM vm)
        {
            var dlg = new ViewGridAnnotDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowRoadSlopeCalc(RoadSlopeCalcVM vm)
        {
            var dlg = new RoadSlopeCalcDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(
                Application.MainWindow.Handle,
                dlg,
                false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowStationCtrl(StationCtrlVM vm)
        {
            var dlg = new StationCtrlDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// This dialog is separate from ShowExportRegDisBou's dialog, and each has its own view
        /// model type.
        /// </summary>
        public bool ShowExportRegDis(ExportRegDisVM vm)
        {
            var dlg = new ExportRegDisDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        public bool ShowTemplates(TemplatesVM vm)
        {
            var dlg = new TemplatesDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Last of the plain-sequence dialogs; like the others, it returns true only when the view
        /// model's result is OK.
        /// </summary>
        public bool ShowXdataManager(XdataManagerVM vm)
        {
            var dlg = new XdataManagerDialog();
            vm.Window = dlg;
            dlg.DataContext = vm;
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, false);
            return vm.DialogResult == System.Windows.Forms.DialogResult.OK;
        }
    }
}
