/*
 * Code-behind for a WPF user control that builds its layout from XAML and exposes a settable
 * integer percentage property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for PktUpdateDialog.xaml
    /// </summary>
    public partial class PktUpdateDialog : UserControl
    {
        public int percentage { get; set; }
        public PktUpdateDialog()
        {
            InitializeComponent();
        }

    }
}
