using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for ExportDisAndRegDialog.xaml
    /// </summary>
    public partial class ExportDisAndRegDialog : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML content and must run first.
        /// </summary>
        public ExportDisAndRegDialog()
        {
            InitializeComponent();
        }
    }
}
