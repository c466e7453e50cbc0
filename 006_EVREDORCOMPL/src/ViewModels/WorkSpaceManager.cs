/*
 * Tracks the workspaces shown in the host, along with the active one and the one before it.
 * Through SetActive it keeps at most one instance per type, reusing or creating a page and
 * updating the host menu visibility. SetPrevWorkSpace goes back one step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVREDOR.COM.PL.ViewModels;

public class WorkSpaceManager : BaseVM
{
	private HostVM parent;

	private BaseWorkSpaceVM activeWorkSpace;

	private BaseWorkSpaceVM prevWorkSpace;

	private ObservableCollection<BaseWorkSpaceVM> workSpaceColl = new ObservableCollection<BaseWorkSpaceVM>();

	public HostVM Parent
	{
		get
		{
			return parent;
		}
		set
		{
			if (parent != value)
			{
				parent = value;
				Notify("Parent");
			}
		}
	}

	public BaseWorkSpaceVM ActiveWorkSpace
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
				Notify("ActiveWorkSpace");
			}
		}
	}

	public BaseWorkSpaceVM PrevWorkSpace
	{
		get
		{
			return prevWorkSpace;
		}
		set
		{
			if (prevWorkSpace != value)
			{
				prevWorkSpace = value;
				Notify("PrevWorkSpace");
			}
		}
	}

	public ObservableCollection<BaseWorkSpaceVM> WorkSpaceColl
	{
		get
		{
			return workSpaceColl;
		}
		set
		{
			if (workSpaceColl != value)
			{
				workSpaceColl = value;
				Notify("WorkSpaceColl");
			}
		}
	}

	public WorkSpaceManager(HostVM parentPanel)
	{
		Parent = parentPanel;
	}

	/// <summary>
	/// Goes back only one step: the previous page is not updated, so repeated calls stay on the
	/// same page. An exception falls back to HomeVM.
	/// </summary>
	public void SetPrevWorkSpace()
	{
		try
		{
			if (PrevWorkSpace != null)
			{
				ActiveWorkSpace = PrevWorkSpace;
			}
		}
		catch (Exception)
		{
			this.SetActive<HomeVM>();
		}
	}

	/// <summary>
	/// A type already in the collection is reused, except while PrefVM is active, when nothing
	/// changes. A missing type is created with the host as parent and added. Example: from HomeVM,
	/// asking for PrefVM creates it, makes HomeVM the previous page and makes PrefVM active.
	/// </summary>
	public BaseWorkSpaceVM SetActive<T>()
	{
		IEnumerable<BaseWorkSpaceVM> enumerable = from x in WorkSpaceColl
			where x.GetType() == typeof(T)
			select x;
		if (enumerable.Count() == 1)
		{
			if (ActiveWorkSpace.GetType() != typeof(PrefVM))
			{
				PrevWorkSpace = ActiveWorkSpace;
				ActiveWorkSpace = enumerable.First();
			}
		}
		else if (enumerable.Count() == 0)
		{
			BaseWorkSpaceVM baseWorkSpaceVM = Activator.CreateInstance(typeof(T)) as BaseWorkSpaceVM;
			baseWorkSpaceVM.Parent = Parent;
			WorkSpaceColl.Add(baseWorkSpaceVM);
			PrevWorkSpace = ActiveWorkSpace;
			ActiveWorkSpace = baseWorkSpaceVM;
		}
		else
		{
			throw new Exception("More than 1 workspace of the same type in the collection is not allowed.");
		}
		// Welcome hides the host menu, the other listed pages show it, and any other type leaves
		// it as it was.
		switch (ActiveWorkSpace)
		{
		case WelcomeVM _:
			Parent.MenuVisibility = false;
			break;
		case HomeVM _:
			Parent.MenuVisibility = true;
			break;
		case PrefVM _:
			Parent.MenuVisibility = true;
			break;
		case AllPublicMessVM _:
			Parent.MenuVisibility = true;
			break;
		}
		return ActiveWorkSpace;
	}
}
