/*
 * Code-behind for a MahApps MetroWindow dialog; the constructor only builds the window from its
 * XAML markup through InitializeComponent.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for PointsByAOEDialog.xaml
    /// </summary>
    public partial class PointsByAOEDialog : MetroWindow
    {
        public PointsByAOEDialog()
        {
            InitializeComponent();
        }
    }
}
