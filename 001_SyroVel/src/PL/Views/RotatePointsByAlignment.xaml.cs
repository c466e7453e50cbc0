/*
 * Code-behind for a MahApps MetroWindow dialog whose constructor does nothing beyond loading the
 * XAML-defined layout with InitializeComponent.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for RotatePointsByAlignment.xaml
    /// </summary>
    public partial class RotatePointsByAlignmentDialog : MetroWindow
    {
        public RotatePointsByAlignmentDialog()
        {
            InitializeComponent();
        }
    }
}
