using System.Windows;

namespace EVREDOR.COM.PL.Views
{
    /// <summary>
    /// Логика взаимодействия для MessageToUserWindow.xaml
    /// </summary>
    public partial class MessageToUserWindow : Window
    {
        /// <summary>
        /// All layout and behaviour come from the XAML.
        /// </summary>
        public MessageToUserWindow()
        {
            InitializeComponent();
        }
    }
}
