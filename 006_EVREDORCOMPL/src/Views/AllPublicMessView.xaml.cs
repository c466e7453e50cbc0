/*
 * Code-behind for a user control whose Loaded handler takes the AllPublicMessVM from DataContext
 * and asks it to set the height of the host window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using EVREDOR.COM.PL.ViewModels;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для AllPublicMessView.xaml
    /// </summary>
    public partial class AllPublicMessView : UserControl
    {
        public AllPublicMessView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        // Когда вьюшка уже загружена
        private void hostView_Loaded(object sender, RoutedEventArgs e)
        {
            AllPublicMessVM vm = this.DataContext as AllPublicMessVM;
            // This runs on Loaded, once the control has joined its visual tree, so the view model
            // can size the window that hosts it.
            vm.SetHostWindowHeight();
        }
    }
}
