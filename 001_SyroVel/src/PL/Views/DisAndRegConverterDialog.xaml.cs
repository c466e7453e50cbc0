using MahApps.Metro.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// The DIS and REG converter dialog; its content is bound to DisAndRegConverterVM.
    /// </summary>
    public partial class DisAndRegConverterDialog : MetroWindow
    {
        public DisAndRegConverterDialog()
        {
            InitializeComponent();
        }
    }
}
