/*
 * One of the two Init overloads must run after spawning, and slot records which one. A slot index
 * makes OnTick reread the live account every tick. With -1 a shop chest is shown from its proto
 * data, with a fixed time and price. Both buttons branch on slot as well.
 */
using System;
using UnityEngine;

/// <summary>
/// What a chest holds (its drops and their chances) and how to open it: a slot chest starts its
/// unlock timer or opens now for gems; a shop chest is bought for its gems price.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogChestInfo : DialogBase
{
	[SerializeField]
	private Label chestNameLabel = null;
	[SerializeField]
	private Label timeLabel = null;
	[SerializeField]
	private Preview dropsRoot = null;
	[SerializeField]
	private ButtonKillteam buttonUnlock = null;
	[SerializeField]
	private ButtonKillteam buttonOpenNow = null;
	[SerializeField]
	private Label gemsLabel = null;

	private int slot = -1;
	private ProtoChest chest;

	public override void OnCreate()
	{
		base.OnCreate();
		buttonUnlock.onClick.AddListener(OnClickUnlock);
		buttonOpenNow.onClick.AddListener(OnClickOpenNow);
		Tick += OnTick;
	}

	/// <summary>
	/// The chest in one of the player's slots.
	/// </summary>
	public void Init(int slot)
	{
		PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
		PlayerAccountChest slotChest = account.chests.chestSlots[slot];
		this.slot = slot;
		Show(ProtoDatabase.Get<ProtoChest>(slotChest.chestId));
		buttonUnlock.gameObject.SetActive(slotChest.canBeUnlocked);
		buttonUnlock.interactable = PlayerAccount.CanChestBeUnlocked(account);
		// Runs the tick once, so the time and gems labels are filled before the first Tick
		// arrives.
		OnTick(0f);
	}

	/// <summary>
	/// A chest of the shop, bought with gems.
	/// </summary>
	public void Init(ProtoChest chest)
	{
		slot = -1;
		Show(chest);
		buttonUnlock.gameObject.SetActive(false);
		timeLabel.SetTime(TimeSpan.FromMinutes(chest.chestShared.Data<ProtoChestSharedData>().minutesToUnlock));
		gemsLabel.SetNum(chest.premiumCost);
	}

	private void Show(ProtoChest chest)
	{
		this.chest = chest;
		chestNameLabel.Set(chest.chestShared.Data<ProtoChestSharedData>().name);
		// Clears the drop entries left from an earlier spawn of this pooled dialog.
		UnspawnChildren();
		for (int i = 0; i < chest.drops.Length; ++i)
		{
			// The local is declared inside the loop, so each spawn callback captures its own drop.
			ProtoChest.ChestDrop drop = chest.drops[i];
			SpawnChild<ElementCardRarityContainer>(dropsRoot, (ElementCardRarityContainer ecrc) => ecrc.Init(drop, chest));
		}
	}

	private void OnTick(float deltaTime)
	{
		if (slot < 0)
			return;
		PlayerAccountChest slotChest = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.chestSlots[slot];
		// An empty slot has no chest to time, so the labels keep their last values.
		if (string.IsNullOrEmpty(slotChest.chestId))
			return;
		int level;
		ProtoChestSharedData shared = PlayerAccount.GetChestShared(new ProtoDataRef(slotChest.chestId), out level);
		// A default timestamp means unlocking has not started, so the full unlock time is shown;
		// for example, minutesToUnlock 180 shows three hours. Otherwise the label shows the
		// timestamp minus now.
		timeLabel.SetTime(slotChest.timestamp == default(DateTime) ? TimeSpan.FromMinutes(shared.minutesToUnlock) : slotChest.timestamp - SharedMath.Now);
		gemsLabel.SetNum(PlayerAccount.GetUnlockGems(slotChest));
	}

	private void OnClickUnlock()
	{
		// If the unlock request is refused, the dialog stays open.
		if (ClientMetagameNetworkManager.SubManager<ChestManager>.inst.StartUnlockingChest(slot))
			Close();
	}

	private void OnClickOpenNow()
	{
		PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
		string chestId = slot >= 0 ? account.chests.chestSlots[slot].chestId : chest.id;
		// A slot chest is checked as a timed open and a shop chest as a paid open. A non-null
		// result is the refusal reason and keeps the dialog open.
		string refusal = ChestManager.CheckOpenChest(account, slot, slot >= 0 ? ChestManager.ChestMethod.Timed : ChestManager.ChestMethod.OpenPaid, chestId);
		if (refusal != null)
		{
			Debug.Log("Chest not opened: " + refusal);
			return;
		}
		Close();
		if (slot >= 0)
			DialogChestRewards.OpenChestInSlot(slot);
		else
			DialogChestRewards.OpenPaidChest(chestId);
	}
}
