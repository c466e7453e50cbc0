using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The point groups to REG dialog of PGroup2REGVM.</summary>
    public partial class PGroup2REGDialog : MetroWindow
    {
        public PGroup2REGDialog()
        {
            InitializeComponent();
        }
    }
}
