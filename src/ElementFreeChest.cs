/*
 * Shows the free-chest buttons inside a shop group and keeps them in step with the player's
 * account. Each tick reads the free chest count from PlayerAccountManager and rebuilds the buttons
 * whenever that count changes. It also feeds the time to the next free chest to the in-progress
 * button, when one exists. Pressing a ready button opens the free chest reward dialog.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementFreeChest
//--------------------------------------------------------------
[HardcodedScriptIsPrefabName]
public class ElementFreeChest : UIPoolObject
{
	[SerializeField]
	Preview buttonsPreview;

	/// <summary>
	/// The count the buttons were last built for. -1 means none have been built yet, so the first
	/// tick after a spawn rebuilds whenever the account reports a count of zero or more.
	/// </summary>
	int chestsReady = -1;

	/// <summary>
	/// Null whenever the current layout has no in-progress button, which stops the tick from
	/// updating a timer.
	/// </summary>
	ElementFreeChestButton inProgressButton;

	public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		Tick += OnTick;
		SpawnStart += OnSpawnStart;
	}

	void OnSpawnStart()
    {
		chestsReady = -1;
	}

	void OnTick(float deltaTime)
    {

		if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst == null)
        {
			Debug.LogError("null PlayerAccountManager.inst");
			return;
		}
		if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account == null)
        {
			return;
		}
		if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests == null)
        {
			Debug.LogError("null PlayerAccountManager.inst.Account.chests");
			return;
		}

		var chests = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests;
		int free = chests.NumFreeChestsAvailable();
		// Rebuilds only when the count changes, so the buttons are not respawned every frame.
		if (chestsReady != free) {
			chestsReady = free;
			SpawnChests();
		}

		if (inProgressButton != null) {
			inProgressButton.UpdateTimeLeft(chests.TimeToNextFreeChestReady());
		}
	}

	void SpawnChests() {
		UnspawnChildrenOfParent(buttonsPreview.transform);
		// Cleared before respawning so the tick never updates a button that was just unspawned.
		inProgressButton = null;

		int i = 0;
		// At most two ready buttons are shown, and if fewer than two are ready, one in-progress
		// button fills the next slot. For example, 0 ready gives just the timer button, 1 gives
		// one ready button plus the timer, and 3 gives two ready buttons and no timer.
		for (; i < 2 && i < chestsReady; ++i) {
			this.SpawnChild<ElementFreeChestButton>(buttonsPreview, efcb =>  efcb.InitReady(OnClickReady));
		}
		if (i < 2) {
			this.SpawnChild<ElementFreeChestButton>(buttonsPreview, efcb => {
				inProgressButton = efcb;
				inProgressButton.InitInProgress(OnClickInProgress);
			});
		}
	}

	void OnClickReady()
    {
		// Re-reads the count at click time, since it can drop between the last rebuild and the
		// click.
		int free = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.NumFreeChestsAvailable();
		if (free > 0) {
			DialogChestRewards.OpenFreeChest();
		}
	}

	void OnClickInProgress()
    {
	}
}
