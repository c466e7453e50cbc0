using System.Windows;
using System.Windows.Controls;


namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for SurfaceBou.xaml
    /// </summary>
    public partial class SurfaceBouDialog
    {
        /// <summary>
        /// The base type MetroWindow comes from the XAML root element's partial declaration.
        /// </summary>
        public SurfaceBouDialog()
        {
            InitializeComponent();
        }
    }
}
