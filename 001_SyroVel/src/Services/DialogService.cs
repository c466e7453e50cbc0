/*
 * Wraps WinForms message boxes and file dialogs behind IDialogService, funnelling most overloads
 * into a few base members. Filter lists pass through Filter. A cancelled dialog answers an empty
 * string, except SaveFileDialogShow, which answers null. The _1 and ByPath variants forward to the
 * plain ones.
 */
using System.Windows.Forms;
using SyroVel.PL;

namespace SyroVel.Services
{
    /// <summary>Message boxes and file dialogs of the plug-in.</summary>
    public class DialogService : IDialogService
    {
        public void ShowErr(string title, string msg) => MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

        /// <summary>
        /// Shown with OK only; use the three-argument overload when the caller must read the
        /// pressed button.
        /// </summary>
        public void ShowWrn(string title, string msg) => ShowWrn(title, msg, MessageBoxButtons.OK);

        public DialogResult ShowWrn(string title, string msg, MessageBoxButtons buttons) => MessageBox.Show(msg, title, buttons, MessageBoxIcon.Warning);

        public void ShowMsg(string title, string msg) => MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);

        public void ShowAlertDialog(string msg) => ShowAlertDialog(SD.APP_NAME, msg);

        public void ShowAlertDialog(string title, string msg) => MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        /// <summary>Filters come as "Name|*.ext" items, or as a bare extension ("reg", ".reg"), and are joined into one filter string.</summary>
        public string OpenFileDialog(List<string> filters, string? initPath) => OpenFileDialog(initPath ?? "", "", Filter(filters));

        /// <summary>
        /// An item holding '|' is kept as it is, and any other item becomes a pattern pair. For
        /// example, ["reg", ".dis", "All|*.*"] gives "*.reg|*.reg|*.dis|*.dis|All|*.*", and an
        /// empty list gives "".
        /// </summary>
        private static string Filter(List<string> filters)
            => string.Join("|", filters.Select(f => f.Contains('|') ? f : $"*.{f.TrimStart('.')}|*.{f.TrimStart('.')}"));

        public string OpenFileDialog(string initDir, string title, string filter)
        {
            // The using declaration disposes the dialog once the chosen file name has been read.
            using var dlg = new OpenFileDialog { InitialDirectory = initDir, Title = title, Filter = filter };
            return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : "";
        }

        public string OpenFileDialog_1(List<string> filters, string? initPath, object? owner) => OpenFileDialog(filters, initPath);

        /// <summary>The answer is "" when the user cancels.</summary>
        public string SaveFileDialog_1(List<string> filters, string dir, string defaultName, object? owner)
        {
            using var dlg = new SaveFileDialog { InitialDirectory = dir, FileName = defaultName, Filter = Filter(filters) };
            return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : "";
        }

        /// <summary>
        /// For C:\a\b.reg the dialog opens in C:\a with b.reg filled in; a root path has no
        /// directory, so the folder becomes "".
        /// </summary>
        public string SaveFileDialogByPath(List<string> filters, string path) => SaveFileDialog_1(filters, Path.GetDirectoryName(path) ?? "", Path.GetFileName(path), null);

        public string SaveFileDialogByPath_1(List<string> filters, string path, object? owner) => SaveFileDialogByPath(filters, path);

        public string? SaveFileDialogShow(string title, string filter)
        {
            using var dlg = new SaveFileDialog { Title = title, Filter = filter };
            // Unlike the other file dialogs here, a cancel returns null rather than "".
            return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
        }

        /// <summary>
        /// Size and MinimumSize are the same, so the form opens at its smallest allowed size; it is
        /// returned without being shown.
        /// </summary>
        public HostForm CreateCmdHostDialog(int width, int height, string title)
            => new() { MinimumSize = new System.Drawing.Size(width, height), Size = new System.Drawing.Size(width, height), Text = title };
    }
}
