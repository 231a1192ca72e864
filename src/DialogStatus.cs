using UnityEngine;

/// <summary>
/// The "please wait" dialog shown while a request is under way. One at a time.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogStatus : DialogBase
{
	private static PoolRef<DialogStatus> current;

	public static void Spawn()
	{
		if (!StatusDialogActive())
		{
			current = DialogManager.SpawnDialog<DialogStatus>(null);
		}
	}

	public static void UnSpawn()
	{
		if (current != null)
		{
			current.Despawn();
			current = null;
		}
	}

	public static bool StatusDialogActive()
	{
		return current != null && current.IsValid;
	}

	/// <summary>Waiting can't be dismissed by the back button.</summary>
	public override bool CanClose()
	{
		return false;
	}
}
