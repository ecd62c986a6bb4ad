/*
 * Drives the app's purchase screens through text commands and checks the screen text each command
 * returns. Each test starts its own app instance. The two tests that change the shared static
 * BillingClient state, its StorePurchases list and its ServiceAvailable flag, put it back in a
 * finally block. Later tests therefore see an empty store with billing available.
 */
using System.IO;
using Android.BillingClient.Api;
using Xunit;

namespace DraravikAndroidApp.Tests
{
    /// <summary>
    /// Buying the full story: the store never takes a payment here, and the purchase check stays in
    /// force.
    /// </summary>
    public class BillingTests
    {
        [Fact]
        public void BuyingShowsThePriceThenEndsCancelledAndUnlocksNothing()
        {
            var phone = AppHost.Start();

            // Tapping the menu's buy button opens the purchase popup, and the three asserted
            // buttons are its offer, with the price formatted as shown.
            var screen = phone.Command("tap buyButton");
            Assert.Contains("AppCompatButton \"Buy for 29,00 kr.\"", screen);
            Assert.Contains("AppCompatButton \"Restore purchase\"", screen);
            Assert.Contains("AppCompatButton \"No thanks\"", screen);
            // The store's purchase flow is shown and ends cancelled, so the processing popup must
            // close, leave no popup open and show no thank-you text.
            screen = phone.Command("tap Buy for 29,00 kr.");
            Assert.Contains("> billing: purchase flow shown, cancelled", screen);
            Assert.Contains("> popup closed: GenericPopup \"Processing payment | Please wait while the payment is processed.", screen);
            Assert.DoesNotContain("== popup", screen);
            Assert.DoesNotContain("Thank you!", screen);
        }

        [Fact]
        public void RestoreFindsNothing()
        {
            var phone = AppHost.Start();
            phone.Command("tap buyButton");

            var screen = phone.Command("tap Restore purchase");
            Assert.Contains("> popup closed: GenericPopup \"Restoring purchases", screen);
            Assert.Contains("No earlier purchases were found.", screen);
        }

        [Fact]
        public void NoThanksAndCloseCloseThePopup()
        {
            var phone = AppHost.Start();
            phone.Command("tap buyButton");
            Assert.DoesNotContain("== popup", phone.Command("tap No thanks"));
            phone.Command("tap buyButton");
            Assert.DoesNotContain("== popup", phone.Command("tap closeButton"));
        }

        [Fact]
        public void PurchaseWithoutTheStoresSignatureIsRefused()
        {
            var data = AppHost.NewDataFolder();
            // The list is shared static state and is changed only under its lock. The seeded
            // purchase carries the full-content product id and a signature that the purchase check
            // turns down.
            lock (BillingClient.StorePurchases)
                BillingClient.StorePurchases.Add(new Purchase { PurchaseState = PurchaseState.Purchased, PurchaseToken = "token-1", OriginalJson = "{\"productId\":\"com.syrafen.draravik.fullcontent\"}", Signature = "c2lnbmF0dXJl" });
            try
            {
                // Startup alone handles the pending purchase: it is logged as not owned, is never
                // acknowledged and leaves no packs.json in the documents folder.
                var screen = AppHost.Start(data).Screen();
                Assert.Contains("> analytics: Payment transaction failed ErrorCode=ItemNotOwned", screen);
                Assert.DoesNotContain("billing: acknowledge", screen);
                Assert.False(File.Exists(Path.Combine(AppHost.Documents(data), "packs.json")));
            }
            finally
            {
                lock (BillingClient.StorePurchases)
                    BillingClient.StorePurchases.Clear();
            }
        }

        [Fact]
        public void WithoutBillingPurchasesAreDisabled()
        {
            // The static flag must be reset in finally, or every later test would run without
            // billing.
            BillingClient.ServiceAvailable = false;
            try
            {
                var screen = AppHost.Start().Command("tap buyButton");
                Assert.Contains("\"Purchases are not available on this device.\"", screen);
            }
            finally
            {
                BillingClient.ServiceAvailable = true;
            }
        }
    }
}
