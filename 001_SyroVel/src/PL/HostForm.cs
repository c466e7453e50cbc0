using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace SyroVel.PL
{
    /// <summary>What a view model sees of the window that hosts its view.</summary>
    public interface IDialogHost
    {
        void Close();
        bool HasResult();
        bool? DialogResult { get; set; }
    }

    /// <summary>
    /// A WinForms form that hosts a WPF view in its ElementHost eHost, so the view runs inside
    /// AutoCAD's own window loop.
    /// </summary>
    public class HostForm : Form, IDialogHost
    {
        public ElementHost eHost = new() { Dock = DockStyle.Fill };

        /// <summary>The hosted view (a field: WPF types stay out of member signatures).</summary>
        public System.Windows.Controls.UserControl? view;

        public HostForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(eHost);
        }

        /// <summary>The form's own result: OK is true, None is no result, any other is false.</summary>
        bool? IDialogHost.DialogResult
        {
            get => DialogResult == System.Windows.Forms.DialogResult.None ? null : DialogResult == System.Windows.Forms.DialogResult.OK;
            set => DialogResult = value == null ? System.Windows.Forms.DialogResult.None : value.Value ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
        }

        public bool HasResult() => ((IDialogHost)this).DialogResult.HasValue;
    }
}
