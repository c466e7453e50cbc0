/*
 * Base view model for dialogs. It resolves its services from App when it is constructed and
 * exposes the window title, a setting-file path, the dialog result and the owning window. It also
 * builds four relay commands. ExeCmd and CloseCmd store OK or Cancel in DialogResult and then
 * close HostView. HelpCmd loads an RTF help file through the IO service and shows it through the
 * PL service, and it logs and warns instead of throwing. It also carries fixed-width
 * text-formatting helpers built on a 1-based substring function.
 */
using SyroVel.Core.MVVM;
using SyroVel.Services;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SyroVel.PL.ViewModels;

public partial class BaseDialogVM : BaseVM
{
    /// <summary>
    /// These services are resolved from App in the field initializers, so App's services must be
    /// available before any derived dialog view model is created.
    /// </summary>
    protected readonly IC3DDataAccess _c3dSrv = App.GetService<IC3DDataAccess>();
    protected readonly IDataIOService _ioSrv = App.GetService<IDataIOService>();
    protected readonly IPLSrv _plSrv = App.GetService<IPLSrv>();
    protected readonly IDialogService _dlgSrv = App.GetService<IDialogService>();
    protected readonly ILogService _logSrv = App.GetService<ILogService>();

    private string _windowTitle = "Win.3C.LocalizeTest";
    public string WindowTitle { get => _windowTitle; set { if (_windowTitle != value) { _windowTitle = value; Notify(nameof(WindowTitle)); } } }

    private string? _cmdSettingFilePath;
    public string? CmdSettingFilePath { get => _cmdSettingFilePath; set { if (_cmdSettingFilePath != value) { _cmdSettingFilePath = value; Notify(nameof(CmdSettingFilePath)); } } }

    /// <summary>
    /// Stays Cancel unless ExeCmd sets OK, so a dialog closed any other way reports Cancel.
    /// </summary>
    private DialogResult _dialogResult = DialogResult.Cancel;
    /// <summary>
    /// OnPropertyChanged is called even when SetProperty found the value unchanged.
    /// </summary>
    public DialogResult DialogResult { get => _dialogResult; set { SetProperty(ref _dialogResult, value); OnPropertyChanged(nameof(DialogResult)); } }

    private MetroWindow? _window;
    public MetroWindow? Window { get => _window; set { if (_window != value) { _window = value; Notify(); } } }

    public BaseDialogVM() : base() 
    {
        // The commands are created here, so all four command properties are set after construction
        // unless a derived class replaces them.
        this.RelayCmdInit();        
    }

    private void RelayCmdInit()
    {
        this.ExeCmd = new RelayCommand<object>(ExeCmdExec, ExeCmdCanExec);
        this.CloseCmd = new RelayCommand<object>(CloseCmdExec, CloseCmdCanExec);
        this.HelpCmd = new RelayCommand<object>(HelpCmdExec, HelpCmdCanExec);
        this.UrlOpenCmd = new RelayCommand<object>(OnUrlOpen, CanUrlOpen);
    }
    public RelayCommand<object>? ExeCmd { get; set; }
    public RelayCommand<object>? CloseCmd { get; set; }
    public virtual RelayCommand<object>? HelpCmd { get; set; }
    public virtual RelayCommand<object>? UrlOpenCmd { get; set; }

    public void OnUrlOpen(object? o)
    {
        // A null argument is ignored. Any other value is converted to text and passed to the
        // shell, which opens it with its default handler, for example a URL in the browser.
        if (o == null)  return;
        Process.Start(new ProcessStartInfo(o.ToString() ?? "") { UseShellExecute = true });
    }
    public bool CanUrlOpen(object? o){return true;}

    private void ExeCmdExec(object a)
    {
        // DialogResult is set before the view closes, so code that reads it after closing sees OK.
        this.DialogResult = DialogResult.OK; HostView.Close();
    }
    private bool ExeCmdCanExec(object a)
    {
        return true;
    }
    private void CloseCmdExec(object a)
    {
        this.DialogResult = DialogResult.Cancel; HostView.Close();
    }
    private bool CloseCmdCanExec(object a)
    {
        return true;
    }

    private void HelpCmdExec(object a)
    {
        try
        {
            // The help file name is fixed, and the help window title is the dialog title followed
            // by " Help".
            var helpcmdvm = new HelpCmdVM(_ioSrv.GetHelpCmdRtfFile("HelpCmd.rtf"))
            {
                Title = GetDialogTitle() + " Help",
            };
            this._plSrv.ShowHelpCmd(helpcmdvm);
        }
        catch (Exception ex)
        {
            // Failures while loading or showing help are logged and shown as a warning, so they do
            // not escape the command.
            this._logSrv.Err(ex.Message ?? "");
            _dlgSrv.ShowWrn(GetDialogTitle() + " Help", ex.Message);
        }
    }
    private bool HelpCmdCanExec(object a)
    {
        return true;
    }

    public virtual string GetDialogTitle()
    {
        // Derived dialogs can override this to supply a title other than WindowTitle.
        return this.WindowTitle ?? "";
    }

    /// <summary>
    /// Builds one string from all the arguments. A string argument is cut to its first sade
    /// characters through Mid and is not padded, and the diuk format has no effect on it. Any other
    /// argument is formatted with "{0:diuk}" and left-padded to width sade. Example: sade 6, diuk
    /// "F2" and arguments 3.14159, "abcdefgh" give "  3.14abcdef".
    /// </summary>
    public string Precisionstring(int sade, string diuk, params object[] prtarg)
    {
        string text = string.Empty;
        string texttemp = "{0:" + diuk + "}";
        foreach (object prt in prtarg)
        {
            if (prt is string)
            {
                text += string.Format(texttemp, Mid((string)prt, 1, sade));
            }
            else
            {
                string lineTexttemp = string.Format(texttemp, prt);
                text += lineTexttemp.PadLeft(sade);
            }
        }
        return text;
    }

    /// <summary>
    /// A 1-based substring. Start must be at least 1 and Length must not be negative. A null
    /// string, a zero length or a start past the end gives "". A length running past the end
    /// returns the rest of the string, so Mid("abcdef", 3, 10) gives "cdef" and Mid("abc", 2, 1)
    /// gives "b".
    /// </summary>
    public static string Mid(string str, int Start, int Length)
    {
        if (Start <= 0)
        {
            throw new ArgumentException("Argument_InvalidValue1", "Start");
        }

        if (Length < 0)
        {
            throw new ArgumentException("Argument_InvalidValue1", "Length");
        }

        if (Length == 0 || str == null)
        {
            return "";
        }
        int num = str.Length;
        if (Start > num)
        {
            return "";
        }

        // Start + Length above int.MaxValue throws OverflowException instead of wrapping around to
        // a negative number.
        checked
        {
            if (Start + Length > num)
            {
                return str.Substring(Start - 1);
            }
            return str.Substring(Start - 1, Length);
        }
    }
}
