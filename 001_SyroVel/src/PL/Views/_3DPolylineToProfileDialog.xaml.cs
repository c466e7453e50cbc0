/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for _3DPolylineToProfileDialog.xaml
    /// </summary>
    public partial class _3DPolylineToProfileDialog : UserControl
    {
        public _3DPolylineToProfileDialog()
        {
            InitializeComponent();
        }
    }
}
