using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Surface profiles and profile views for the ticked alignments.
    /// </summary>
    public partial class FastProfilesDialog : MetroWindow
    {
        public FastProfilesDialog()
        {
            InitializeComponent();
        }
    }
}
