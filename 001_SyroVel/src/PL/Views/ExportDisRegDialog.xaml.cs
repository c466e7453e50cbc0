using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The REG and DIS export dialog of ExportDisRegVM.</summary>
    public partial class ExportDisRegDialog : MetroWindow
    {
        public ExportDisRegDialog()
        {
            InitializeComponent();
        }
    }
}
