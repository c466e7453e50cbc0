using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Layout profiles from picked 3D polylines along the chosen alignment.
    /// </summary>
    public partial class PLine2PlofDialog : MetroWindow
    {
        public PLine2PlofDialog()
        {
            InitializeComponent();
        }
    }
}
