/*
 * Builds a surface from DIS/REG data through a dialog. After a license check, Execute creates
 * DisAndRegToSurfaceVM, wires its execute and cancel commands to Execute_Click and Cancel_Click,
 * and shows it through IPLSrv. The real work happens inside Execute_Click while the window is
 * open: it validates the settings, saves them to a data file, runs DisAndRegToSurfaceBL against
 * the view model, marks the dialog OK and closes the window. Cancel_Click sets Cancel and closes
 * the window instead. The finally block in Execute writes the view model's settings and closes its
 * window whatever the outcome.
 */
using SyroVel.C3DData.BL;
using SyroVel.Services;
using SyroVel.Utils;
using SyroVel.PL.Models;
using SyroVel.PL.Models.DisAndRegToSurface;
using SyroVel.PL.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.EditorInput;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    /// <summary>
    /// Main class of AutoCAD command
    /// </summary>
    public class DisAndRegToSurfaceCMD : IC3DCMD
    {
        const string CMD = "ELLERIA_SurfFromDisReg";
        private readonly ILogService _log = App.GetService<ILogService>();
        private readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
        private readonly ILicService _lic = App.GetService<ILicService>();
        private readonly IDialogService _dialog = App.GetService<IDialogService>();
        private readonly IDataIOService _dataIO = App.GetService<IDataIOService>();
        private Version _version = new(2025, 02, 23);   // Command version
        private DisAndRegToSurfaceVM Vm;
        /// <summary>
        /// Path of the file that Execute_Click writes Vm.Settings to before running the surface
        /// logic.
        /// </summary>
        private readonly string CSFilePath = Path.Combine(AppPath.AppDataC3DILDir, "DisAndRegToSurfaceSettings.data") ?? "";
        private readonly Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
        private readonly string _windowTitle;

        public Version Version { get => _version; set => _version = value; }

        /// <summary>
        /// The version message goes to the command line only when the instance is constructed, not
        /// inside Execute.
        /// </summary>
        public DisAndRegToSurfaceCMD()
        {
            ed.WriteMessage($"LorriTo Civil3DIL Dis And Reg To Surface, version: {Version}\n");   // Initial start command line message
            _windowTitle = SD.APP_NAME + " " + "Surface From Dis And Reg";
        }

        [CommandMethod(CMD)]
        public void Execute()
        {
            try
            {
                if (!_lic.CheckLic())  // Check license
                {
                    return;
                }
                _log.Inf("Start of command: " + $"LorriTo Civil3DIL Dis And Reg To Surface, version: {Version}" + "\n");   // Log start command


                // Both CanExecute predicates always return true, so these commands never disable
                // the buttons; all validation happens inside Execute_Click.
                Vm = new DisAndRegToSurfaceVM(Version)
                {
                    ExecuteCmd = new RelayCommand<object>(Execute_Click, CanExecute),
                    CancelCmd = new RelayCommand<object>(Cancel_Click, CancelBtnCanExecute)
                };

                if (_plSrv.ShowDisRegToSurface(Vm))
                {
                    ed.WriteMessage("The dis and reg to surface command was successfully completed");  // Command is complete
                }

            }
            catch (Exception ex)
            {
                HandleError(ex, "Failed to operate the dis and reg to surface command.");
            }
            finally
            {
                WriteSettings();
                _log.Inf("End of command: " + $"LorriTo Civil3DIL Dis And Reg To Surface, version: {Version}");   // Log end command
                CloseWindow();
            }
        }

        private void Execute_Click(object p)
        {
            // IsIncorrectData returns true when every check passes, so a false result stops here
            // after that method has already shown its own warning.
            if (!IsIncorrectData())
            {
                return;
            }

            // Reached only when IsIncorrectData passed; each failure here shows a message and
            // leaves the window open so the user can correct the input.
            if (!Vm.IsSelectLeastOneFile())
            {
                _dialog.ShowMsg(_windowTitle ?? "", "Must select at least one file!");
                return;
            }
            if (!Vm.IsChooseSurfaceName())
            {
                _dialog.ShowMsg(_windowTitle ?? "", "Must write surface name!");
                return;
            }

            // Settings are saved before the surface is built, so they persist even if
            // SetDisAndRegToSurfaceData throws.
            _dataIO.Write<DisAndRegToSurfaceSettingsM>(Vm.Settings, CSFilePath);

            DisAndRegToSurfaceBL bL = new(Vm);
            bL.SetDisAndRegToSurfaceData();
            // DialogResult is set before Close, so it already reads OK when the window closes;
            // Cancel_Click follows the same order with Cancel.
            Vm.DialogResult = DialogResult.OK;
            Vm.Window.Close();
        }
        /// <summary>
        /// Controls if user input is correct
        /// </summary>
        /// <returns> 
        /// true if user input is correct; 
        /// false if user input has errors
        /// </returns>
        private bool IsIncorrectData()
        {
            // The else-if chain reports only the first failing rule. For example, with IsRegFile
            // true and RegFilePath empty, the REG warning appears and the DIS, BOU and
            // surface-name checks are skipped even if they would also fail.
            bool result = true;
            DisAndRegToSurfaceSettingsM s = Vm.Settings;

            if (!s.IsRegFile && !s.IsDisFile)
            {
                _dialog.ShowWrn(Vm.Title, "Must to choose the REG or DIS option!");
                result = false;
            }
            else if (s.IsRegFile && string.IsNullOrEmpty(s.RegFilePath))
            {
                _dialog.ShowWrn(Vm.Title, "REG file path can not be empty.");
                result = false;
            }
            else if (s.IsDisFile && string.IsNullOrEmpty(s.DisFilePath))
            {
                _dialog.ShowWrn(Vm.Title, "DIS file path can not be empty.");
                result = false;
            }
            else if (s.IsBouFile && string.IsNullOrEmpty(s.BouFilePath))
            {
                _dialog.ShowWrn(Vm.Title, "BOU file path can not be empty.");
                result = false;
            }
            else if (string.IsNullOrEmpty(s.SurfaceName))
            {
                _dialog.ShowWrn(Vm.Title, "Surface name can not be empty.");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Writes the current settings for the command.
        /// </summary>
        private void WriteSettings()
        {
            if (Vm != null)
            {
                Vm.WriteSettings();
            }
        }

        /// <summary>
        /// Handles exceptions by logging the error and displaying a user-friendly error message.
        /// </summary>
        private void HandleError(Exception ex, string logMsg)
        {
            _log.Err(logMsg + ": " + ex.Message);   // Add Error to log message
            _dialog.ShowErr($"LorriTo Civil3DIL Dis And Reg To Surface, version: {Version}", logMsg);  // Add Error to message box
            ed.WriteMessage(logMsg + "\n");   // Add Error to command line
        }

        private void CloseWindow()
        {
            if (Vm != null && Vm.Window != null)
            {
                Vm.Window.Close();
            }
        }

        private bool CanExecute(object p) => true;
        /// <summary>
        /// Closes through CloseWindow, which skips Close when Vm or its Window is null.
        /// </summary>
        private void Cancel_Click(object p)
        {
            Vm.DialogResult = DialogResult.Cancel;
            CloseWindow();
        }
        private bool CancelBtnCanExecute(object p) => true;
    }
}
