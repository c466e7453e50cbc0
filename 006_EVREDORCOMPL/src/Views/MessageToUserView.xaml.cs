/*
 * Code-behind for a control that hosts a browser. Each navigation request goes to
 * MessageToUserWindowVM only when that view model is the DataContext and its
 * IsUseDefaultBrowserToNavigate flag is set.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using EVREDOR.COM.PL.ViewModels;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для MessageToUserView.xaml
    /// </summary>
    public partial class MessageToUserView : UserControl
    {
        public MessageToUserView()
        {
            InitializeComponent();
        }

        private void WB_Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            MessageToUserWindowVM vm = DataContext as MessageToUserWindowVM;
            if (vm != null)
            {
                if (vm.IsUseDefaultBrowserToNavigate)
                {
                    // The event args are passed on so the view model can act on the pending
                    // navigation.
                    vm.Navigating(sender, e);
                }
            }
        }
    }
}
