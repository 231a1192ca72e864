using System;
using UnityEngine;

/// <summary>
/// A pooled dialog on the DialogManager's stack. Close despawns it; CanClose says whether the
/// user may close it (DialogManager.ClickClose, the back button).
/// CloseAction runs on each Close and is cleared when the dialog goes back to its pool.
/// </summary>
public class DialogBase : PoolObject
{
	public event Action CloseAction;

	public override void OnCreate()
	{
		base.OnCreate();
		SpawnStart += OnDialogSpawnStart;
		DespawnStart += OnDialogDespawnStart;
		DespawnDone += OnDialogDespawnDone;
	}

	public virtual bool CanClose()
	{
		return true;
	}

	public void Close()
	{
		if (CloseAction != null)
		{
			CloseAction();
		}
		Despawn();
	}

	private void OnDialogSpawnStart()
	{
		DialogManager.Opened(this);
	}

	private void OnDialogDespawnStart()
	{
		DialogManager.Closed(this);
	}

	private void OnDialogDespawnDone()
	{
		DialogManager.Closed(this);
		CloseAction = null;
	}
}
