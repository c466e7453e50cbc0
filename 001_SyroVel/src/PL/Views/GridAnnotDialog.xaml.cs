using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The grid volume report (grid volume surface) dialog; its DataContext is a GridAnnotVM.</summary>
    public partial class GridAnnotDialog : MetroWindow
    {
        public GridAnnotDialog()
        {
            InitializeComponent();
        }
    }
}
