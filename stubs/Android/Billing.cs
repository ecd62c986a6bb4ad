// Stand-in for Play Billing (Android.BillingClient.Api): only the members the app calls. It
// connects, answers product details from billing-catalogue.json and answers unpaid: a purchase
// flow ends cancelled and a purchase query finds nothing. Only a test's own call adds a purchase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;

// Only a test's own call adds a purchase to the store or takes the billing service away.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DraravikAndroidApp.Tests")]

namespace Android.BillingClient.Api
{
    /// <summary>
    /// Builders fill the params objects that BillingClient reads, and BillingClient answers through
    /// its listeners on the main looper after a fixed delay rather than at once. The purchase list
    /// and service switch are static, so every client built shares one store.
    /// </summary>
    public enum BillingResponseCode
    {
        ServiceDisconnected = -1,
        FeatureNotSupported = -2,
        Ok = 0,
        UserCanceled = 1,
        BillingUnavailable = 3,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8
    }

    public enum PurchaseState
    {
        Purchased = 1,
        Pending = 2
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code)
        {
            ResponseCode = code;
        }

        public BillingResponseCode ResponseCode { get; }
    }

    public class SkuDetails : Java.Lang.Object
    {
        public string Price { get; internal set; }
    }

    public class Purchase : Java.Lang.Object
    {
        public PurchaseState PurchaseState { get; internal set; }
        public bool IsAcknowledged { get; internal set; }
        public string OriginalJson { get; internal set; }
        public string Signature { get; internal set; }
        public string PurchaseToken { get; internal set; }

        public class PurchasesResult : Java.Lang.Object
        {
            public IList<Purchase> PurchasesList { get; internal set; }
            public BillingResult BillingResult { get; internal set; }
        }
    }

    public class PurchaseHistoryRecord : Java.Lang.Object
    {
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases);
    }

    public interface IBillingClientStateListener
    {
        void OnBillingServiceDisconnected();
        void OnBillingSetupFinished(BillingResult billingResult);
    }

    public interface ISkuDetailsResponseListener
    {
        void OnSkuDetailsResponse(BillingResult billingResult, IList<SkuDetails> skuDetails);
    }

    public interface IPurchaseHistoryResponseListener
    {
        void OnPurchaseHistoryResponse(BillingResult billingResult, IList<PurchaseHistoryRecord> purchaseHistoryRecordList);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult billingResult);
    }

    public class SkuDetailsParams : Java.Lang.Object
    {
        internal IList<string> Skus { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            private readonly SkuDetailsParams _params = new SkuDetailsParams();

            public Builder SetSkusList(IList<string> skus)
            {
                _params.Skus = skus;
                return this;
            }

            /// <summary>
            /// The type is ignored here; in Play Billing it chooses whether in-app or subscription
            /// products are queried.
            /// </summary>
            public Builder SetType(string type) => this;

            public SkuDetailsParams Build() => _params;
        }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The chosen product is dropped, so the flow sells nothing; in Play Billing it names
            /// what the flow sells.
            /// </summary>
            public Builder SetSkuDetails(SkuDetails skuDetails) => this;

            public BillingFlowParams Build() => new BillingFlowParams();
        }
    }

    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string PurchaseToken { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            private readonly AcknowledgePurchaseParams _params = new AcknowledgePurchaseParams();

            public Builder SetPurchaseToken(string purchaseToken)
            {
                _params.PurchaseToken = purchaseToken;
                return this;
            }

            public AcknowledgePurchaseParams Build() => _params;
        }
    }

    public class BillingClient : Java.Lang.Object
    {
        /// <summary>
        /// Purchases the store holds for this user; only a test adds to it.
        /// </summary>
        internal static readonly List<Purchase> StorePurchases = new List<Purchase>();

        /// <summary>
        /// False makes the connection fail as on a device without Play.
        /// </summary>
        internal static bool ServiceAvailable = true;

        private IPurchasesUpdatedListener _listener;

        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener listener)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                IsReady = ServiceAvailable;
                listener.OnBillingSetupFinished(new BillingResult(ServiceAvailable ? BillingResponseCode.Ok : BillingResponseCode.BillingUnavailable));
            }, 50);
        }

        public void QuerySkuDetails(SkuDetailsParams @params, ISkuDetailsResponseListener listener)
        {
            var catalogue = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "billing-catalogue.json")));
            var details = catalogue.RootElement.EnumerateArray()
                .Where(p => @params.Skus.Contains(p.GetProperty("sku").GetString()))
                .Select(p => new SkuDetails { Price = p.GetProperty("price").GetString() })
                .ToList<SkuDetails>();
            Looper.MainLooper.Enqueue(() => listener.OnSkuDetailsResponse(new BillingResult(BillingResponseCode.Ok), details), 50);
        }

        /// <summary>
        /// The flow opens and the user leaves it without paying.
        /// </summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            Device.Log("billing: purchase flow shown, cancelled");
            // Every flow ends as cancelled 200 ms later with a null list, whatever was asked; Play
            // Billing instead shows its purchase screen and reports what the user did.
            Looper.MainLooper.Enqueue(() => _listener.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCanceled), null), 200);
            return new BillingResult(BillingResponseCode.Ok);
        }

        public Purchase.PurchasesResult QueryPurchases(string skuType)
        {
            lock (StorePurchases)
                return new Purchase.PurchasesResult { BillingResult = new BillingResult(BillingResponseCode.Ok), PurchasesList = StorePurchases.ToList() };
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams @params, IAcknowledgePurchaseResponseListener listener)
        {
            Purchase purchase;
            lock (StorePurchases)
                purchase = StorePurchases.FirstOrDefault(p => p.PurchaseToken == @params.PurchaseToken);
            if (purchase != null)
                purchase.IsAcknowledged = true;
            Device.Log("billing: acknowledge " + @params.PurchaseToken);
            Looper.MainLooper.Enqueue(() => listener.OnAcknowledgePurchaseResponse(new BillingResult(purchase != null ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned)), 50);
        }

        public static class SkuType
        {
            public const string Inapp = "inapp";
        }

        public class Builder : Java.Lang.Object
        {
            private IPurchasesUpdatedListener _listener;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                _listener = listener;
                return this;
            }

            /// <summary>
            /// Does nothing here, while Play Billing's builder refuses to build until pending
            /// purchases are enabled.
            /// </summary>
            public Builder EnablePendingPurchases() => this;

            public BillingClient Build() => new BillingClient { _listener = _listener };
        }
    }
}
