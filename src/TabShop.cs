/*
 * The shop tab page. Each spawn builds four ElementShopGroup children in a fixed order (free
 * chests, paid chests, gem purchases, coins) and keeps them in groupElements. Every tick it shows
 * storefront effects only while the tab is selected, no dialog is open and no load screen is up,
 * and hides them otherwise. ScrollToGemOption scrolls the list to a gem purchase that covers a
 * shortfall. The notification count is 1 while a free chest is ready outside the tutorial.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


//--------------------------------------------------------------
// TabShop
//--------------------------------------------------------------
/// <summary>
/// Shop tab holding the shop groups. Shows the notification icon of the button
/// (TabBase.notificationIcon) while free chests are available.
/// </summary>
[HardcodedScriptIsPrefabName]
public class TabShop : TabBase
{
	[SerializeField]
	ScrollRect scrollView;
	[SerializeField]
	Preview rootList;
	[SerializeField]
	HorizontalLayoutGroup layoutGroup;

	List<ElementShopGroup> groupElements = new List<ElementShopGroup>();

	bool tabSelected = false;

	public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		SpawnStart += OnSpawnStart;
		Tick += OnTick;
	}

	void OnSpawnStart()
    {

		// ScrollToGemOption's indexes 0, 1 and 2 assume this spawn order: free chests, paid
		// chests, then gem purchases.
		groupElements.Clear();
		this.SpawnChild<ElementShopGroup>(rootList,
			esg => {
				esg.Init(ElementShopGroup.GroupType.FreeChests);
				groupElements.Add(esg);
			});

		this.SpawnChild<ElementShopGroup>(rootList,
			esg => {
				esg.Init(ElementShopGroup.GroupType.PaidChests);
				groupElements.Add(esg);
			});

		this.SpawnChild<ElementShopGroup>(rootList,
			esg => {
				esg.Init(ElementShopGroup.GroupType.IAP);
				groupElements.Add(esg);
			});

		this.SpawnChild<ElementShopGroup>(rootList,
			esg => {
				esg.Init(ElementShopGroup.GroupType.Coins);
				groupElements.Add(esg);
			});
	}

	public override int GetNotificationCount()
	{
		// No shop badge is shown while a tutorial sequence is running.
		if (TutorialSequenceManager.Active) {
			return 0;
		}
		return ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.NumFreeChestsAvailable() > 0 ? 1 : 0;
	}

	/// <summary>
	/// Auto-scrolls to the first gem IAP option whose gem amount covers the gems still missing
	/// (gemsNeeded minus the gems the player already has).
	/// Compare using quantity without bonus due to bonus changes.
	/// </summary>
	/// <param name="gemsNeeded"></param>
	public void ScrollToGemOption(int gemsNeeded)
    {
		int idx = 0;
		// For example, needing 500 gems while holding 120 gives 380, and holding 600 gives 0
		// rather than a negative number.
		int gemsNeededDelta = Mathf.Max(gemsNeeded - InventoryHelper.Count(PlayerAccount.Gems), 0);
		// Stops at the first option whose gem grants reach the shortfall. The last option is never
		// tested, so if none qualify, idx ends on it (5 with six options).
		for (; idx < ElementShopGroup.GemsIAPs.Length - 1; ++idx) {
			ProtoInAppPurchase iap = ElementShopGroup.GemsIAPs [idx].Data<ProtoInAppPurchase>();
			int rawGemsAmount = 0;
			for (int grantIdx = 0; grantIdx < iap.grants.Length; ++grantIdx) {
				IAPGrant grant = iap.grants [grantIdx];
				// Only grants of gems count toward the amount.
				if (grant.item == PlayerAccount.Gems) {
					rawGemsAmount += grant.amount;
				}
			}
			if (rawGemsAmount >= gemsNeededDelta) {
				break;
			}
		}

		float sizeToScroll = layoutGroup.padding.left;

		sizeToScroll += groupElements [0].preferredWidth;
		sizeToScroll += groupElements [1].preferredWidth;
		// Each gem option is treated as an equal share of the gem group's width. For example, with
		// padding 10, group widths 300 and 400, a gem group 600 wide with six options, idx 3 and
		// spacing 20, the offset is 10 + 300 + 400 + 2 × 100 + 40 = 950.
		sizeToScroll += (idx - 1) * (groupElements [2].preferredWidth / ElementShopGroup.GemsIAPs.Length);
		sizeToScroll += 2 * layoutGroup.spacing;

		RectTransform layoutGroupTransform = layoutGroup.transform as RectTransform;
		float layoutGroupWidth = layoutGroupTransform.sizeDelta.x;

		// Converts the offset to the ScrollRect's 0–1 range: 950 over a layout width of 1900 gives
		// 0.5.
		float normalizedScrollPos = sizeToScroll / layoutGroupWidth;

		// The scroll animates from the far left to the target over one second, after a 0.4 second
		// delay.
		DOTween.To((newPos) => scrollView.horizontalNormalizedPosition = newPos,
			0, normalizedScrollPos, 1f)
			.SetDelay(0.4f);
	}

	void OnTick(float dtime)
    {
		// Recomputed each tick so effects hide as soon as a dialog or load screen appears and
		// return when it goes.
		bool canShowStorefrontEffecs = tabSelected && DialogManager.currentDialogs.Count == 0 && !LoadScreen.Active;

		for (int ii = 0; ii < groupElements.Count; ii++) {
			groupElements[ii].SetShowStorefrontEffects(canShowStorefrontEffecs);
		}
	}

	public override void OnTabSelected()
    {
        CCUStatus.SetCCUStatus("STORE");
		base.OnTabSelected();

		tabSelected = true;
	}

	public override void OnTabDeselected()
	{
		base.OnTabDeselected();

		tabSelected = false;
	}

}
