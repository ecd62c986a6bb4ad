/*
 * Wraps the Google Play BillingClient. It turns the client's callbacks into C# events and holds
 * requests back until the client is connected. Each public Begin or Finish method runs at once
 * when the client is ready. Otherwise it queues a success action and an error action and calls
 * Connect unless a connection is already pending; a successful connection runs the queued actions
 * once and clears both lists. Purchases arrive either through the purchase listener or through a
 * purchase query. Unacknowledged purchased items pass InAppBillingSecurity.VerifyPurchase before
 * TransactionPurchased is raised, and acknowledging them through FinishProductPurchase is left to
 * the caller. Every BillingError is also logged to App Center.
 */
using EssentialsXamarin = Xamarin.Essentials;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Draravik.AndroidApp.Shared
{
    public class InAppPurchaseManager
    {
        BillingClient _billingClient;
        IPurchasesUpdatedListener _purchaseListener;
        IBillingClientStateListener _clientStateListener;
        /// <summary>
        /// True from Connect until the connection succeeds or fails, so no second StartConnection
        /// begins while one is pending.
        /// </summary>
        bool _connecting = false;
        /// <summary>
        /// Actions waiting for the connection; they are run and cleared once it succeeds.
        /// </summary>
        List<Action> ConnectedToBillingCallbacks = new List<Action>();
        /// <summary>
        /// Matching failure actions; they are run and cleared when setup fails or the service
        /// disconnects.
        /// </summary>
        List<Action<BillingResponseCode>> ErrorConnectingToBillingCallbacks = new List<Action<BillingResponseCode>>();
        private readonly string _pub;

		public event EventHandler<BillingResponseCode> BillingError;
		public event EventHandler<BillingResponseCode> ProductDetailRetrievalError;
        public event EventHandler<BillingResponseCode> PurchasesCheckError;
		public event EventHandler<List<Purchase>> PurchaseResultsAvailable;
		public event EventHandler<IList<SkuDetails>> ProductDetailsAvailable;
		public event EventHandler<Purchase> TransactionPending;
		public event EventHandler<Purchase> TransactionPurchased;
		public event EventHandler<Purchase> TransactionRestored;
		public event EventHandler TransactionCancelled;
		public event EventHandler TransactionAlreadyOwned;

        public InAppPurchaseManager(Context context)
        {
            // Produced by InAppBillingSecurity.TransformString and used only as the first argument
            // to VerifyPurchase.
            _pub = InAppBillingSecurity.TransformString("CGGLGdO@Lie\u007FfegI7y>LO_KHOOAMO_6OCGGLMiEMO_KO{X`Y>Hde}:a\u007FDY>;C]!?!7_BkF79ywimVYx9_W<iBF\u007FOt~~Ewib\\OWy8_=\u007FZG<~oD=Lj]CikwTKOk=X\\Vt[gGlgX`L>B~Oet^`@Fl6a6olfi_%VY?=vK}6:]6~|jm<;Vj\\D~W^fXobg?!{;MZZ?hDdKG:Boh@VcIGCx{_>fTlleJkY[E;||i?axz]7W;]GGdDeOw:dzjg7[BF`W<8EkXi^7Af!\\ZlH;T{de|Y<:V{a8]?L?}Jec{;kIC\\kY:x[W?!kYhTf6_\\:EZ6dYYXd;\u007Fkx<6E\\v%LE%CbovCy6oTeLT@gj|vkw\u007F]Tjok`{V9tTC>^`gbeT7W??KC:}dA%{L!H_GJO_OL", 14);
            _purchaseListener = new PurchaseUpdatedListener((billingResult, purchases) =>
            {
                // On Ok, each purchase is handled by state. A purchased, unacknowledged one is
                // verified: it raises TransactionPurchased if it passes, or BillingError with
                // Error if not. A pending one raises TransactionPending. Already acknowledged
                // purchases raise nothing here.
                if (billingResult.ResponseCode == BillingResponseCode.Ok && purchases != null)
                {
                    foreach (var purchase in purchases)
                    {
                        if (purchase.PurchaseState == PurchaseState.Purchased && !purchase.IsAcknowledged)
                        {
                            if (InAppBillingSecurity.VerifyPurchase(_pub, purchase.OriginalJson, purchase.Signature))
                            {
                                TransactionPurchased?.Invoke(this, purchase);
                            }
                            else
							{
                                BillingError?.Invoke(this, BillingResponseCode.Error);

                            }
                        }

                        if (purchase.PurchaseState == PurchaseState.Pending)
                        {
                            TransactionPending?.Invoke(this, purchase);
                        }
                    }
                }
                else if (billingResult.ResponseCode == BillingResponseCode.UserCanceled)
                {
                    TransactionCancelled?.Invoke(this, new EventArgs());
                }
                else if (billingResult.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
                {
                    TransactionAlreadyOwned?.Invoke(this, new EventArgs());
                }
                else
                {
                    BillingError?.Invoke(this, billingResult.ResponseCode);
                }
            });

            // Pending purchases are enabled on the client; the listener and the purchase query
            // report them through TransactionPending.
            _billingClient = BillingClient.NewBuilder(context).SetListener(_purchaseListener).EnablePendingPurchases().Build();

            // Every BillingError, from any path, is also logged as an analytics event by this
            // handler.
            BillingError += InAppPurchaseManager_BillingError;
        }

        private void InAppPurchaseManager_BillingError(object sender, BillingResponseCode e)
        {
            Analytics.TrackEvent("Payment transaction failed", new Dictionary<string, string>
            {
                { "ErrorCode", e.ToString() }
            });
        }

        public void Connect()
        {
            _connecting = true;

            _clientStateListener = new BillingClientStateListener(() =>
            {
                _connecting = false;
                // A copy is iterated so the lists can change while the actions run.
                foreach (var action in ConnectedToBillingCallbacks.ToArray())
                {
                    action();
                }
                // After a successful connection the failure actions for the same requests no
                // longer apply, so they are dropped too.
                ConnectedToBillingCallbacks.Clear();
                ErrorConnectingToBillingCallbacks.Clear();
            }, code =>
            {
                // On failure only the failure list is cleared. Queued success actions stay and run
                // after a later successful connection. A disconnect after setup also arrives here.
                _connecting = false;
                foreach (var action in ErrorConnectingToBillingCallbacks.ToArray())
                {
                    action(code);
                }
                ErrorConnectingToBillingCallbacks.Clear();
            });

            _billingClient.StartConnection(_clientStateListener);
        }

        public void BeginProductDetailQuery(string[] productIds)
        {
            if (_billingClient.IsReady)
            {
                InnerProductDetailQuery(productIds);
            }
            else
            {
                ConnectedToBillingCallbacks.Add(() =>
                {
                    InnerProductDetailQuery(productIds);
                });
                // A failed connection is reported to detail queries as
                // ProductDetailRetrievalError.
                ErrorConnectingToBillingCallbacks.Add(code => { ProductDetailRetrievalError?.Invoke(this, code); });
                if (!_connecting)
                    Connect();
            }
        }

        void InnerProductDetailQuery(string[] productIds)
        {
            var productIdList = new List<string>(productIds);

            var querySkuDetailsParamsBuilder = SkuDetailsParams.NewBuilder();
            querySkuDetailsParamsBuilder.SetSkusList(productIdList);

            // The ids are queried as one-time in-app products.
            querySkuDetailsParamsBuilder.SetType(BillingClient.SkuType.Inapp);

            _billingClient.QuerySkuDetails(querySkuDetailsParamsBuilder.Build(), new SkuDetailsResponseListener(
                details => ProductDetailsAvailable?.Invoke(this, details),
                code => ProductDetailRetrievalError?.Invoke(this, code)));
        }

        public void BeginProductPurchase(Activity activity, SkuDetails skuDetails)
        {
            if (_billingClient.IsReady)
            {
                InnerProductPurchase(activity, skuDetails);
            }
            else
            {
                ConnectedToBillingCallbacks.Add(() =>
                {
                    InnerProductPurchase(activity, skuDetails);
                });
                // A failed connection for a purchase is reported as BillingError.
                ErrorConnectingToBillingCallbacks.Add(code => { BillingError?.Invoke(this, code); });
                if (!_connecting)
                    Connect();
            }
        }

        void InnerProductPurchase(Activity activity, SkuDetails skuDetails)
        {
            var flowParams = BillingFlowParams.NewBuilder().SetSkuDetails(skuDetails).Build();

            // This result only tells whether the purchase flow started; its outcome arrives later
            // through the purchase listener set up in the constructor.
            var result = _billingClient.LaunchBillingFlow(activity, flowParams);

            if (result.ResponseCode != BillingResponseCode.Ok)
            {
                BillingError?.Invoke(this, result.ResponseCode);
            }
        }

        public void BeginCheckForPurchases(bool includeRestores)
        {
            if (_billingClient.IsReady)
            {
                InnerCheckForPurchase(includeRestores);
            }
            else
            {
                ConnectedToBillingCallbacks.Add(() =>
                {
                    InnerCheckForPurchase(includeRestores);
                });
                // A failed connection for a purchase check is reported as PurchasesCheckError.
                ErrorConnectingToBillingCallbacks.Add(code => { PurchasesCheckError?.Invoke(this, code); });
                if (!_connecting)
                    Connect();
            }
        }

        void InnerCheckForPurchase(bool includeRestores)
        {
            var purchasesResult = _billingClient.QueryPurchases(BillingClient.SkuType.Inapp);

            // A null purchase list is reported as an empty list through PurchaseResultsAvailable.
            if (purchasesResult.PurchasesList != null)
            {
                // A non-Ok code raises PurchasesCheckError, and the returned list is still
                // processed.
                if (purchasesResult.BillingResult.ResponseCode != BillingResponseCode.Ok)
                {
                    PurchasesCheckError?.Invoke(this, purchasesResult.BillingResult.ResponseCode);
                }
                // Events are raised in this order: pending purchases, then acknowledged ones as
                // restores (only when includeRestores is set), then verified new purchases, and
                // finally the whole list.
                foreach (var purchase in purchasesResult.PurchasesList.Where(x => x.PurchaseState == PurchaseState.Pending))
                {
                    TransactionPending?.Invoke(this, purchase);
                }

                if (includeRestores)
                {
                    foreach (var purchase in purchasesResult.PurchasesList.Where(x => x.PurchaseState == PurchaseState.Purchased && x.IsAcknowledged))
                    {
                        TransactionRestored?.Invoke(this, purchase);
                    }
                }

                foreach (var purchase in purchasesResult.PurchasesList.Where(x => x.PurchaseState == PurchaseState.Purchased && !x.IsAcknowledged))
                {
                    if (InAppBillingSecurity.VerifyPurchase(_pub, purchase.OriginalJson, purchase.Signature))
                    {
                        TransactionPurchased?.Invoke(this, purchase);
                    }
                    else
                    {
                        // Here a failed verification is reported as ItemNotOwned, whereas the
                        // purchase listener reports Error.
                        BillingError?.Invoke(this, BillingResponseCode.ItemNotOwned);
                    }
                }

                PurchaseResultsAvailable?.Invoke(this, purchasesResult.PurchasesList.ToList());
            }
            else
            {
                PurchaseResultsAvailable?.Invoke(this, new List<Purchase>());
            }
        }

        public void FinishProductPurchase(string purchaseToken)
        {
            if (_billingClient.IsReady)
            {
                InnerFinishProductPurchase(purchaseToken);
            }
            else
            {
                ConnectedToBillingCallbacks.Add(() =>
                {
                    InnerFinishProductPurchase(purchaseToken);
                });
                ErrorConnectingToBillingCallbacks.Add(code =>
                {
                    // A failed connection for an acknowledgement is reported as BillingError.
                    BillingError?.Invoke(this, code);
                });
                if (!_connecting)
                    Connect();
            }
        }

        Task _testTask;

        /// <summary>
        /// After 3 seconds on a thread-pool thread, TransactionPurchased is raised with a null
        /// purchase and no billing call is made, so its handlers receive null in this case.
        /// </summary>
        public void TestProductPurchase()
        {
            _testTask = Task.Run(async () =>
            {
                await Task.Delay(3000);
                TransactionPurchased?.Invoke(this, null);

            });
        }

        void InnerFinishProductPurchase(string purchaseToken)
        {
            // Acknowledges the purchase by its token. Success needs no action, and only a failure
            // code raises BillingError.
            var acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchaseToken).Build();
            _billingClient.AcknowledgePurchase(acknowledgePurchaseParams, new AcknowledgePurchaseResponseListener(
                () =>
                {
                }, code =>
                {
                    BillingError?.Invoke(this, code);
                }));
        }
    }
}
