using System.Windows.Controls;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Hosts the pages: its templates show the active workspace of HostVM (its DataContext).
    /// </summary>
    public partial class HostView : UserControl
    {
        public HostView()
        {
            InitializeComponent();
        }
    }
}
