/*
 * Keeps the abilities page in step with the account data held by the metagame manager. The upgrade
 * buttons are wired once when the pooled element is created. Init stores the character and draws
 * the page, and every DataUpdated while the page is spawned redraws it. Upgrade clicks only send
 * the request to the LoadoutManager; the page is redrawn only when a data update arrives.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The abilities page of the hero info: the hero's level, and for each upgrade category (health,
/// primary attack, super) its level and the upgrade button with its price in coins and cards.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementHeroInfoAbilities : PoolObject
{
	[SerializeField]
	private Label heroLevelLabel = null;
	[SerializeField]
	private Label cardsLabel = null;
	[SerializeField]
	private Label healthLevelLabel = null;
	[SerializeField]
	private ButtonKillteam buttonUpgradeHealth = null;
	[SerializeField]
	private Label primaryLevelLabel = null;
	[SerializeField]
	private ButtonKillteam buttonUpgradePrimary = null;
	[SerializeField]
	private Label superLevelLabel = null;
	[SerializeField]
	private ButtonKillteam buttonUpgradeSuper = null;

	private ProtoCharacter character;

	public override void OnCreate()
	{
		base.OnCreate();
		buttonUpgradeHealth.onClick.AddListener(() => Upgrade(PlayerAccountHero.UpgradeCategory.Health));
		buttonUpgradePrimary.onClick.AddListener(() => Upgrade(PlayerAccountHero.UpgradeCategory.PrimaryAttack));
		buttonUpgradeSuper.onClick.AddListener(() => Upgrade(PlayerAccountHero.UpgradeCategory.SuperAbility));
		// The handler is added on each spawn and removed on despawn. A pooled page reused many
		// times therefore keeps at most one Refresh handler, and none while it is put away.
		SpawnStart += () => ClientMetagameNetworkManager.inst.DataUpdated += Refresh;
		DespawnDone += () => ClientMetagameNetworkManager.inst.DataUpdated -= Refresh;
	}

	public void Init(ProtoCharacter character)
	{
		this.character = character;
		Refresh();
	}

	private void Upgrade(PlayerAccountHero.UpgradeCategory category)
	{
		// A click before Init (no character) does nothing.
		if (character != null)
			ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.UpgradeHero(character.id, category);
	}

	private void Refresh()
	{
		// DataUpdated can fire before Init. With no character the labels are left as they are.
		if (character == null)
			return;
		PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
		PlayerAccountHero hero = account.GetHero(character.id);
		// The card count is shown even when the account does not have the hero yet, as progress
		// toward it.
		cardsLabel.SetNum(ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.GetInventoryCount(character.GetCardId()));
		// For a hero missing from the account, the level is cleared and all three upgrade buttons
		// are switched off. The category labels keep their old text.
		if (hero == null)
		{
			heroLevelLabel.Clear();
			buttonUpgradeHealth.interactable = buttonUpgradePrimary.interactable = buttonUpgradeSuper.interactable = false;
			return;
		}
		heroLevelLabel.SetNum(hero.GetHeroLevel());
		RefreshCategory(account, hero, PlayerAccountHero.UpgradeCategory.Health, healthLevelLabel, buttonUpgradeHealth);
		RefreshCategory(account, hero, PlayerAccountHero.UpgradeCategory.PrimaryAttack, primaryLevelLabel, buttonUpgradePrimary);
		RefreshCategory(account, hero, PlayerAccountHero.UpgradeCategory.SuperAbility, superLevelLabel, buttonUpgradeSuper);
	}

	private static void RefreshCategory(PlayerAccount account, PlayerAccountHero hero, PlayerAccountHero.UpgradeCategory category, Label levelLabel, ButtonKillteam button)
	{
		// Shows this category's current level against the hero's single maximum, which is shared
		// by all categories.
		levelLabel.SetXOfY(hero.upgrades[category], hero.maxUpgradeLevel);
		button.interactable = account.CanUpgradeHero(hero.heroId, category);
		// disabled mirrors interactable, so the button's look follows whether the account allows
		// this upgrade.
		button.disabled = !button.interactable;
	}
}
