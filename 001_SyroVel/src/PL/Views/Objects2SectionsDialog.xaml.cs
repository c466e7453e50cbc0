using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>The objects to profile and section views dialog; its DataContext is an Objects2SectionsVM.</summary>
    public partial class Objects2SectionsDialog : MetroWindow
    {
        public Objects2SectionsDialog()
        {
            InitializeComponent();
        }
    }
}
