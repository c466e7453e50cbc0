/*
 * Code-behind for a MahApps MetroWindow dialog with three combo boxes that each trigger the same
 * refresh. When the data context is a PointsVSSurfaceCompareVM, the view model refills its
 * comparison collection and the data grid is rebound to it.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for PointsVSSurfaceCompare.xaml
    /// </summary>
    public partial class PointsVSSurfaceCompareDialog : MetroWindow
    {
        public PointsVSSurfaceCompareDialog()
        {
            InitializeComponent();
        }

        private void comboPtGrp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern test fails while no matching view model is set, so the handler returns
            // without touching the grid.
            if (this.DataContext is not PointsVSSurfaceCompareVM vm)
            {
                return;
            }

            vm.FillGrid();
            // Clearing ItemsSource first makes the grid reload even when FillGrid leaves the same
            // collection instance in place.
            ThisDataGrid.ItemsSource = null;
            ThisDataGrid.ItemsSource = vm.Collections.PointsVSSurfaceCompareColl;
        }

        private void comboDrawigs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is not PointsVSSurfaceCompareVM vm)
            {
                return;
            }

            vm.FillGrid();
            ThisDataGrid.ItemsSource = null;
            ThisDataGrid.ItemsSource = vm.Collections.PointsVSSurfaceCompareColl;
        }

        private void comboSurfaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is not PointsVSSurfaceCompareVM vm)
            {
                return;
            }

            vm.FillGrid();
            ThisDataGrid.ItemsSource = null;
            ThisDataGrid.ItemsSource = vm.Collections.PointsVSSurfaceCompareColl;
        }
    }
}
