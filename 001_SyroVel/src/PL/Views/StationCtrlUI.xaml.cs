using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for StationCtrlUI.xaml
    /// </summary>
    public partial class StationCtrlDialog : MetroWindow
    {
        /// <summary>
        /// Code-behind for a MahApps MetroWindow dialog; its constructor only builds the window
        /// from XAML through InitializeComponent.
        /// </summary>
        public StationCtrlDialog()
        {
            InitializeComponent();
        }
    }
}
