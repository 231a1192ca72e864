/*
 * Sends in-app purchase receipts for Android and iOS to the server by queued RPC, and applies shop
 * transactions. Each purchase call starts a coroutine that waits until the manager is online with
 * a loaded account, then forwards the receipt and routes the result to the success or failure
 * callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StoreRPCManager : ClientMetagameNetworkManager.SubManager<StoreRPCManager>
{
	public void AndroidIAP(
		string productId, 
		string signature, 
		string originalJson, 
		Action<bool> SuccessCallback, 
		Action FailureCallback )
	{
		StartCoroutine( WaitForOnlineAndAndroidIAP( productId, signature, originalJson, SuccessCallback, FailureCallback ) );
	}

	private IEnumerator WaitForOnlineAndAndroidIAP( 
		string productId, 
		string signature, 
		string originalJson, 
		Action<bool> SuccessCallback, 
		Action FailureCallback )
	{
		// Waits one frame, then polls each frame until the product list is loaded and the manager
		// is online with an account.
		yield return 0;
		while(PaymentMgr.Instance.Products == null)
		{
			yield return 0;
		}
		while( Offline || playerAccount == null ) yield return 0;
		this.QueueRpc<bool>(
			ClientRpcMethods.AndroidIAP( productId, signature, originalJson ),
			false,
			(bool retval) =>
			{
				// Success passes on the server's bool. An RPC error calls the failure callback
				// instead and drops the message.
				SuccessCallback( retval );
			},
			(string errorMessage) =>
			{
				FailureCallback();
			}
		);
	}

	public void IOSIAP(
		string base64Receipt,
		string amount,
		string currencyCode,
		Action<bool> SuccessCallback,
		Action FailureCallback )
	{
		StartCoroutine( WaitForOnlineAndIOSIAP( base64Receipt, amount, currencyCode, SuccessCallback, FailureCallback ) );
	}

	private IEnumerator WaitForOnlineAndIOSIAP(
		string base64Receipt,
		string amount,
		string currencyCode,
		Action<bool> SuccessCallback,
		Action FailureCallback )
	{
		yield return 0;
		Debug.LogError("WaitForOnlineAndIOSIAP why are we not on ios?");
		while( Offline || playerAccount == null ) yield return 0; 
		this.QueueRpc<bool>(
			ClientRpcMethods.IOSIAP( base64Receipt, amount, currencyCode ), 
			false,
			(bool retval) => 
			{
				SuccessCallback( retval );
			},
			(string errorMessage) => 
			{
				FailureCallback();
			}
		);
	}

    public void AwardShopTransaction(ProtoShopTransaction transaction, Vector3 dooberPos)
    {
        // Costs are taken and awards added locally first, each award shown as a starburst currency
        // doober, before the server applies the transaction by id.
        Dictionary<string, int> costs = transaction.GetCostsDictionary();
		InventoryHelper.RemoveFromInventory(costs);
        Dictionary<string, int> awards = transaction.GetAwardsDictionary();
        foreach( var kvp in awards)
        {
            InventoryHelper.Add(DooberOptions.CurrencyDoober(kvp.Key, kvp.Value, dooberPos).SetStyle(DooberOptions.Style.Starburst, 0.8f, 4f, 2f).ShowFloaterText(TipText.PRESET_COLOR_COINS));
        }
        this.QueueRpc<bool>( ClientRpcMethods.ApplyShopTransaction( transaction.id ), true );
    }
}
