/*
 * A shop entry for one paid chest. Init shows the chest's icon, glow colour, name and optional
 * storefront effect. It also shows the premium cost of the chest variant that
 * ProtoAvailableChestList gives for the player's current account level. A click looks that variant
 * up again and opens a DialogChestInfo dialog for it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementPaidChest
//--------------------------------------------------------------
[HardcodedScriptIsPrefabName]
public class ElementPaidChest : ElementShopGroupEntry
{
	[SerializeField]
	GenericIconTextButton purchaseButton;
	[SerializeField]
	Image chestImage;
	[SerializeField]
	Image chestGlowImage;
	[SerializeField]
	Label chestNameLabel;

	ProtoChestSharedData chestData;

	public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		purchaseButton.button.onClick.AddListener(OnClick);
	}

	public void Init(ProtoChestSharedData chestData)
    {
		this.chestData = chestData;

		chestImage.sprite = AssetManager.Load<Sprite>(chestData.iconRef);
		chestGlowImage.color = chestData.glowColor;
		chestNameLabel.Set(chestData.name);

		CreateStorefrontEffect(chestData.storefrontEffectPrefab, chestImage.transform.parent);

		int level = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.accountLevel;
		ProtoChest chest = ProtoSingleton<ProtoAvailableChestList>.inst.GetChestWithLevel(chestData, level);
		purchaseButton.buttonLabel.SetNum(chest.premiumCost);
	}

	void OnClick()
    {
		// The variant is looked up again rather than stored, so the dialog uses the account level
		// at click time, which may differ from the level at Init.
		ProtoChest chest = ProtoSingleton<ProtoAvailableChestList>.inst.GetChestWithLevel(chestData,
																						  ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.accountLevel);
		// When there is no variant for this level, the error is logged and no dialog opens.
		if (chest == null) {
			Debug.LogError("failed to get chest " + chestData);
			return;
		}
		DialogManager.SpawnDialog<DialogChestInfo>(
			obj => {
				obj.Init(chest);
			});
	}
}
