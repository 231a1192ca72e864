/*
 * A shop entry that trades one resource for another through a ProtoShopTransaction; it is used for
 * the coin packages. Init resolves the reference and shows the name, icon, optional effect and
 * first award amount, with the first requirement as the price. A click checks the full cost set
 * against the account. If the player can afford it, StoreRPCManager is asked to award the
 * transaction; otherwise, when gems are among the costs, the not-enough-gems dialog opens.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementShopTransaction
//--------------------------------------------------------------
/// <summary>
/// Handles a single transaction element in the shop
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementShopTransaction : ElementShopGroupEntry
{
	[SerializeField]
    Label textName;
	[SerializeField]
    Label textAward;
	[SerializeField]
    Image imageAward;
	[SerializeField]
    GenericTextButton buttonTransaction;

    ProtoShopTransaction protoShopTransaction;
    
    public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		buttonTransaction.button.onClick.AddListener(OnClickTransaction);
	}

	public void Init(ProtoDataRef transactionRef)
    {
        protoShopTransaction = transactionRef.Data<ProtoShopTransaction>();

		textName.Set(protoShopTransaction.name);
        textAward.SetNum(protoShopTransaction.awards[0].amount);
        imageAward.sprite = AssetManager.Load<Sprite>(protoShopTransaction.icon);
		CreateStorefrontEffect(protoShopTransaction.storefrontEffectPrefab, imageAward.transform.parent);
		buttonTransaction.buttonLabel.SetNum(protoShopTransaction.requirements[0].amount);
    }

    void OnClickTransaction()
    {
        // Check if the player can use the transaction
        var protoCosts = protoShopTransaction.GetCostsDictionary();
        var account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
        // The whole cost dictionary is checked, although the button shows only the first
        // requirement.
        if (account.CanAffordCosts(protoCosts)) {
            // The entry's screen position is passed along with the transaction.
            ClientMetagameNetworkManager.SubManager<StoreRPCManager>.inst.AwardShopTransaction(protoShopTransaction, transform.position);
        } else {
			int rawGemsCost;
			// If the costs include no gems, an unaffordable click does nothing visible.
			if (protoCosts.TryGetValue(PlayerAccount.Gems, out rawGemsCost)) {
				LabelHelper.SpawnNotEnoughGemsDialog(rawGemsCost);
			}
		}
	}
}
