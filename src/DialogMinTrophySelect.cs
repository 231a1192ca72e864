using System;
using UnityEngine;

/// <summary>
/// Picks the trophies a player needs to join a guild, the current value marked.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogMinTrophySelect : DialogBase
{
	/// <summary>
	/// The values offered.
	/// </summary>
	public static readonly int[] TrophyCounts = { 0, 100, 200, 300, 400, 500, 600, 800, 1000, 1200, 1400, 1600, 1800, 2000, 2500, 3000, 3500, 4000 };

	[SerializeField]
	private Preview listRoot = null;

	private Action<int> callback;

	private void InitInternal(Action<int> callback, int current)
	{
		this.callback = callback;
		UnspawnChildren();
		foreach (int count in TrophyCounts)
		{
			int value = count;
			SpawnChild<ElementTrophyCountListItem>(listRoot, (ElementTrophyCountListItem item) => item.Init(value, value == current, OnSelect));
		}
	}

	private void OnSelect(int trophies)
	{
		callback(trophies);
		Close();
	}

	public static void Spawn(Action<int> callback, int current)
	{
		DialogManager.SpawnDialog<DialogMinTrophySelect>(dialog => dialog.InitInternal(callback, current));
	}
}
