/*
 * Backs the output page of the export wizard, where the user turns on the .reg and/or .dis output
 * and picks a save path for each. Each browse command can run only while its output is switched
 * on. A cancelled save dialog leaves the stored path unchanged. The parent's next command checks
 * IsValid before it saves the settings and closes the dialog.
 */
using CommunityToolkit.Mvvm.Input;
using SyroVel.PL.Models.ExportRegDis;
using SyroVel.Services;

namespace SyroVel.PL.ViewModels
{
    public class OutputExportRegDisVM : BaseExportRegDisVM
    {
        /// <inheritdoc />
        public override string DisplayName => $"Output File(s)";

        /// <summary>
        ///  Provide services such as dialogs
        /// </summary>
        private readonly IDialogService _dlgSrv = App.GetService<IDialogService>()!;

        public OutputExportRegDisVM(ExportRegDisVM vm, ExportRegDisSettingsM m) : base(vm, m)
        {
            SetUpCmd();
        }

        #region[  --- Commands --- ]

        public RelayCommand<object>? BrowseRegCmd { get; private set; }
        public RelayCommand<object>? BrowseDisCmd { get; private set; }

        /// <summary>
        ///     Setup all Commands of this VM
        /// </summary>
        private void SetUpCmd()
        {
            BrowseDisCmd = new RelayCommand<object>(OnBrowseDisCmd, CanBrowseDisCmd);
            BrowseRegCmd = new RelayCommand<object>(OnBrowseRegCmd, CanBrowseRegCmd);
        }

        #region [ --- On / Can --- ]

        private bool CanBrowseRegCmd(object? a)
        {
            return Settings.IsCreateReg;
        }

        private void OnBrowseRegCmd(object? a)
        {
            string extension = ".reg";
            // The filter uses the description|pattern form, with the pattern as its own
            // description. An empty or null result, as from a cancelled dialog, keeps the previous
            // path.
            string? filePath = _dlgSrv.SaveFileDialogShow(extension, $"*{extension}|*{extension}");
            if (!string.IsNullOrEmpty(filePath))
                Settings.PathToReg = filePath;
        }

        private bool CanBrowseDisCmd(object? a)
        {
            return Settings.IsCreateDis;
        }

        private void OnBrowseDisCmd(object? a)
        {
            string extension = ".dis";
            string? filePath = _dlgSrv.SaveFileDialogShow(extension, $"*{extension}|*{extension}");
            if (!string.IsNullOrEmpty(filePath))
                Settings.PathToDis = filePath;
        }

        #endregion

        #endregion
        /// <summary>
        /// Passes only when at least one output is on and every enabled output has a path. For
        /// example, Reg switched on with an empty PathToReg fails, while an empty PathToDis is
        /// ignored when Dis is off.
        /// </summary>
        internal override bool IsValid()
        {
            if (Settings.IsCreateDis == false && Settings.IsCreateReg == false)
                return false;
            if (string.IsNullOrEmpty(Settings.PathToDis) && Settings.IsCreateDis)
                return false;
            if (string.IsNullOrEmpty(Settings.PathToReg) && Settings.IsCreateReg)
                return false;

            return true;
        }
    }
}
