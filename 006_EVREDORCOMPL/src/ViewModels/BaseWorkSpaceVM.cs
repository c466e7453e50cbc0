/*
 * Base for pages shown inside the host. It holds a title and a parent that raise change notices,
 * and GetParent casts the parent to HostVM, giving null when it is anything else.
 */
namespace EVREDOR.COM.PL.ViewModels;

public class BaseWorkSpaceVM : BaseVM
{
	private string title;

	private object parent;

	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			if (title != value)
			{
				title = value;
				Notify("Title");
			}
		}
	}

	public object Parent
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

	private BaseWorkSpaceVM()
	{
		SetCommands();
	}

	public BaseWorkSpaceVM(string title)
		: this()
	{
		this.title = title;
	}

	public HostVM GetParent()
	{
		return Parent as HostVM;
	}

	private void SetCommands()
	{
	}
}
