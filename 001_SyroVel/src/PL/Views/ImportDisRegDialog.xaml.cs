/*
 * Partial dialog class whose constructor only builds the components declared in its XAML.
 */
namespace SyroVel.PL.Views
{
    public partial class ImportDisRegDialog
    {
        public ImportDisRegDialog()
        {
            InitializeComponent();
        }
    }
}
