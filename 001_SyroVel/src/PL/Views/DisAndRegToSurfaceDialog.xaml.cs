using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// The surface from DIS and REG files dialog; its content is bound to DisAndRegToSurfaceVM.
    /// </summary>
    public partial class DisAndRegToSurfaceDialog : MetroWindow
    {
        public DisAndRegToSurfaceDialog()
        {
            InitializeComponent();
        }
    }
}
