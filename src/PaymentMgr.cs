/*
 * Runs in-app purchases through Google's billing plugin: it sets up billing, loads the product
 * catalogue, buys, checks receipts with the game server, awards grants and consumes products.
 * Awake subscribes to the plugin's events and starts a setup coroutine that retries every minute
 * until billing is supported and the inventory query succeeds. The coroutines and the event
 * callbacks share the flags busy, currentError, googleIABSupported and CanMakePurchases: each
 * request sets busy, and its callback clears it. A purchase runs Buy, then purchaseSucceeded,
 * ValidateReceipt and OnReceiptSuccess, which awards, consumes and hides the status dialog; each
 * consume starts a new inventory query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

public class PaymentMgr : MonoBehaviour {
    /// <summary>
    /// Localized text keys for the dialogs shown when billing cannot be set up, when a receipt is
    /// rejected by the call, or when the store does not answer.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsDisabledHeader = new ProtoDataRef("UI_Payments_ErrorHeader");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsDisabledInfo = new ProtoDataRef("UI_Payments_ErrorInfo");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsDisabledButtonOne = new ProtoDataRef("UI_Global_Cancel");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsDisabledButtonTwo = new ProtoDataRef("UI_Payments_ErrorRetry");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsFailedHeader = new ProtoDataRef("UI_Payments_FailedHeader");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsFailedInfo = new ProtoDataRef("UI_Payments_FailedInfo");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsUnresponsiveHeader = new ProtoDataRef("UI_Payments_UnresponsiveHeader");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef paymentsUnresponsiveInfo = new ProtoDataRef("UI_Payments_UnresponsiveInfo");

    /// <summary>
    /// Set on each MakePurchase call and read by PurchaseMade, so a pending purchase picked up from
    /// an inventory query uses whatever the last call stored.
    /// </summary>
    private Vector3 DooberPos;
    private Action OnAward;

    /// <summary>
    /// Raised after every successful inventory query, once Products has been rebuilt with fresh
    /// prices.
    /// </summary>
    public static event Action PriceUpdated;

    /// <summary>
    /// Set by the failure callbacks; RunAcceleratedCoroutine clears it before a one-shot setup pass
    /// so an older error does not end that pass early.
    /// </summary>
    private string currentError;
    /// <summary>
    /// statusRoutine is the status-dialog timeout; currentCoroutine is the setup loop, kept so it
    /// can be stopped before another one starts.
    /// </summary>
    private Coroutine statusRoutine;
    private IEnumerator currentCoroutine;
    /// <summary>
    /// busy is true while a plugin request awaits its callback; CanMakePurchases and
    /// googleIABSupported are only ever set to true in this class.
    /// </summary>
    private bool busy, CanMakePurchases, googleIABSupported;

    /// <summary>
    /// Store details keyed by product id; null until the first successful inventory query, then
    /// replaced as a whole on each query.
    /// </summary>
    public Dictionary<string, GoogleSkuInfo> Products;

    /// <summary>
    /// Built once so the retry loops reuse the same one-minute wait.
    /// </summary>
    private readonly WaitForSeconds minuteWait = new WaitForSeconds(60);

    public static PaymentMgr Instance {
        get {
            return SceneSingleton<PaymentMgr>.Instance;
        }
        set {
            SceneSingleton<PaymentMgr>.Instance = value;
        }
    }

    /// <summary>
    /// Subscribes before starting setup, so the callback for the first init request has a listener.
    /// </summary>
    private void Awake() {
        Instance = this;

        GoogleIABManager.billingSupportedEvent += billingSupported;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailed;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += purchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailed;

        // Starts the retrying setup loop.
        StartPrimaryCoroutine();
    }

    /// <summary>
    /// Starts the plugin purchase and shows a status dialog that times out after about 10 seconds
    /// unless it is hidden first.
    /// </summary>
    void Buy(string productId) {
        GoogleIAB.purchaseProduct(productId);
        ShowStatusDialog();
    }

    /// <summary>
    /// If the store is ready, buys at once; otherwise runs one non-retrying setup pass first and
    /// buys only if that pass makes the store ready. The default dooberPos is Vector3.zero.
    /// </summary>
    public void MakePurchase(string productId, Vector3 dooberPos = new Vector3(), Action onAward = null) {
        DooberPos = dooberPos;
        OnAward = onAward;
        if (CanMakePurchases) {
            Buy(productId);
        }
        else {
            StartCoroutine(SetupPurchasesCoroutine(productId));
        }
    }

    /// <summary>
    /// Adds every grant of the purchase to the inventory with a doober flying from DooberPos, then
    /// calls OnAward; if the purchase data is missing it logs and returns without awarding or
    /// calling OnAward.
    /// </summary>
    private void PurchaseMade(string productId){
        ProtoInAppPurchase iap = ProtoDatabase.Get<ProtoInAppPurchase>(productId);
        if (iap == null) { Log.Error("failed to award purchase " + productId); return;}
        for(int j=0;j<iap.grants.Length;j++) {
            IAPGrant grant = iap.grants[j];
            InventoryHelper.Add(DooberOptions.CurrencyDoober(grant.item, grant.amount, DooberPos).SetStyle(DooberOptions.Style.Starburst, 0.8f, 4.0f, 2.0f).ShowFloaterText(TipText.PRESET_COLOR_COINS));
        }
        if (OnAward != null)
            OnAward();
    }

    /// <summary>
    /// Returns an empty string when the catalogue is not loaded or the sku is absent; only the
    /// absent-sku case logs an error.
    /// </summary>
    public string GetPrice(string sku){
        GoogleSkuInfo p = null;
        if(Products != null && Products.Count > 0){
            if(Products.TryGetValue(sku, out p)){
                return p.price;
            }else{
                Debug.LogError("couldn't get product " + sku);
            }
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Returns an empty string for an unknown sku or an unloaded catalogue, without logging.
    /// </summary>
    public string GetName(string sku){
        GoogleSkuInfo p = null;

        if(Products != null && Products.TryGetValue(sku, out p)){
            return p.title.Replace(" (Blast Squad)", string.Empty);
        }
        return string.Empty;
    }

    /// <summary>
    /// Reports only the first grant, as strings for analytics; both values stay "unknown" when the
    /// purchase data is missing or has no grants.
    /// </summary>
    private void GetIAPGrants(string productId, out string receivedAmount, out string receivedItem) {
        ProtoInAppPurchase iap = new ProtoDataRef(productId).Data<ProtoInAppPurchase>();
        receivedAmount = "unknown";
        receivedItem = "unknown";
        if (iap != null) {
            if (iap.grants.Length == 0) {
                Debug.LogError("no grants for iap " + productId);
            } else {
                receivedAmount = iap.grants[0].amount.ToString();
                receivedItem = (string)iap.grants[0].item;
            }
        }
    }

    /// <summary>
    /// Restarting the timeout means repeated calls give a full 10 seconds from the latest call; the
    /// dialog itself is spawned only if none is open.
    /// </summary>
    private void ShowStatusDialog() {
        if (statusRoutine != null) {
            StopCoroutine(statusRoutine);
        }

        statusRoutine = StartCoroutine(ShowStatusDialogWithTimeout());
    }

    /// <summary>
    /// Stops the timeout before closing the dialog, so the unresponsive dialog cannot appear after
    /// a purchase has finished.
    /// </summary>
    private void HideStatusDialog() {
        if (statusRoutine != null) {
            StopCoroutine(statusRoutine);
            statusRoutine = null;
        }

        if (DialogStatus.StatusDialogActive()) {
            DialogStatus.UnSpawn();
        }
    }

    /// <summary>
    /// Each frame counts at most 0.033 s, so slow frames stretch the wait: at 60 fps about 625
    /// frames of 0.016 s take about 10 s, but at 10 fps each 0.1 s frame counts as 0.033 s and the
    /// timeout takes about 30 s.
    /// </summary>
    private IEnumerator ShowStatusDialogWithTimeout() {
        if (!DialogStatus.StatusDialogActive()) {
            DialogStatus.Spawn();
        }

        float timeLeft = 10.0f;

        while (timeLeft > 0.0f) {
            timeLeft -= Mathf.Min(Time.deltaTime, 0.033f);

            yield return 0;
        }

        // On timeout the unresponsive dialog is shown and statusRoutine is cleared before the
        // status dialog closes.
        DialogButtonOne.Spawn(paymentsUnresponsiveHeader, paymentsUnresponsiveInfo);

        statusRoutine = null;

        DialogStatus.UnSpawn();
    }

    /// <summary>
    /// Recording the error and clearing busy lets the setup loop waiting on busy move on.
    /// </summary>
    public void queryInventoryFailed(string error) {
        currentError = error;
        busy = false;
    }

    /// <summary>
    /// Shows the status dialog during one non-retrying setup pass. Afterwards it buys if the store
    /// is ready and a product id was given; otherwise the first button restarts the retrying loop
    /// and the second runs this coroutine again with the same product.
    /// </summary>
    public IEnumerator SetupPurchasesCoroutine(string productId) {
        DialogStatus.Spawn();

        yield return StartCoroutine(RunAcceleratedCoroutine());

        DialogStatus.UnSpawn();

        if (CanMakePurchases) {
            if (!string.IsNullOrEmpty(productId)) {
                Buy(productId);
            }
        } else {
            DialogButtonTwo.Spawn(paymentsDisabledHeader,
                paymentsDisabledInfo,
                () => { StartPrimaryCoroutine(); },
                () => { StartCoroutine(SetupPurchasesCoroutine(productId)); },
                paymentsDisabledButtonOne,
                paymentsDisabledButtonTwo);
        }
    }

    /// <summary>
    /// Stops any running setup loop first, so only one loop sends requests at a time.
    /// </summary>
    private void StartPrimaryCoroutine() {
        if (currentCoroutine != null) {
            StopCoroutine(currentCoroutine);
        }

        currentCoroutine = ManagerCore(true);

        StartCoroutine(currentCoroutine);
    }

    /// <summary>
    /// Waits for any request in flight, then replaces the setup loop with a non-retrying one and
    /// waits while a request is busy and no error has been recorded. The retrying loop is not
    /// restarted here.
    /// </summary>
    private IEnumerator RunAcceleratedCoroutine() {
        while (busy) {
            yield return 0;
        }

        if (currentCoroutine != null) {
            StopCoroutine(currentCoroutine);
        }

        currentCoroutine = ManagerCore(false);

        currentError = null;

        // StartCoroutine runs ManagerCore up to its first yield at once, so busy is already true
        // if a request was sent; if the store is already ready, busy stays false and the wait
        // below ends immediately.
        StartCoroutine(currentCoroutine);

        while (busy && currentError == null) {
            yield return 0;
        }
    }

    /// <summary>
    /// Works in two phases in order: init billing until it is supported, then query the inventory
    /// until products are loaded. With retry false, a recorded error ends the loop; otherwise each
    /// unsuccessful round waits a minute and tries again.
    /// </summary>
    private IEnumerator ManagerCore(bool retry) {
        while (!googleIABSupported) {

            busy = true;
            // busy is set first so the wait below holds until billingSupported or
            // billingNotSupported clears it.
            GoogleIAB.init(GeneratedBuildData.AndroidIABKey);

            while (busy) {
                yield return 0;
            }

            if (currentError != null && !retry) {
                yield break;
            }

            if (!googleIABSupported) {
                yield return minuteWait;
            }
        }

        while (!CanMakePurchases) {

            // The query asks for every product id in the available-purchases list.
            busy = true;
            //get the item list so that we can buy them
            GoogleIAB.queryInventory(ProtoSingleton<ProtoAvailableIAPList>.inst.availablePurchases.Select((p) => p.Id).ToArray());

            while (busy) {
                yield return 0;
            }

            if (currentError != null && !retry) {
                yield break;
            }

            if (!CanMakePurchases) {
                yield return minuteWait;
            }
        }
    }

    //GOOGLE
    #region Google Event Listeners

    public void billingSupported() {
        // Marks billing as ready and releases the setup loop waiting on busy.
        googleIABSupported = true;
        busy = false;
    }


    /// <summary>
    /// googleIABSupported stays false, so the retrying loop waits a minute and calls init again.
    /// </summary>
    public void billingNotSupported(string error) {
        currentError = error;
        busy = false;
    }

    /// <summary>
    /// Marks the store ready, rebuilds Products (a repeated product id keeps the last entry),
    /// notifies price listeners and validates only the first unconsumed purchase. Any others are
    /// reached later, because each consume triggers a new query that lists the remaining ones.
    /// </summary>
    public void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {

        CanMakePurchases = true;
        busy = false;

        Products = new Dictionary<string, GoogleSkuInfo>();
        for (int i = 0; i < skus.Count; i++){
            GoogleSkuInfo sku = skus[i];
            Products[sku.productId] = sku;
        }

        if(PaymentMgr.PriceUpdated != null) {
            PaymentMgr.PriceUpdated();
        }

        //handle any pending purchases.
        if (purchases.Count > 0) {

            GooglePurchase pur = purchases[0];
            ValidateReceipt(pur);
        }
    }

    /// <summary>
    /// Sends the receipt to the server and restarts the status-dialog timeout while waiting for the
    /// answer.
    /// </summary>
    public void purchaseSucceeded(GooglePurchase purchase){
        ValidateReceipt(purchase);

        ShowStatusDialog();
    }

    /// <summary>
    /// Sends the product id, signature and raw purchase JSON to the server; a returned result goes
    /// to OnReceiptSuccess, and a failed call goes to OnReceptFailed.
    /// </summary>
    public void ValidateReceipt(GooglePurchase purchase){
        ClientMetagameNetworkManager.SubManager<StoreRPCManager>.inst.AndroidIAP(purchase.productId, purchase.signature, purchase.originalJson,
            (o) => {
                OnReceiptSuccess(o, purchase);
            },
            () => {
                OnReceptFailed(purchase);
            });
    }

    /// <summary>
    /// Hides the status dialog and queries the inventory again; if that query lists a purchase, it
    /// is validated there.
    /// </summary>
    public void purchaseFailed(string result, int response) {

        HideStatusDialog();

        GoogleIAB.queryInventory(ProtoSingleton<ProtoAvailableIAPList>.inst.availablePurchases.Select((p) => p.Id).ToArray());
    }

    /// <summary>
    /// Consuming a product triggers a new inventory query, which lets the product be bought again.
    /// </summary>
    public void consumePurchaseSucceeded(GooglePurchase purchase) {
       //We need to reload our inventory so we can buy the item again.
        GoogleIAB.queryInventory(ProtoSingleton<ProtoAvailableIAPList>.inst.availablePurchases.Select((p) => p.Id).ToArray());
    }
    #endregion Google Event Listeners

    #region Common Methods

    /// <summary>
    /// Awards only when the server returns true and the product is in Products. The product is
    /// consumed and the dialog hidden whatever the server answered, so a rejected receipt is not
    /// sent again.
    /// </summary>
    private void OnReceiptSuccess(bool retval, GooglePurchase googlePurchase){
        if (retval) {
            string amount, item;
            GoogleSkuInfo p = null;
            if(Products.TryGetValue(googlePurchase.productId, out p)){
                GetIAPGrants(googlePurchase.productId, out amount, out item);
                if(!ClientMetagameNetworkManager.Submission){
                    // Prices arrive in micro-units, so 4990000 becomes 4.99; tracking is skipped
                    // when the Submission flag is set.
                    FunPlusData.GetInstance().TracePayment(p.priceAmountMicros/ 1000000.0, p.priceCurrencyCode, googlePurchase.productId, p.title , "consumable", googlePurchase.orderId, "googleplay", amount, item);
                }
                PurchaseMade(googlePurchase.productId);
            }else{
                Debug.LogError("no product " + googlePurchase.productId);
            }
        }

        GoogleIAB.consumeProduct(googlePurchase.productId);

        HideStatusDialog();
    }

    /// <summary>
    /// Offers to send the same receipt again; the product is not consumed here, so a later
    /// inventory query also lists it again.
    /// </summary>
    private void OnReceptFailed(GooglePurchase googlePurchase) {
        HideStatusDialog();

        DialogButtonTwo.Spawn(paymentsFailedHeader,
            paymentsFailedInfo,
            () => { ValidateReceipt(googlePurchase); },
            null, default(ProtoDataRef), default(ProtoDataRef));
    }
    #endregion Common Methods

    //GOOGLE

    public void consumePurchaseFailed(string error) {

        //problem consuming the product.
        GoogleIAB.queryInventory(ProtoSingleton<ProtoAvailableIAPList>.inst.availablePurchases.Select((p) => p.Id).ToArray());
    }



}
