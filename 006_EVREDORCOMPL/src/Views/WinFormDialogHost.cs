using System.Windows;
using System.Windows.Forms;

using EVREDOR.COM.PL.ViewModels;

namespace EVREDOR.COM.PL.Views {
  public partial class WinFormDialogHost : Form {
    
    public WinFormDialogHost() {
      InitializeComponent();
    }

    /// <summary>
    /// Escape is caught here so the dialog closes even when the hosted WPF content has focus;
    /// returning true stops the key going further.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
      if (keyData == (Keys.Escape)) {
        this.Close(); // Allow close dlg with  <Esc>
        return true;
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Closing while the welcome workspace is active and not yet answered is cancelled and routed
    /// through its Yes command, so the welcome screen decides how the window closes; its No
    /// command answers and closes.
    /// </summary>
    private void WindowIsClosing(object? sender, FormClosingEventArgs e) {
      FrameworkElement fe = Host1.Child as FrameworkElement;
      HostVM hostVM = fe.DataContext as HostVM;
      BaseWorkSpaceVM activeWorkspaceVM = hostVM?.WorkSpaces.ActiveWorkSpace;
      WelcomeVM? welcome = activeWorkspaceVM as WelcomeVM;
      if (welcome != null && EVREDOR.COM.PL.Services.AppDataSrv.Instance.AppStatus.IsFirstUse) {
        e.Cancel = true;
        WelcomeVM welcomeVM = activeWorkspaceVM as WelcomeVM;
        welcomeVM.YesCmd.Execute("YesClose"); // будто бы нажали "Да"
      } 
    }
  }
}
