using System.Windows;
using System.Windows.Controls;

namespace SyroVel.PL.Views
{
    /// <summary>
    /// Interaction logic for MVVMTestView.xaml
    /// </summary>
    public partial class MVVMTestView : UserControl
    {
        public MVVMTestView()
        {
            // Loads the controls declared in the paired XAML; this view has no other logic.
            InitializeComponent();
        }
    }
}
