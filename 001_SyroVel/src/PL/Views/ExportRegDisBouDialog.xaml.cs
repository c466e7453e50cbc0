using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The REG, DIS and BOU export dialog of ExportRegDisBouVM.</summary>
    public partial class ExportRegDisBouDialog : MetroWindow
    {
        public ExportRegDisBouDialog()
        {
            InitializeComponent();
        }
    }
}
