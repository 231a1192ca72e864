using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dialog stack. Dialogs are pooled objects spawned under dialogRootFront; each one joins
/// currentDialogs when it spawns and leaves it when it starts despawning. The curtain behind
/// them is shown while any dialog is open.
/// </summary>
public class DialogManager : MonoBehaviour
{
	public static DialogManager Instance { get; private set; }

	public static readonly List<DialogBase> currentDialogs = new List<DialogBase>();

	public Transform dialogRootFront;
	public Image curtain;

	private void Awake()
	{
		Instance = this;
		UpdateCurtain();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>Spawns the dialog named after T on top of the others.</summary>
	public static PoolRef<T> SpawnDialog<T>(Action<T> callback) where T : DialogBase
	{
		if (Instance == null || PoolsManager.Instance == null)
		{
			Debug.LogError("DialogManager.SpawnDialog<" + typeof(T).Name + ">: no DialogManager or PoolsManager");
			return null;
		}
		return PoolsManager.Instance.Spawn<T>(callback, Instance.dialogRootFront);
	}

	/// <summary>
	/// What the back button does: closes the top dialog if it can close. False when no dialog is open.
	/// </summary>
	public bool ClickClose()
	{
		if (currentDialogs.Count == 0)
		{
			return false;
		}
		DialogBase top = currentDialogs[currentDialogs.Count - 1];
		if (top.CanClose())
		{
			top.Close();
		}
		return true;
	}

	public void SetCurtainMaterial(Material material)
	{
		if (curtain != null)
		{
			curtain.material = material;
		}
	}

	internal static void Opened(DialogBase dialog)
	{
		currentDialogs.Remove(dialog);
		currentDialogs.Add(dialog);
		if (Instance != null)
		{
			Instance.UpdateCurtain();
		}
	}

	internal static void Closed(DialogBase dialog)
	{
		currentDialogs.Remove(dialog);
		if (Instance != null)
		{
			Instance.UpdateCurtain();
		}
	}

	private void UpdateCurtain()
	{
		currentDialogs.RemoveAll(d => d == null);
		if (curtain != null)
		{
			curtain.gameObject.SetActive(currentDialogs.Count > 0);
			// The curtain stays just behind the top dialog.
			curtain.transform.SetSiblingIndex(Math.Max(0, dialogRootFront.childCount - 1));
		}
	}
}
