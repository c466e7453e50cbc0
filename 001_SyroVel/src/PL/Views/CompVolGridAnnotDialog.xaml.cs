using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The grid volume report (TIN volume surface) dialog; its DataContext is a CompVolGridAnnotVM.</summary>
    public partial class CompVolGridAnnotDialog : MetroWindow
    {
        public CompVolGridAnnotDialog()
        {
            InitializeComponent();
        }
    }
}
