/*
 * Shows text in a plain WPF message box with an OK button and no caption.
 */
using System.Windows;

namespace EVREDOR.COM.PL.Services
{
    public static class DlgSrv
    {
        public static void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }
    }
}
