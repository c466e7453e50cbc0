using System.Windows.Controls;
using System.Windows;
using EVREDOR.COM.PL.ViewModels;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }

        // Эвент запускается каждый раз при открытии отмеченного окна.
        // Но только при открытии, при изменении состояний не срабатывает.
        private void ThisView_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be an AboutVM here, or the cast gives null and the next
            // call throws.
            AboutVM vm = DataContext as AboutVM;
            vm.LoadRtf(Rtb_Agreement);
            vm.LoadSetupVersions();
            // Runs last, after the agreement text and setup versions are loaded.
            vm.SetHostWindowHeight();
        }
    }
}
