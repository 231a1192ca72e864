using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens chests: the master draws the drops (ProtoMetagameTuning.GetRandomDrop on the chest's
/// ProtoChest data) and the player collects them one by one into the account as the rewards
/// dialog shows them. Also starts a slot chest's unlock timer.
/// </summary>
public class ChestManager : ClientMetagameNetworkManager.SubManager<ChestManager>
{
	/// <summary>
	/// How a chest is opened and paid for: a slot chest whose timer ran out (Instant), a slot chest
	/// still locked or unlocking, paid in gems for the time left (Timed), a shop chest paid in gems
	/// (OpenPaid), the free chest of every four hours (Free), a chest held in the inventory (Inventory).
	/// </summary>
	public enum ChestMethod
	{
		Instant,
		Timed,
		OpenPaid,
		Free,
		Inventory,
	}

	/// <summary>
	/// The drops the master granted for the chest being opened.
	/// </summary>
	public event Action<PlayerAccountChestDrop[]> ChestRewardsReceived;

	protected override void OnInit()
	{
	}

	/// <summary>
	/// Why the chest can't be opened that way, or null when it can.
	/// </summary>
	public static string CheckOpenChest(PlayerAccount account, int slot, ChestMethod method, string chestId)
	{
		ProtoChest chest = ProtoDatabase.Get<ProtoChest>(chestId);
		if (chest == null)
			return "unknown chest " + chestId;
		switch (method)
		{
			case ChestMethod.Instant:
			case ChestMethod.Timed:
				if (slot < 0 || slot >= account.chests.chestSlots.Count || account.chests.chestSlots[slot].chestId != chestId)
					return "no chest " + chestId + " in slot " + slot;
				PlayerAccountChest slotChest = account.chests.chestSlots[slot];
				if (method == ChestMethod.Instant && !slotChest.readyToOpen)
					return "chest in slot " + slot + " is still locked";
				if (method == ChestMethod.Timed && !slotChest.readyToOpen && !CanPay(account, PlayerAccount.Gems.Id, PlayerAccount.GetUnlockGems(slotChest)))
					return "not enough gems";
				break;
			case ChestMethod.OpenPaid:
				if (!CanPay(account, PlayerAccount.Gems.Id, chest.premiumCost))
					return "not enough gems";
				break;
			case ChestMethod.Free:
				if (account.chests.NumFreeChestsAvailable() <= 0)
					return "no free chest available";
				break;
			case ChestMethod.Inventory:
				if (!CanPay(account, chestId, 1))
					return "no chest " + chestId + " in the inventory";
				break;
		}
		return null;
	}

	/// <summary>
	/// Takes the price and the chest out of the account (CheckOpenChest first).
	/// </summary>
	public static void PayForChest(PlayerAccount account, int slot, ChestMethod method, string chestId)
	{
		switch (method)
		{
			case ChestMethod.Instant:
			case ChestMethod.Timed:
				PlayerAccountChest slotChest = account.chests.chestSlots[slot];
				if (!slotChest.readyToOpen)
					account.RemoveFromInventory(PlayerAccount.Gems.Id, PlayerAccount.GetUnlockGems(slotChest));
				slotChest.chestId = null;
				slotChest.timestamp = default(DateTime);
				break;
			case ChestMethod.OpenPaid:
				account.RemoveFromInventory(PlayerAccount.Gems.Id, ProtoDatabase.Get<ProtoChest>(chestId).premiumCost);
				break;
			case ChestMethod.Free:
				account.chests.FreeChestUnlocked();
				break;
			case ChestMethod.Inventory:
				account.RemoveFromInventory(chestId, 1);
				break;
		}
	}

	private static bool CanPay(PlayerAccount account, string item, int amount)
	{
		int held;
		return amount <= 0 || (account.inventory.TryGetValue(item, out held) && held >= amount);
	}

	/// <summary>
	/// Pays for the chest here as the master does there, then hands the granted drops to
	/// ChestRewardsReceived. slot is -1 for a chest outside the slots.
	/// </summary>
	public void OpenChest(int slot, ChestMethod method, string chestId)
	{
		string refusal = CheckOpenChest(playerAccount, slot, method, chestId);
		if (refusal != null)
		{
			Debug.LogError("Can't open chest: " + refusal);
			return;
		}
		PayForChest(playerAccount, slot, method, chestId);
		NotifyDataUpdated();
		QueueRpc<PlayerAccountChestDrop[]>(ClientRpcMethods.OpenChest(slot, method, chestId), true, (PlayerAccountChestDrop[] drops) =>
		{
			if (ChestRewardsReceived != null)
				ChestRewardsReceived(drops);
		}, (string error) => Debug.LogError("OpenChest failed: " + error));
	}

	/// <summary>
	/// Starts the timer of a locked slot chest; one chest unlocks at a time.
	/// </summary>
	public bool StartUnlockingChest(int slot)
	{
		PlayerAccountChest chest = playerAccount.chests.chestSlots[slot];
		if (!chest.canBeUnlocked || playerAccount.chests.UnlockingChest() != null)
			return false;
		int level;
		ProtoChestSharedData shared = PlayerAccount.GetChestShared(new ProtoDataRef(chest.chestId), out level);
		TimeSpan unlockTime = TimeSpan.FromMinutes(shared.minutesToUnlock);
		chest.timestamp = SharedMath.Now + (unlockTime < PlayerAccountChest.MinUnlockTime ? PlayerAccountChest.MinUnlockTime : unlockTime);
		QueueRpc<bool>(ClientRpcMethods.StartUnlockingChest(slot), true, null, (string error) => Debug.LogError("StartUnlockingChest failed: " + error));
		NotifyDataUpdated();
		return true;
	}

	/// <summary>
	/// Puts one granted drop into the account; true when it unlocked a hero or skin the player did
	/// not have.
	/// </summary>
	public bool CollectDrop(PlayerAccountChestDrop drop)
	{
		bool isNew = !playerAccount.inventory.ContainsKey(drop.reward) && drop.dropData != null && drop.dropData.type.GetRarity() != Rarity.None;
		playerAccount.AddToInventory(drop.reward, drop.amount);
		NotifyDataUpdated();
		return isNew;
	}
}
