/*
 * Code-behind for a MahApps MetroWindow dialog; the constructor only builds the window from its
 * XAML through InitializeComponent.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for RoadSlopeCalcUI.xaml
    /// </summary>
    public partial class RoadSlopeCalcDialog : MetroWindow
    {
        public RoadSlopeCalcDialog()
        {
            InitializeComponent();
        }
    }
}
