/*
 * View model for a window that shows a message as HTML, with a title and a do-not-show-again flag.
 * Closing needs DialogHostView to be set, and setting it also enables the close command.
 * Navigating handles link clicks in the hosted browser and sends web links to the system's default
 * browser.
 */
using EVREDOR.COM.PL.Commands;
using EVREDOR.COM.PL.Models;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Navigation;

namespace EVREDOR.COM.PL.ViewModels;

public class MessageToUserWindowVM : BaseVM
{
	private MessageToUserM messageObj;

	private bool isDoNotShowAgain;

	private bool isUseDefaultBrowserToNavigate;

	private string windowTitle;

	private string displayHTML;

	private Form dialogHostView;

	private ICommand closeViewCmd;

	public MessageToUserM MessageObj
	{
		get
		{
			return messageObj;
		}
		set
		{
			if (messageObj != value)
			{
				messageObj = value;
				Notify("MessageObj");
			}
		}
	}

	public bool IsDoNotShowAgain
	{
		get
		{
			return isDoNotShowAgain;
		}
		set
		{
			if (isDoNotShowAgain != value)
			{
				isDoNotShowAgain = value;
				Notify("IsDoNotShowAgain");
			}
		}
	}

	public bool IsUseDefaultBrowserToNavigate
	{
		get
		{
			return isUseDefaultBrowserToNavigate;
		}
		set
		{
			if (isUseDefaultBrowserToNavigate != value)
			{
				isUseDefaultBrowserToNavigate = value;
				Notify("IsUseDefaultBrowserToNavigate");
			}
		}
	}

	public string WindowTitle
	{
		get
		{
			return windowTitle;
		}
		set
		{
			if (windowTitle != value)
			{
				windowTitle = value;
				Notify("WindowTitle");
			}
		}
	}

	public string DisplayHTML
	{
		get
		{
			return displayHTML;
		}
		set
		{
			if (displayHTML != value)
			{
				displayHTML = value;
				Notify("DisplayHTML");
			}
		}
	}

	public Form DialogHostView
	{
		get
		{
			return dialogHostView;
		}
		set
		{
			if (dialogHostView != value)
			{
				dialogHostView = value;
				Notify("DialogHostView");
			}
		}
	}

	public MessageToUserWindowVM()
	{
		SetCommands();
	}

	private void SetCommands()
	{
		closeViewCmd = new RelayCommand(CloseWindow, (object a) => CloseView_CanExecute());
	}

	public ICommand CloseViewCmd
	{
		get
		{
			return closeViewCmd;
		}
		set
		{
			closeViewCmd = value;
		}
	}

	/// <summary>
	/// Keeps the close command disabled until a form has been assigned to DialogHostView.
	/// </summary>
	public bool CloseView_CanExecute()
	{
		if (DialogHostView != null)
		{
			return true;
		}
		return false;
	}

	private void CloseWindow(object a)
	{
		DialogHostView.Close();
	}

	/// <summary>
	/// When redirecting is on, every navigation that has a Uri is cancelled in the view, and only
	/// absolute http or https addresses are then opened by the shell. For example, a mailto link is
	/// cancelled and opened nowhere, while an https page opens in the default browser. When
	/// redirecting is off, navigation goes ahead unchanged.
	/// </summary>
	public void Navigating(object sender, NavigatingCancelEventArgs e)
	{
		if (IsUseDefaultBrowserToNavigate && e.Uri != null)
		{
			e.Cancel = true;
			if (!IsWebUri(e.Uri))
			{
				return;
			}
			ProcessStartInfo info = new ProcessStartInfo
			{
				FileName = e.Uri.AbsoluteUri,
				UseShellExecute = true
			};
			Process.Start(info);
		}
	}

	private static bool IsWebUri(System.Uri uri)
	{
		return uri.IsAbsoluteUri && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps);
	}
}
