using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's heroes: the one selected for the next match, their upgrades, and the "new hero"
/// and "new skin" notices the hero screens clear once seen.
/// </summary>
public class LoadoutManager : ClientMetagameNetworkManager.SubManager<LoadoutManager>
{
	protected override void OnInit()
	{
	}

	public string SelectedHeroId
	{
		get { return playerAccount != null ? playerAccount.selectedHeroId : null; }
	}

	public bool TryGetHero(string heroId, out PlayerAccountHero hero)
	{
		hero = playerAccount != null ? playerAccount.GetHero(heroId) : null;
		return hero != null;
	}

	public int GetInventoryCount(string itemId)
	{
		int count = 0;
		if (playerAccount != null)
			playerAccount.inventory.TryGetValue(itemId, out count);
		return count;
	}

	/// <summary>
	/// Selects a hero that the event offers (MetaEvent.FilterAllowedCharacters: the owned heroes, or
	/// a modifier's hero), or with no event an owned one, here and on the master, so the next match
	/// request takes it.
	/// </summary>
	public bool UpdateSelectedHeroId(string heroId, MetaEvent metaEvent)
	{
		if (playerAccount == null || string.IsNullOrEmpty(heroId))
			return false;
		if (metaEvent != null && !metaEvent.FilterAllowedCharacters(playerAccount).Contains(heroId))
		{
			Debug.LogError("Hero " + heroId + " is not allowed in event " + metaEvent.eventId);
			return false;
		}
		if (metaEvent == null && heroId != ProtoAvailableHeroList.RandomHero.Id && playerAccount.GetHero(heroId) == null)
		{
			Debug.LogError("Hero " + heroId + " is not owned");
			return false;
		}
		playerAccount.selectedHeroId = heroId;
		QueueRpc<bool>(ClientRpcMethods.UpdateSelectedHeroId(heroId, metaEvent != null ? metaEvent.eventId : null), false, null,
			(string error) => Debug.LogError("UpdateSelectedHeroId failed: " + error));
		NotifyDataUpdated();
		return true;
	}

	/// <summary>
	/// Upgrades one category of an owned hero, paying its cards and coins, here and on the master.
	/// </summary>
	public bool UpgradeHero(string heroId, PlayerAccountHero.UpgradeCategory category)
	{
		if (playerAccount == null || !playerAccount.CanUpgradeHero(heroId, category))
			return false;
		PlayerAccountHero hero = playerAccount.GetHero(heroId);
		playerAccount.RemoveFromInventory(hero.GetUpgradeCosts(category));
		playerAccount.UpgradeHero(heroId, category);
		QueueRpc<bool>(ClientRpcMethods.UpgradeHero(heroId, category), true, null, (string error) => Debug.LogError("UpgradeHero failed: " + error));
		NotifyDataUpdated();
		return true;
	}

	public bool AnyNotifsOfType(string notifType, Predicate<PlayerAccountNotif> match)
	{
		if (playerAccount == null)
			return false;
		return playerAccount.notifsUnseen.Exists(n => n.notifType == notifType && (match == null || match(n)));
	}

	/// <summary>
	/// Marks the unseen notices of that type (all of them with a null match) as seen, here and on the master.
	/// </summary>
	public void ClearNotificationType(string notifType, Predicate<PlayerAccountNotif> match)
	{
		if (playerAccount == null)
			return;
		List<PlayerAccountNotif> seen = playerAccount.notifsUnseen.FindAll(n => n.notifType == notifType && (match == null || match(n)));
		if (seen.Count == 0)
			return;
		List<string> ids = new List<string>();
		foreach (PlayerAccountNotif notif in seen)
		{
			playerAccount.notifsUnseen.Remove(notif);
			playerAccount.notifsSeen.Add(notif);
			ids.Add(notif.id);
		}
		QueueRpc<bool>(ClientRpcMethods.MarkNotifsSeen(ids), false, null, null);
		NotifyDataUpdated();
	}
}
