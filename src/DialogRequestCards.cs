using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the hero whose cards the player asks the guild for: one of the heroes they own.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogRequestCards : DialogBase
{
	[SerializeField]
	private Preview listRoot = null;

	private Action<ProtoCharacter> callback;

	private void InitInternal(Action<ProtoCharacter> callback)
	{
		this.callback = callback;
		UnspawnChildren();
		List<string> heroes = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.UnlockedHeroes();
		foreach (string heroId in heroes)
		{
			string id = heroId;
			SpawnChild<ElementChooseHero>(listRoot, (ElementChooseHero ech) => ech.Init(new ProtoDataRef(id), OnSelect, true));
		}
	}

	private void OnSelect(ProtoCharacter hero)
	{
		callback(hero);
		Close();
	}

	public static void Spawn(Action<ProtoCharacter> callback)
	{
		DialogManager.SpawnDialog<DialogRequestCards>(dialog => dialog.InitInternal(callback));
	}
}
