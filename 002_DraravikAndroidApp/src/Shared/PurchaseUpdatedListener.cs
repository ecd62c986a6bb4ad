/*
 * Adapters deriving from Java.Lang.Object, which lets these Java billing interfaces be handed to
 * BillingClient. Each forwards its callback to C# delegates given at construction. All except
 * PurchaseUpdatedListener split the result on its response code: Ok goes to the success delegate
 * and any other code to the error delegate. Each delegate is null-checked before use, so passing
 * null simply ignores that outcome.
 */
using Android.BillingClient.Api;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace Draravik.AndroidApp.Shared
{
    /// <summary>
    /// Passes the result and purchase list through unchanged, without checking the code; the list
    /// can be null, so the receiving delegate must check the code and the list itself.
    /// </summary>
    public class PurchaseUpdatedListener : Java.Lang.Object, IPurchasesUpdatedListener
    {
        readonly Action<BillingResult, IList<Purchase>> _purchasesUpdated;

        public PurchaseUpdatedListener(Action<BillingResult, IList<Purchase>> purchasesUpdated)
        {
            _purchasesUpdated = purchasesUpdated;
        }

        public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases)
        {
            // Called by the billing client whenever purchases change, including purchases
            // completed from the flow InAppPurchaseManager launches.
            _purchasesUpdated?.Invoke(billingResult, purchases);
        }
    }

    /// <summary>
    /// Reports billing setup. Both a failed setup and a later service disconnect reach the same
    /// error delegate.
    /// </summary>
    public class BillingClientStateListener : Java.Lang.Object, IBillingClientStateListener
    {
        readonly Action _onConnected;
        readonly Action<BillingResponseCode> _onError;

        public BillingClientStateListener(Action onConnected, Action<BillingResponseCode> onError)
        {
            _onConnected = onConnected;
            _onError = onError;
        }

        public void OnBillingServiceDisconnected()
        {
            // A disconnect has no BillingResult, so ServiceDisconnected is passed as the code.
            _onError?.Invoke(BillingResponseCode.ServiceDisconnected);
        }

        public void OnBillingSetupFinished(BillingResult billingResult)
        {
            // Only Ok counts as connected; every other setup code goes to the error delegate.
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                _onConnected?.Invoke();
                return;
            }
            _onError?.Invoke(billingResult.ResponseCode);
        }
    }

    public class SkuDetailsResponseListener : Java.Lang.Object, ISkuDetailsResponseListener
    {
        readonly Action<IList<SkuDetails>> _detailsReceived;
        readonly Action<BillingResponseCode> _onError;

        public SkuDetailsResponseListener(Action<IList<SkuDetails>> detailsReceived, Action<BillingResponseCode> onError)
        {
            _detailsReceived = detailsReceived;
            _onError = onError;
        }

        public void OnSkuDetailsResponse(BillingResult billingResult, IList<SkuDetails> skuDetails)
        {
            // On a non-Ok code the detail list is not forwarded at all.
            if (billingResult.ResponseCode != BillingResponseCode.Ok)
            {
                _onError?.Invoke(billingResult.ResponseCode);
                return;
            }

            // The list is forwarded as received, with no filtering or copying here.
            _detailsReceived?.Invoke(skuDetails);
        }
    }

    /// <summary>
    /// Same split for purchase history queries: history records on Ok, the response code otherwise.
    /// </summary>
    public class PurchaseHistoryResponseListener : Java.Lang.Object, IPurchaseHistoryResponseListener
    {
        readonly Action<IList<PurchaseHistoryRecord>> _purchasesReceived;
        readonly Action<BillingResponseCode> _onError;

        public PurchaseHistoryResponseListener(Action<IList<PurchaseHistoryRecord>> purchasesReceived, Action<BillingResponseCode> onError)
        {
            _purchasesReceived = purchasesReceived;
            _onError = onError;
        }

        public void OnPurchaseHistoryResponse(BillingResult billingResult, IList<PurchaseHistoryRecord> purchases)
        {
            if (billingResult.ResponseCode != BillingResponseCode.Ok)
            {
                _onError?.Invoke(billingResult.ResponseCode);
                return;
            }

            // History records are forwarded unchanged on Ok.
            _purchasesReceived?.Invoke(purchases);
        }
    }

    /// <summary>
    /// Same pattern for acknowledging a purchase: success runs the success action, any other code
    /// the error action.
    /// </summary>
    public class AcknowledgePurchaseResponseListener : Java.Lang.Object, IAcknowledgePurchaseResponseListener
    {
        readonly Action _onSuccess;
        readonly Action<BillingResponseCode> _onError;

        public AcknowledgePurchaseResponseListener(Action onSuccess, Action<BillingResponseCode> onError)
        {
            _onSuccess = onSuccess;
            _onError = onError;
        }

        public void OnAcknowledgePurchaseResponse(BillingResult billingResult)
        {
            // Any code other than Ok stops here, so the success delegate runs only for a confirmed
            // acknowledgement.
            if (billingResult.ResponseCode != BillingResponseCode.Ok)
            {
                _onError?.Invoke(billingResult.ResponseCode);
                return;
            }

            _onSuccess?.Invoke();
        }
    }
}
