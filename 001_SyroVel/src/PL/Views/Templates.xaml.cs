/*
 * Code-behind for a MahApps MetroWindow dialog; the constructor builds the window from XAML
 * through InitializeComponent, and the class also holds the window's Loaded event handler.
 */
using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for Templates.xaml
    /// </summary>
    public partial class TemplatesDialog : MetroWindow
    {
        public TemplatesDialog()
        {
            InitializeComponent();
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
