/*
 * One titled group in the shop's horizontal list. Init takes a GroupType and sets the header
 * image, title and title colour from tables indexed by that type. It then spawns the group's
 * entries under rootList: either a single free-chest element, or one entry per id in PaidChests,
 * GemsIAPs or CoinPackages. Spawned shop entries are kept so SetShowStorefrontEffects can switch
 * their effects together, and preferredWidth reports the list's width for TabShop's scroll maths.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementShopGroup
//--------------------------------------------------------------
[ExecuteInEditMode]
[HardcodedScriptIsPrefabName]
public class ElementShopGroup : UIPoolObject
{
	[SerializeField]
	Preview rootList;

	[SerializeField]
	Image groupImage;
	[SerializeField]
	Label groupTitle;
	/// <summary>
	/// Indexed by (int)GroupType, like groupImageRefs and groupTitleRefs, so all three need one
	/// entry per enum value in enum order.
	/// </summary>
	[SerializeField]
	Color[] groupTitleColors = new Color[4];

	[HardcodedAssetReference(typeof(Sprite))]
	static readonly AssetManagerRef[] groupImageRefs = new AssetManagerRef[] {
		new AssetManagerRef("icon_chest_bronze"),
		new AssetManagerRef("icon_chest_purple"),
		new AssetManagerRef("icon_currency_premium"),
		new AssetManagerRef("icon_currency_basic"),
	};

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	static readonly ProtoDataRef[] groupTitleRefs = new ProtoDataRef[] {
		new ProtoDataRef("UI_Shop_FreeCratesHeader"),
		new ProtoDataRef("UI_Shop_PaidCratesHeader"),
		new ProtoDataRef("UI_Shop_IAPHeader"),
		new ProtoDataRef("UI_Shop_CoinsHeader")
	};

	/// <summary>
	/// These id lists are public so TabShop can read them, and in Init each entry becomes one
	/// spawned shop entry in list order.
	/// </summary>
	[HardcodedProtoDataReference(typeof(ProtoChestSharedData))]
	public static readonly ProtoDataRef[] PaidChests = new ProtoDataRef[] {
		new ProtoDataRef("Chest_Gold"),
		new ProtoDataRef("Chest_Epic")
	};

	[HardcodedProtoDataReference(typeof(ProtoInAppPurchase))]
	public static readonly ProtoDataRef[] GemsIAPs = new ProtoDataRef[] {
		new ProtoDataRef("com.ixnelix.blastsquad.gems0"),
		new ProtoDataRef("com.ixnelix.blastsquad.gems1"),
		new ProtoDataRef("com.ixnelix.blastsquad.gems2"),
		new ProtoDataRef("com.ixnelix.blastsquad.gems3"),
		new ProtoDataRef("com.ixnelix.blastsquad.gems4"),
		new ProtoDataRef("com.ixnelix.blastsquad.gems5")
	};

	[HardcodedProtoDataReference(typeof(ProtoShopTransaction))]
	public static readonly ProtoDataRef[] CoinPackages = new ProtoDataRef[] {
		new ProtoDataRef("coins0"),
		new ProtoDataRef("coins1"),
		new ProtoDataRef("coins2")
	};

	/// <summary>
	/// Holds the entries whose storefront effects this group controls. It is cleared at the start
	/// of each Init so a pooled group does not keep entries from its previous use.
	/// </summary>
	List<ElementShopGroupEntry> shopGroupEntries = new List<ElementShopGroupEntry>();

	public enum GroupType
    {
		FreeChests,
		PaidChests,
		IAP,
		Coins
	}

	public void Init(GroupType gt)
    {
		// The enum value doubles as the index into the three header tables. FreeChests is 0, so it
		// uses the first entry of each.
		int idx = (int)gt;
		groupImage.sprite = AssetManager.Load<Sprite>(groupImageRefs[idx]);
		groupTitle.Set(groupTitleRefs[idx]);
		groupTitle.color = groupTitleColors[idx];

		shopGroupEntries.Clear();

		switch (gt) {
		// ElementFreeChest is not a shop group entry, so it is not added to shopGroupEntries and
		// this group has no storefront effects to switch.
		case GroupType.FreeChests:
			// Single element handles buttons for each free chest
			this.SpawnChild<ElementFreeChest>(rootList,null);
			break;
		case GroupType.PaidChests:
			for (int ii = 0; ii < PaidChests.Length; ii++)
			{
				// Copied into a local declared inside the loop body so each spawn callback
				// captures its own chest rather than the shared loop counter.
				ProtoChestSharedData chest = PaidChests[ii].Data<ProtoChestSharedData>();
				this.SpawnChild<ElementPaidChest>(rootList,
					epc => {
						epc.Init(chest);
						shopGroupEntries.Add(epc);
					});
			}
			break;
		case GroupType.IAP:
			for (int ii = 0; ii < GemsIAPs.Length; ii++)
			{
				ProtoInAppPurchase iap = GemsIAPs[ii].Data<ProtoInAppPurchase>();
				this.SpawnChild<ElementIAPPurchase>(rootList,
					eiap => {
						eiap.Init(iap);
						shopGroupEntries.Add(eiap);
					});
			}
			break;
		case GroupType.Coins:
			for (int ii = 0; ii < CoinPackages.Length; ii++)
			{
				// Uses the same per-iteration copy, this time of the reference itself, since
				// ElementShopTransaction.Init resolves it.
				ProtoDataRef cp = CoinPackages[ii];
				this.SpawnChild<ElementShopTransaction>(rootList,
					est => {
						est.Init(cp);
						shopGroupEntries.Add(est);
					});
			}
			break;
		}
	}

	public override float preferredWidth {
		get {
			// The width comes from rootList's sizeDelta rather than from this object's own
			// transform.
			RectTransform transform = rootList.transform as RectTransform;
			return transform.sizeDelta.x;
		}
	}

	public void SetShowStorefrontEffects(bool shown) {
		for (int ii = 0; ii < shopGroupEntries.Count; ii++) {
			shopGroupEntries[ii].SetStorefrontEffectShown(shown);
		}
	}
}
