/*
 * Partial dialog class; its constructor does nothing beyond building its XAML-declared components.
 */
namespace SyroVel.PL.Views
{
    public partial class MakeDisDialog
    {
        public MakeDisDialog()
        {
            InitializeComponent();
        }
    }
}
