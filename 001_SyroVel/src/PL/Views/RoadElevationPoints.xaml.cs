/*
 * Code-behind for a MahApps MetroWindow dialog. After InitializeComponent loads the XAML layout,
 * the constructor also creates an Xceed ColorPicker that is held only in a local variable.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for RoadElevationPoints.xaml
    /// </summary>
    public partial class RoadElevationPointsDialog : MetroWindow
    {
        public RoadElevationPointsDialog()
        {   
            InitializeComponent();
            ColorPicker colorPicker = new ColorPicker();
        }
    }
}
