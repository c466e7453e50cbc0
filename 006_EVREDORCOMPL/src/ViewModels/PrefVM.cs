/*
 * Preferences page. Loaded copies two flags from the shared app status into bindable properties.
 * Saving writes them back and persists the status before returning to the previous workspace. Both
 * the save command and the cancel command end in Close.
 */
using EVREDOR.COM.PL.Commands;
using EVREDOR.COM.PL.Models;
using EVREDOR.COM.PL.Services;
using System.Windows.Forms;
using System.Windows.Input;

namespace EVREDOR.COM.PL.ViewModels;

public class PrefVM : BaseWorkSpaceVM
{
	private bool doNotIgnoreFutureMsgs;

	private bool isCollectUsageData;

	private ICommand preferencesCmd;

	private ICommand closePreferencesCmd;

	public bool DoNotIgnoreFutureMsgs
	{
		get
		{
			return doNotIgnoreFutureMsgs;
		}
		set
		{
			if (doNotIgnoreFutureMsgs != value)
			{
				doNotIgnoreFutureMsgs = value;
				Notify("DoNotIgnoreFutureMsgs");
			}
		}
	}

	public bool IsCollectUsageData
	{
		get
		{
			return isCollectUsageData;
		}
		set
		{
			if (isCollectUsageData != value)
			{
				isCollectUsageData = value;
				Notify("IsCollectUsageData");
			}
		}
	}

	public PrefVM()
		: base("PrefVM")
	{
		SetCommands();
	}

	public void Loaded()
	{
		AppStatusM appStatus = AppDataSrv.Instance.AppStatus;
		// The checkbox is the inverse of the stored flag: a stored IsIgnoreFutureMsg of true shows
		// DoNotIgnoreFutureMsgs as false.
		DoNotIgnoreFutureMsgs = !appStatus.IsIgnoreFutureMsg;
		IsCollectUsageData = appStatus.IsCollectUsageData;
	}

	private void SetCommands()
	{
		preferencesCmd = new RelayCommand(SaveAndCloseCmd_Execute, (object a) => SaveAndClose_CanExecute());
		closePreferencesCmd = new RelayCommand(CloseCmd_Execute, (object a) => Close_CanExecute());
	}

	public ICommand SaveAndCloseCmd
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

	public bool SaveAndClose_CanExecute()
	{
		return true;
	}

	private void SaveAndCloseCmd_Execute(object a)
	{
		SaveChanged();
		Close();
	}

	public ICommand CloseCmd
	{
		get
		{
			return closePreferencesCmd;
		}
		set
		{
			closePreferencesCmd = value;
		}
	}

	public bool Close_CanExecute()
	{
		return true;
	}

	private void CloseCmd_Execute(object o)
	{
		Close();
	}

	/// <summary>
	/// Needs Parent to be a HostVM, which the workspace manager sets when it creates this page. The
	/// previous workspace is then reactivated.
	/// </summary>
	private void Close()
	{
		HostVM parent = GetParent();
		parent.WorkSpaces.SetPrevWorkSpace();
	}

	private void SaveChanged()
	{
		AppStatusM appStatus = AppDataSrv.Instance.AppStatus;
		// Inverts the value back, so an unchanged checkbox leaves the stored flag as it was.
		appStatus.IsIgnoreFutureMsg = !DoNotIgnoreFutureMsgs;
		appStatus.IsCollectUsageData = IsCollectUsageData;
		AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppStatus, ResourceStrings.GetResourceString(18246));
	}
}
