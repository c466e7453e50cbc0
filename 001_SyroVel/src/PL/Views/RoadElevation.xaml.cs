/*
 * Code-behind for a MahApps MetroWindow dialog; its constructor only calls InitializeComponent to
 * build the window from XAML.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for RoadElevation.xaml
    /// </summary>
    public partial class RoadElevationDialog : MetroWindow
    {
        public RoadElevationDialog()
        {
            InitializeComponent();
        }
    }
}
