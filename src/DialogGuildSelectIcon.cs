/*
 * Shows a dialog with one pick per guild icon. Spawn opens it, and InitInternal spawns an
 * ElementGuildSelectIcon for each entry in the icon list, with the current index highlighted. A
 * pick passes its index to the caller's callback and then closes the dialog.
 */
using System;
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class DialogGuildSelectIcon : DialogBase
{
	[SerializeField] Preview previewGuildIcon;
	Action<int> callback;

	void SelectIcon(int index)
	{
		callback(index);
		Close();
	}

	void InitInternal(Action<int> callback, int currentIndex)
	{
		this.callback = callback;

		for (int i=0;i<ProtoSingleton<ProtoGuildIconList>.inst.guildIcons.Count;++i)
		{
			this.SpawnChild<ElementGuildSelectIcon>(previewGuildIcon, p =>
			{
				p.Init(i, i == currentIndex, SelectIcon);
			});
		}
	}

	public static void Spawn(Action<int> callback, int currentIndex)
	{
		DialogManager.SpawnDialog<DialogGuildSelectIcon>(dialog => 
		{
			dialog.InitInternal(callback, currentIndex);
		});
	}
}
