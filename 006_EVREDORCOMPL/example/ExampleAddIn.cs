using System;
using System.Windows.Forms;
using EVREDOR.COM;
using EVREDOR.COM.PL.ViewModels;
using EVREDOR.COM.PL.Views;

namespace EVREDOR.Example
{
    /// <summary>
    /// Plays the add-in that hands itself to the library: it shows the library's forms modeless, opens
    /// the message dialog with Welcome on first use, else Home with the newest unread message.
    /// </summary>
    public class ExampleAddIn : IAutoCAD
    {
        public void ShowModelessDialog(Form hostDialogWindow)
        {
            hostDialogWindow.Show();
        }

        public Form ShowMessages()
        {
            var dialog = new WinFormDialogHost();
            var hostVM = new HostVM(dialog, new HostView()) { HostApplication = this };
            if (hostVM.AppData.AppStatus.IsFirstUse)
                hostVM.WorkSpaces.SetActive<WelcomeVM>();
            else
                (hostVM.WorkSpaces.SetActive<HomeVM>() as HomeVM).GetAndShowLastMessage();
            ShowModelessDialog(dialog);
            return dialog;
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(new ExampleAddIn().ShowMessages());
        }
    }
}
