/*
 * Root view model that ties a WPF HostView, embedded in a Windows Forms dialog, to the shared app
 * data, the message service and a WorkSpaceManager that swaps the active page. The constructor
 * wires up the view and the form, so it must run before any workspace asks GetParent for its host.
 * When the form closes, status and client data are saved. The preferences command opens the
 * preferences page through the workspace manager.
 */
using EVREDOR.COM.PL.Services;
using EVREDOR.COM.PL.Views;
using System;
using System.Windows.Forms;
using System.Windows.Input;

namespace EVREDOR.COM.PL.ViewModels;

public class HostVM : BaseVM
{
	private const string ClientDataFile = "client.data";

	private const string InfoDataFile = "info.data";

	private const string StatusDataFile = "status.data";

	private const string VersionDataFile = "version.data";

	private bool menuVisibility = false;

	private HostView appHostView;

	private AppDataSrv appService;

	private WorkSpaceManager activeWorkSpace;

	private Form dialogHostView;

	private IAutoCAD hostApplication;

	private ICommand preferencesCmd;

	public bool MenuVisibility
	{
		get
		{
			return menuVisibility;
		}
		set
		{
			if (menuVisibility != value)
			{
				menuVisibility = value;
				Notify("MenuVisibility");
			}
		}
	}

	public HostView AppHostView
	{
		get
		{
			return appHostView;
		}
		set
		{
			if (appHostView != value)
			{
				appHostView = value;
				Notify("AppHostView");
			}
		}
	}

	public AppDataSrv AppData
	{
		get
		{
			return appService;
		}
		set
		{
			if (appService != value)
			{
				appService = value;
				Notify("AppData");
			}
		}
	}

	public WorkSpaceManager WorkSpaces
	{
		get
		{
			return activeWorkSpace;
		}
		set
		{
			if (activeWorkSpace != value)
			{
				activeWorkSpace = value;
				Notify("WorkSpaces");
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

	public IAutoCAD HostApplication
	{
		get
		{
			return hostApplication;
		}
		set
		{
			if (hostApplication != value)
			{
				hostApplication = value;
				Notify("HostApplication");
			}
		}
	}

	public IMsg2UserSrv Msg2UserService => Msg2UserSrv.Instance;

	/// <summary>
	/// The hosted view is placed in the form's Host1 and given this object as DataContext. The
	/// manager is built with this host, so each workspace it creates gets the host as its parent.
	/// The workspace field is set directly, so no WorkSpaces change notice is raised.
	/// </summary>
	public HostVM(WinFormDialogHost winFormDialogHost, HostView hostView)
	{
		appHostView = hostView;
		winFormDialogHost.Host1.Child = appHostView;
		appHostView.DataContext = this;
		dialogHostView = winFormDialogHost;
		dialogHostView.FormClosing += WinFormDialogHost_FormClosing;
		SetCommands();
		AppData = AppDataSrv.Instance;
		activeWorkSpace = new WorkSpaceManager(this);
		dialogHostView.Shown += delegate
		{
		};
		dialogHostView.Load += delegate
		{
		};
		dialogHostView.Activated += delegate
		{
		};
		dialogHostView.FormClosed += delegate
		{
		};
	}

	/// <summary>
	/// Runs on every close request and saves the current status and client objects through the
	/// shared data service. It does not set Cancel, so the close goes ahead.
	/// </summary>
	public void WinFormDialogHost_FormClosing(object sender, FormClosingEventArgs e)
	{
		AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppStatus, ResourceStrings.GetResourceString(18246));
		AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppClient, ResourceStrings.GetResourceString(18666));
	}

	private void SetCommands()
	{
		preferencesCmd = new EVREDOR.COM.PL.Commands.RelayCommand(Preferences, (object a) => Preferences_CanExecute());
	}

	public ICommand PreferencesCmd
	{
		get
		{
			return preferencesCmd;
		}
		set
		{
			preferencesCmd = value;
		}
	}

	public bool Preferences_CanExecute()
	{
		return true;
	}

	private void Preferences(object a)
	{
		WorkSpaces.SetActive<PrefVM>();
	}

	private void ShutDown()
	{
		DialogHostView.Close();
	}

	/// <summary>
	/// Blocks the caller until the message service's async call finishes. Any exception is
	/// swallowed, so the caller gets no sign of failure.
	/// </summary>
	public void CreateClientAction(string clientUid, string name)
	{
		try
		{
			EVREDOR.COM.Utils.AsyncHelpers.RunSync(() => EVREDOR.COM.PL.Services.Msg2UserSrv.Instance.CreateClientAction(clientUid, name));
		}
		catch (Exception)
		{
		}
	}

	public void CreateClientAction(EVREDOR.COM.PL.Models.AppClientM client, string name)
	{
		try
		{
			EVREDOR.COM.Utils.AsyncHelpers.RunSync(() => EVREDOR.COM.PL.Services.Msg2UserSrv.Instance.CreateClientAction(client, name));
		}
		catch (Exception)
		{
		}
	}
}
