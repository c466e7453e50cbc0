using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for DisAndRegToDrawingDialog.xaml
    /// </summary>
    public partial class DisAndRegToDrawingDialog : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML content and must run first.
        /// </summary>
        public DisAndRegToDrawingDialog()
        {
            InitializeComponent();
        }
    }
}
