/*
 * A shop entry for one gem in-app purchase. Init shows the icon, the optional storefront effect
 * and the first grant amount. It then fills the name and price from PaymentMgr, using the purchase
 * id as the SKU, except in the editor, where fixed placeholder text is used. Outside the editor it
 * re-fills on every PriceUpdated event until despawn, and a click starts the purchase through
 * PaymentMgr.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementIAPPurchase
//--------------------------------------------------------------
[HardcodedScriptIsPrefabName]
public class ElementIAPPurchase : ElementShopGroupEntry
{
	[SerializeField]
	GenericTextButton purchaseButton;
	[SerializeField]
	Image iapImage;
	[SerializeField]
	Label iapNameLabel;
	[SerializeField]
	Label countLabel;

	ProtoInAppPurchase iapData;

	public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		purchaseButton.button.onClick.AddListener(OnClick);
	}

	protected override void OnDespawnDone()
    {
		base.OnDespawnDone();

		// The base class hooks OnDespawnDone in OnCreate, so this override runs on despawn and
		// drops the subscription that Init added. This keeps pooled instances from collecting
		// duplicate handlers.
		PaymentMgr.PriceUpdated -= UpdatePrice;
	}

	void UpdatePrice()
    {

		purchaseButton.buttonLabel.SetExact(PaymentMgr.Instance.GetPrice(sku));
		string name = PaymentMgr.Instance.GetName(sku);
		iapNameLabel.SetExact(name);
	}

	public void Init(ProtoInAppPurchase iapData)
    {
		this.iapData = iapData;

		iapImage.sprite = AssetManager.Load<Sprite>(iapData.icon);
		CreateStorefrontEffect(iapData.storefrontEffectPrefab, iapImage.transform.parent);

		if (Application.isEditor) {

			iapNameLabel.SetExact("Pile of Gems");
			purchaseButton.buttonLabel.SetExact("$99.99");
		} else {
			UpdatePrice();
			PaymentMgr.PriceUpdated += UpdatePrice;
		}
		// Only the first grant's amount is displayed.
		countLabel.SetNum(iapData.grants[0].amount);
	}

	string sku {
		get { return iapData.id; }
	}

	void OnClick()
    {
		PaymentMgr.Instance.MakePurchase(sku, transform.position, OnAwarded);
	}

	void OnAwarded()
    {
	}
}
