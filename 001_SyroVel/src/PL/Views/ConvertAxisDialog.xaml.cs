using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Converts polylines to alignments: by layer or picked.
    /// </summary>
    public partial class ConvertAxisDialog : MetroWindow
    {
        public ConvertAxisDialog()
        {
            InitializeComponent();
        }
    }
}
