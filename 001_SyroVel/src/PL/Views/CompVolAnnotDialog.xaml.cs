using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The TIN volume report dialog; its DataContext is a CompVolAnnotVM.</summary>
    public partial class CompVolAnnotDialog : MetroWindow
    {
        public CompVolAnnotDialog()
        {
            InitializeComponent();
        }
    }
}
