/// <summary>
/// One page of the PanelMaster. It is told when it becomes the page shown and when it stops
/// being it; GetNotificationCount is the number its tab button shows.
/// </summary>
public class TabBase : PoolObject
{
	public bool IsSelected { get; private set; }

	public virtual void OnTabSelected()
	{
		IsSelected = true;
	}

	public virtual void OnTabDeselected()
	{
		IsSelected = false;
	}

	public virtual int GetNotificationCount()
	{
		return 0;
	}
}
