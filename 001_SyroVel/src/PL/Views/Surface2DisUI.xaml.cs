using SyroVel.PL.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for Surface2DisUI.xaml
    /// </summary>
    public partial class Surface2DisDialog : MetroWindow
    {
        /// <summary>
        /// Code-behind for a MahApps MetroWindow dialog whose constructor only loads the
        /// XAML-defined layout with InitializeComponent.
        /// </summary>
        public Surface2DisDialog()
        {
            InitializeComponent();
        }
    }
}
