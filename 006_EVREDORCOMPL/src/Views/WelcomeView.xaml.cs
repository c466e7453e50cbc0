/*
 * Code-behind for a user control that, once loaded, takes the WelcomeVM from its DataContext and
 * has it set the height of the window that hosts the view.
 */
using System.Windows.Controls;
using System.Windows;
using EVREDOR.COM.PL.ViewModels;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }

        private void Welcome_View_Loaded(object sender, RoutedEventArgs e)
        {
            WelcomeVM vm = this.DataContext as WelcomeVM;
            vm.SetHostWindowHeight();
        }
    }
}
