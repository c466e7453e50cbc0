/*
 * Runs an AutoCAD command that, after a license check, shows the reg and dis export dialog through
 * IPLSrv, using a view model whose Execute and Cancel commands call back into this class. The
 * Execute callback validates the chosen file settings, hands the view model's Settings and
 * Collections to ExportDisRegBL, saves the settings, sets DialogResult to OK and closes the
 * window. Cancel sets DialogResult to Cancel and closes it. The view model in _edrVM is the state
 * both callbacks share, so it is assigned before the dialog is shown. The command's finally step
 * saves settings and closes the window again on every exit.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using SyroVel.C3DData.BusinessLogic;
using SyroVel.PL.Models.ExportDisAndReg;
using SyroVel.PL.ViewModels;
using SyroVel.Services;
using SyroVel.Utils;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using SysVer = System.Version;
using Exception = System.Exception;

namespace SyroVel.C3DData.Commands
{
    public class ExportDisRegCMD : IC3DCMD
    {
        public SysVer Version
        {
            get => _version;
            set => _version = value;
        }

        const string VersString = "LorriTo Civil3DIL Export Reg And Dis, version: {0}";
        const string CmdName = "TCAD_ExportDisReg";
        const string SuccesfulResStr = "The export reg and dis command was successfully completed";
        const string FailedCmdStr = "Failed to operate the export regd and is command.";
        const string StartCmdStr = "Start of command: ";
        const string EndCmdStr = "End of command: ";
        const string CancelFailureStr = "Cancel Command failure";
        const string SelectFileStr = "Must select at least one file!";
        const string SelectRegFileStr = "Select REG (points) file name first";
        const string SelectDisFileStr = "Select DIS (breaklines) file name first";

        readonly ILogService _log = App.GetService<ILogService>();
        readonly ILicService _lic = App.GetService<ILicService>();
        readonly IDialogService _diag = App.GetService<IDialogService>();
        private readonly IC3DDataAccess _c3dData = App.GetService<IC3DDataAccess>();
        readonly IDataIOService iOService = App.GetService<IDataIOService>();
        readonly IPLSrv _plSrv = App.GetService<IPLSrv>();

        readonly string _dialogTitle;

        SysVer _version = new(2024, 1, 1);

        readonly Editor _ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

        /// <summary>
        /// Set by Execute before the dialog opens and read with ! by the callbacks, which are only
        /// handed to this view model.
        /// </summary>
        private ExportDisRegVM? _edrVM;

        public ExportDisRegCMD()
        {
            _ed.WriteMessage(string.Format(VersString, Version) + Environment.NewLine);

            _dialogTitle = SD.APP_NAME + " - Export Reg and Dis data";
        }

        [CommandMethod(CmdName)]
        public void Execute()
        {
            try
            {
                if (!_lic.CheckLic())
                {
                    return;
                }

                _log.Inf(StartCmdStr + string.Format(VersString, Version) + Environment.NewLine);

                _edrVM = new(Version)
                {
                    ExecuteCmd = new RelayCommand<object>(ExportDisReg_Execute, ExecuteCan),
                    CancelCmd = new RelayCommand<object>(CancelRegDis_Execute, CancelCan)
                };

                // The export runs from the dialog's Execute button; any other close is a cancel.
                if (!_plSrv.ShowExportDisReg(_edrVM))
                {
                    _ed.WriteMessage("\r\nThe command was cancelled.");
                }
            }
            catch (Exception e)
            {
                // handle exception
                FunLogErr(e, FailedCmdStr);

                return;
            }
            finally
            {
                // Also runs after the license-check return and after the catch, so WriteSettings
                // and Close both allow a null view model.
                WriteSettings();
                _log.Inf($"End of command: {VersString} v{Version}");

                Close();
            }
        }

        /// <summary>
        /// Always true, so Cancel is never disabled.
        /// </summary>
        private bool CancelCan(object args)
        {
            return true;
        }

        private void CancelRegDis_Execute(object args)
        {
            try
            {
                _edrVM!.DialogResult = System.Windows.Forms.DialogResult.Cancel;

                Close();
            }
            catch (Exception e)
            {
                _log.Err($"{_edrVM!.GetDialogTitle()} {CancelFailureStr}" + Environment.NewLine + e.Message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Always true, so the Execute button stays enabled and the file checks happen in Validate
        /// when it is pressed.
        /// </summary>
        private bool ExecuteCan(object args)
        {
            return true;
        }

        private void ExportDisReg_Execute(object args)
        {
            try
            {
                // On failed validation nothing is exported, DialogResult is left unchanged and the
                // dialog stays open so the selection can be corrected.
                if (!Validate())
                    return;

                ExportDisRegBL orBL = new();
                orBL.SetExportDisRegData(_edrVM!.Settings, _edrVM!.Collections);

                _edrVM!.WriteSettings();

                // Set before Close so the result is already OK when the window shuts.
                _edrVM!.DialogResult = System.Windows.Forms.DialogResult.OK;

                Close();
            }
            catch (Exception ex)
            {
                // Reached when validation passed but the export or settings save threw;
                // DialogResult and Close are skipped, so the dialog stays open after the error is
                // logged and printed.
                _log.Err("Failed to operate the export regd and is command." + ex.Message + Environment.NewLine);
                _ed.WriteMessage("\r\nFailed to operate the export reg and dis command.");
            }
        }

        /// <summary>
        /// Returns false when neither output is ticked or a ticked output has no path. After the
        /// first check the checks do not stop early, so every matching message is shown. For
        /// example, with only the reg file ticked and an empty RegFilePath, the user sees
        /// SelectFileStr, then SelectRegFileStr, and false is returned.
        /// </summary>
        private bool Validate()
        {
            bool ret = true;
            // Selecting neither file fails validation, since at least one file must be chosen.
            if (!_edrVM!.Settings.IsRegFile && !_edrVM!.Settings.IsDisFile)
            {
                _diag.ShowErr(_dialogTitle, SelectFileStr);
                return false;
            }

            if ((_edrVM!.Settings.IsRegFile && string.IsNullOrEmpty(_edrVM!.Settings.RegFilePath)) ||
                (_edrVM!.Settings.IsDisFile && string.IsNullOrEmpty(_edrVM!.Settings.DisFilePath)))
            {
                _diag.ShowErr(_dialogTitle, SelectFileStr);
                ret = false;
            }

            if (_edrVM!.Settings.IsDisFile && string.IsNullOrEmpty(_edrVM!.Settings.DisFilePath))
            {
                _diag.ShowErr(_dialogTitle, SelectDisFileStr);
                ret = false;
            }
            if (_edrVM!.Settings.IsRegFile && string.IsNullOrEmpty(_edrVM!.Settings.RegFilePath))
            {
                _diag.ShowErr(_dialogTitle, SelectRegFileStr);
                ret = false;
            }

            return ret;
        }

        #region settings and windows handle

        private void WriteSettings()
        {
            _edrVM?.WriteSettings();
        }

        /// <summary>
        /// Reports one failure three ways: a log entry with the exception message, an error dialog
        /// titled with VersString followed by the version, and a command-line line.
        /// </summary>
        private void FunLogErr(Exception e, string title)
        {
            _log.Err(title + Environment.NewLine + e.Message);
            _diag.ShowErr($"{VersString} v{Version}", title);
            _ed.WriteMessage(title + Environment.NewLine);
        }

        /// <summary>
        /// Casts the view model's Window to a WPF Window and closes it; reached both from the
        /// callbacks and from Execute's finally, and skipped when the view model or its window is
        /// null.
        /// </summary>
        private void Close()
        {
            if (_edrVM != null && _edrVM.Window != null)
                ((System.Windows.Window)_edrVM.Window).Close();

        }

        #endregion
    }
}
