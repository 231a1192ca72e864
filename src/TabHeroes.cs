using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The heroes page of the main menu: the player's heroes, and one hero's info (abilities and
/// upgrades, skins) when tapped; the info's close button comes back to the list.
/// </summary>
[HardcodedScriptIsPrefabName]
public class TabHeroes : TabBase
{
	[SerializeField]
	private Preview listRoot = null;
	[SerializeField]
	private Preview infoRoot = null;

	public override void OnCreate()
	{
		base.OnCreate();
		SpawnStart += OnSpawnStart;
	}

	private void OnSpawnStart()
	{
		ShowList();
	}

	/// <summary>
	/// One button per hero the player owns, in the order of the available heroes.
	/// </summary>
	public void ShowList()
	{
		UnspawnChildren();
		PlayerAccountManager accounts = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst;
		if (accounts == null || accounts.Account == null)
			return;
		List<string> heroes = accounts.UnlockedHeroes();
		for (int i = 0; i < heroes.Count; ++i)
		{
			string heroId = heroes[i];
			SpawnChild<ElementChooseHero>(listRoot, (ElementChooseHero ech) =>
			{
				ech.Init(new ProtoDataRef(heroId), ShowHero, true);
			});
		}
	}

	public void ShowHero(ProtoCharacter character)
	{
		UnspawnChildren();
		SpawnChild<ElementHeroInfo>(infoRoot, (ElementHeroInfo ehi) =>
		{
			ehi.Init(character, this);
		});
	}

	public override int GetNotificationCount()
	{
		PlayerAccountManager accounts = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst;
		if (accounts == null || accounts.Account == null)
			return 0;
		return accounts.Account.notifsUnseen.FindAll(n => n.notifType == "heroNew" || n.notifType == "skinNew" || n.notifType == "skinReady").Count;
	}
}
