using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The centre line elevations dialog; its DataContext is a CLElevVM.</summary>
    public partial class CLElevDialog : MetroWindow
    {
        public CLElevDialog()
        {
            InitializeComponent();
        }
    }
}
