/*
 * Code-behind for a user control that, on each Loaded event, hands setup to the PrefVM in its
 * DataContext by calling its Loaded method.
 */
using System.Windows.Controls;
using System.Windows;
using EVREDOR.COM.PL.ViewModels;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для PrefView.xaml
    /// </summary>
    public partial class PrefView : UserControl
    {
        public PrefView()
        {
            InitializeComponent();
        }

        private void ThisView_Loaded(object sender, RoutedEventArgs e)
        {
            PrefVM vm = this.DataContext as PrefVM;
            vm.Loaded();
        }
    }
}
