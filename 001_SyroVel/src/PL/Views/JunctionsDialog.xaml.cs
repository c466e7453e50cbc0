using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// The junction tree: crossings and profiles to mark.
    /// </summary>
    public partial class JunctionsDialog : MetroWindow
    {
        public JunctionsDialog()
        {
            InitializeComponent();
        }
    }
}
