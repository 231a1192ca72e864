/*
 * Shows one champion as a pooled, clickable portrait. The first Init fills it from the player's
 * account and the hero's availability, and it can spawn an ElementCharacterMeter under
 * cardCountMeterPreview to show card progress toward the next upgrade. The PartyMember Init fills
 * a display-only version. Clicks go to the stored callback with the current Character. Meter
 * children are unspawned at the start of each Init and again when this element starts to despawn.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Events;


[HardcodedScriptIsPrefabName]
public class ElementChampionSelect : PoolObject
{
	[SerializeField]
	private Image imageHero;
	[SerializeField]
	private ButtonKillteam buttonHero;
	[SerializeField]
	private Label textLevel;
	[SerializeField]
	private Label textMedals;
	[SerializeField]
	private Label heroNameLabel;
	[SerializeField]
	private Preview cardCountMeterPreview;
	[SerializeField]
	private GameObject readyBackground;
	[SerializeField, PrepopulateComponent, HideInInspector, OptionalObjectField]
	private FadeInOut fadeTransitionComp;

	public ProtoCharacter Character { get; private set; }
	private Action<ProtoCharacter> selectedCallback;

	[OptionalObjectField, SerializeField]
	private UIGameElement gameElement;
	public UIGameElement GameElement { get { return gameElement; } }

	public void SetReadyState(bool isReady)
	{
		readyBackground.SetActive(isReady);
	}

	public override void OnCreate()
	{
		base.OnCreate();
		// Disabled-state clicks reach the same handler, so a locked champion still invokes the
		// callback when one was given.
		buttonHero.onClick.AddListener(OnClickButtonHero);
		buttonHero.onClickDisabled.AddListener(OnClickButtonHero);
		DespawnStart += OnDespawnStart;
	}

	private void OnClickButtonHero()
	{
		if (selectedCallback != null)
		{
			selectedCallback(Character);
		}
	}

	public void Init(PlayerAccount pa, string heroId, bool showDetails, Action<ProtoCharacter> selectedCallback, bool fadeIn, bool forceDisabled)
	{

		Character = ProtoDatabase.Get<ProtoCharacter>(heroId);
		this.selectedCallback = selectedCallback;
		readyBackground.SetActive(false);
		// Having no callback, or forceDisabled, turns off interactable. This is separate from the
		// disabled flag that is set further down.
		if (selectedCallback == null || forceDisabled){
			buttonHero.interactable = false;
		}else{
			buttonHero.interactable = true;
		}
		if(showDetails) {
			heroNameLabel.Set(Character.name);
		}else{
			heroNameLabel.Clear();
		}
		PlayerAccountHero pah = pa.GetHero(Character.id);

		ProtoAvailableHeroList.HeroAvailability availability = AvailableLoadoutHelper.GetHeroAvailability(Character.id);

		AssetManagerRef assetRef = null;

		// Unavailable champions show the shared coming-soon icon instead of their own.
		if (availability.Available == true) {
			assetRef = Character.SpriteIcon;
		} else {
			assetRef = comingSoonSprite;
		}

		imageHero.sprite = AssetManager.Load<Sprite>(assetRef );
		this.buttonHero.enabled = (availability.availability != LoadoutAvailability.Hidden);
		fadeTransitionComp.transitionEnabled = fadeIn;
		UnspawnChildren();

		// A hero missing from the account, or a hidden one, gets no level row. Every branch keeps
		// full alpha, and only hidden heroes leave disabled false.
		if (pah == null || availability.Hidden){

			textLevel.transform.parent.gameObject.SetActive(false);

			if (availability.Hidden) {
				imageHero.SetAlpha(1f);
				buttonHero.disabled = false;
			} else if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.accountLevel <= availability.lockLevel) {
				imageHero.SetAlpha(1f);
				buttonHero.disabled = true;
			} else {
				imageHero.SetAlpha(1f);
				buttonHero.disabled = true;
			}

		}else{
			
			buttonHero.disabled = forceDisabled;

			imageHero.SetAlpha(1f);
			textLevel.transform.parent.gameObject.SetActive(true);
			textLevel.SetNum(pah.GetHeroLevel());
			if(showDetails) {
				PlayerAccountHero.UpgradeCategory upgradeCategory = pah.GetMinCategory();
				textMedals.SetNum(pah.trophies);
				// The meter appears only while the lowest upgrade category is below max. Its
				// target is that category's card cost, so 7 owned cards against a cost of 10 gives
				// a 7/10 meter.
				if(pah.upgrades[upgradeCategory]!=pah.maxUpgradeLevel){
					Dictionary<string,int> cardUpgradeCosts = pah.GetUpgradeCosts(upgradeCategory);
					int cardCount = ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.GetInventoryCount(Character.GetCardId());

					// The cost dictionary must contain this champion's card id, or the indexer
					// throws KeyNotFoundException.
					int upgradeCount = cardUpgradeCosts[Character.GetCardId()];

					SpawnChild<ElementCharacterMeter>(cardCountMeterPreview, (p)=>{
						p.Init( cardCount, upgradeCount, fadeTransitionComp.transitionEnabled );
					});
				}
			}
		}
	}

	/// <summary>
	/// Party display mode: no callback, button not interactable, no meter, level taken from the
	/// party member's data, and fading turned off.
	/// </summary>
	public void Init(PartyMember partyMember)
	{
		Character = ProtoDatabase.Get<ProtoCharacter>(partyMember.pamh.heroId);
		heroNameLabel.Set(Character.name);
		readyBackground.SetActive(false);
		UnspawnChildren();
		imageHero.sprite = AssetManager.Load<Sprite>(Character.SpriteIcon);
		imageHero.SetAlpha(1f);
		textLevel.transform.parent.gameObject.SetActive(true);
		textLevel.SetNum(partyMember.pamh.GetChampionLevel());
		selectedCallback = null;
		buttonHero.interactable = false;
		buttonHero.disabled = false;
		fadeTransitionComp.transitionEnabled = false;
	}

	private void OnDespawnStart()
	{
		// Pooled meters under the preview are returned before this element goes back to the pool.
		UnspawnChildrenOfParent(cardCountMeterPreview.transform);
	}

	[HardcodedAssetReference(typeof(Sprite))]
	static readonly AssetManagerRef comingSoonSprite = new AssetManagerRef("icon_comingsoon_profile");
}
