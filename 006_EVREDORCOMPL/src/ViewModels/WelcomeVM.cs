/*
 * First-use page that shows a licence acknowledgement message. Yes and No both clear the first-use
 * flag and save the status. Yes then moves to the home page and starts a public message update,
 * while No closes the host form. Whether future messages are ignored depends on the answer and on
 * the IsAgree checkbox.
 */
using EVREDOR.COM.PL.Commands;
using EVREDOR.COM.PL.Services;
using System;
using System.Windows.Input;

namespace EVREDOR.COM.PL.ViewModels;

public class WelcomeVM : BaseWorkSpaceVM
{
	private bool isAgree;

	private string message;

	private ICommand yesCmd;

	private ICommand noCmd;

	public bool IsAgree
	{
		get
		{
			return isAgree;
		}
		set
		{
			if (isAgree != value)
			{
				isAgree = value;
				Notify("IsAgree");
			}
		}
	}

	public string Message
	{
		get
		{
			return message;
		}
		set
		{
			if (message != value)
			{
				message = value;
				Notify("Message");
			}
		}
	}

	public WelcomeVM()
		: base("Welcome")
	{
		SetCommands();
		SetProperties();
	}

	private void SetProperties()
	{
		message = "I acknowledge and agree to the terms of conditions in the licence \"GNU LESSER GENERAL PUBLIC LICENSE, Version 3, 29 June 2007\".\r\n\r\nClick YES to proceed.\r\n\r\nBy proceeding further, you acknowledge and agree that you have received a copy of the GNU Lesser General Public License Version 3 and you are aware of its contents, irrespective of your actual performance of the review thereof. A copy of this License is also available at the following Internet Page: https://www.gnu.org/licenses/gpl-3.0.en.html";
		// The fields are set directly during construction, so the agree box starts checked without
		// raising a change notice.
		isAgree = true;
	}

	private void SetCommands()
	{
		yesCmd = new RelayCommand(YesCmd_Execute, (object a) => Yes_CanExecute());
		noCmd = new RelayCommand(NoCmd_Execute, (object a) => No_CanExecute());
	}

	public ICommand YesCmd
	{
		get
		{
			return yesCmd;
		}
		set
		{
			yesCmd = value;
		}
	}

	public bool Yes_CanExecute()
	{
		return true;
	}

	/// <summary>
	/// With IsAgree true, future messages stay enabled. With it unticked, Yes sets that flag the
	/// same way No does, but still goes on to the home page. HomeVM is reached through SetActive,
	/// and the null-conditional call skips the update if the result is not a HomeVM.
	/// </summary>
	private void YesCmd_Execute(object a)
	{
		HostVM parent = GetParent();
		if (IsAgree)
		{
			AppDataSrv.Instance.AppStatus.IsIgnoreFutureMsg = false;
			AppDataSrv.Instance.AppStatus.IsFirstUse = false;
		}
		else
		{
			AppDataSrv.Instance.AppStatus.IsIgnoreFutureMsg = true;
			AppDataSrv.Instance.AppStatus.IsFirstUse = false;
		}
		AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppStatus, ResourceStrings.GetResourceString(18246));
		HomeVM homeVM = parent.WorkSpaces.SetActive<HomeVM>() as HomeVM;
		homeVM?.UpdatePublicMessagesAsync(false);
	}

	public ICommand NoCmd
	{
		get
		{
			return noCmd;
		}
		set
		{
			noCmd = value;
		}
	}

	public bool No_CanExecute()
	{
		return true;
	}

	private void NoCmd_Execute(object a)
	{
		HostVM parent = GetParent();
		AppDataSrv.Instance.AppStatus.IsIgnoreFutureMsg = true;
		AppDataSrv.Instance.AppStatus.IsFirstUse = false;
		AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppStatus, ResourceStrings.GetResourceString(18246));
		parent.DialogHostView.Close();
	}

	/// <summary>
	/// Resizes the host form to 650 by 300. Any failure, such as having no HostVM parent, is
	/// ignored.
	/// </summary>
	public void SetHostWindowHeight()
	{
		try
		{
			HostVM parent = GetParent();
			System.Windows.Forms.Form dialogHostView = parent.DialogHostView;
			dialogHostView.Height = 300;
			dialogHostView.Width = 650;
		}
		catch (Exception)
		{
		}
	}
}
