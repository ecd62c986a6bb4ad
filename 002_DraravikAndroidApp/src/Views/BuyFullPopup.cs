/*
 * Runs the purchase popup for the full content package, driven by events from the app-wide in-app
 * purchase manager reached through the application context. Showing either reports an existing
 * purchase or starts a purchase check; its result either surfaces pending purchases or starts a
 * product detail query, whose result builds the restore, decline and buy buttons. The restore and
 * buy clicks swap this popup for a progress popup and subscribe outcome handlers, and the outcome
 * handlers replace that progress popup with a result popup. Handlers remove their own
 * subscriptions because the manager outlives this popup, and UI work is marshalled onto the UI
 * thread through RunOnUiThread or Post.
 */
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content.Resources;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Draravik.AndroidApp.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using TypefaceStyle = Android.Graphics.TypefaceStyle;
using Math = System.Math;

namespace Draravik.AndroidApp.Views
{
    /// <summary>
    /// Builds on PopupBase with the full_dialog layout. Its buttons are created in code once store
    /// data arrives, not inflated from the layout.
    /// </summary>
    public class BuyFullPopup : PopupBase
    {
        /// <summary>
        /// Supplies RunOnUiThread to the event handlers and is the activity handed to
        /// BeginProductPurchase.
        /// </summary>
        private readonly Activity _parentActivity;
        /// <summary>
        /// Filled from the first product detail entry and read later by the buy button's click
        /// handler.
        /// </summary>
        private SkuDetails _currentSkuDetails;
        /// <summary>
        /// Top margin of the main text as inflated. DisplayText adds its offset to this value, so
        /// repeated calls do not stack offsets.
        /// </summary>
        private int _origTopMargin;

        /// <summary>
        /// Set when restore or buy is clicked. The outcome handlers dismiss it before showing their
        /// own result popup.
        /// </summary>
        public GenericPopup ProgressPopup
        {
            get;
            private set;
        }

        public BuyFullPopup(Context context, View parentview, Activity parentActivity)
            : base(context, parentview, Resource.Layout.full_dialog, 0, 0)
        {
            _parentActivity = parentActivity;
        }

        /// <summary>
        /// Sets up the static texts and then takes one of two paths: a purchase already recorded in
        /// storage, or an asynchronous check with the store.
        /// </summary>
        protected override void Showing()
        {
            var headingText = ContentView.FindViewById<AppCompatTextView>(Resource.Id.heading_text);
            var closeButton = ContentView.FindViewById<AppCompatImageButton>(Resource.Id.closeButton);
            var mainText = ContentView.FindViewById<TextView>(Resource.Id.main_text);

            headingText.Text = Lang.BuyCompleteHeading;
            closeButton.ContentDescription = Lang.Close;
            // Wrap-content height makes the measured text height follow the text, which
            // DisplayText's centring ratio depends on.
            mainText.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
            mainText.SetTextSize(ComplexUnitType.Px, Constants.TextSizePx);

            // Must be read before the first DisplayText call, because DisplayText replaces the
            // layout parameters with an already offset margin.
            _origTopMargin = (mainText.LayoutParameters as ConstraintLayout.LayoutParams).TopMargin;

            // A purchase recorded in local storage short-circuits all store traffic. The user just
            // gets a message and an OK button.
            if (((Global)Context.ApplicationContext).Storage.HasPurchasedContent(Constants.FullPackageProductId))
            {
                DisplayText(Lang.AlreadyPurchased);
                SetOkCloseButton();

                return;
            }

            // The handlers are attached before BeginCheckForPurchases so that a result raised
            // during or soon after the call is still received.
            DisplayText(Lang.FetchingStoreInfo);

            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchaseResultsAvailable += InAppPurchaseManager_InitPurchaseResultsAvailable;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchasesCheckError += InAppPurchaseManager_PurchasesCheckError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.BeginCheckForPurchases(false);
        }

        /// <summary>
        /// Runs when the initial purchase check fails. Whatever the response code, it shows the
        /// purchases-disabled text and an OK button on the UI thread.
        /// </summary>
        private void InAppPurchaseManager_PurchasesCheckError(object sender, BillingResponseCode e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchasesCheckError -= InAppPurchaseManager_PurchasesCheckError;

            _parentActivity.RunOnUiThread(() =>
            {
                DisplayText(Lang.PurchasesDisabled);
                SetOkCloseButton();
            });
        }

        /// <summary>
        /// Removes both initial-check subscriptions first, so a later check started by the restore
        /// button does not re-enter this handler.
        /// </summary>
        private void InAppPurchaseManager_InitPurchaseResultsAvailable(object sender, List<Purchase> purchases)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchaseResultsAvailable -= InAppPurchaseManager_InitPurchaseResultsAvailable;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchasesCheckError -= InAppPurchaseManager_PurchasesCheckError;

            // Pending purchases take priority over offering a new sale. For example, two pending
            // purchases produce two deferred-payment popups, and then this popup closes.
            if (purchases.Any(x => x.PurchaseState == PurchaseState.Pending))
            {
                foreach (var pending in purchases.Where(x => x.PurchaseState == PurchaseState.Pending).ToArray())
                {
                    // Reuses the transaction-pending handler. Its removal of the buy-flow
                    // subscriptions does nothing here, because removing a handler that was never
                    // added has no effect.
                    InAppPurchaseManager_TransactionPending(this, pending);
                }

                _parentActivity.RunOnUiThread(Dismiss);

                return;
            }

            ((Global)Context.ApplicationContext).InAppPurchaseManager.ProductDetailsAvailable += InAppPurchaseManager_ProductDetailsAvailable;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.ProductDetailRetrievalError += InAppPurchaseManager_ProductDetailRetrievalError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.BeginProductDetailQuery(new string[] { Constants.FullPackageProductId });
        }

        /// <summary>
        /// Maps the response code to a message. BillingUnavailable and FeatureNotSupported read as
        /// purchases disabled; every other code reads as a request error.
        /// </summary>
        private void InAppPurchaseManager_ProductDetailRetrievalError(object sender, BillingResponseCode e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.ProductDetailRetrievalError -= InAppPurchaseManager_ProductDetailRetrievalError;

            if (e == BillingResponseCode.BillingUnavailable || e == BillingResponseCode.FeatureNotSupported)
            {
                _parentActivity.RunOnUiThread(() =>
                {
                    DisplayText(Lang.PurchasesDisabled);
                });
            }
            else
            {
                _parentActivity.RunOnUiThread(() =>
                {
                    DisplayText(Lang.PurchaseRequestError);
                });
            }

            // Queued after the text update, so the OK button is added after the message is set.
            _parentActivity.RunOnUiThread(SetOkCloseButton);
        }

        /// <summary>
        /// Receives the store's details for the queried product. An empty list ends the flow with
        /// an error and an OK button, and otherwise only entry 0 is used.
        /// </summary>
        private void InAppPurchaseManager_ProductDetailsAvailable(object sender, IList<SkuDetails> prices)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.ProductDetailsAvailable -= InAppPurchaseManager_ProductDetailsAvailable;

            if (prices.Count == 0)
            {
                _parentActivity.RunOnUiThread(() =>
                {
                    DisplayText(Lang.PurchaseRequestError);
                    SetOkCloseButton();
                });

                return;
            }

            // The price is copied to a local before the Post, so the queued lambda captures a
            // plain string.
            var priceText = prices[0].Price;
            _currentSkuDetails = prices[0];

            // Builds the three buttons on the UI thread. Each width is a fraction of the screen
            // width in dp converted to pixels.
            ParentView.Post(() =>
            {
                DisplayText(Lang.BuyCompleteText);

                // Restore button, pinned to the bottom-left. Its width on a 360 dp screen is 360 /
                // 2.7 ≈ 133 dp.
                var restorePurchase = new AppCompatButton(Context);
                // Needs a real id because the price button anchors its bottom to this button's
                // top.
                restorePurchase.Id = View.GenerateViewId();
                restorePurchase.SetBackgroundResource(Resource.Drawable.custom_white_button);
                restorePurchase.Text = Lang.RestorePurchase;
                restorePurchase.Gravity = GravityFlags.Center;
                restorePurchase.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.andika), TypefaceStyle.Normal);
                restorePurchase.SetTextSize(ComplexUnitType.Px, ParentView.Resources.GetDimension(Resource.Dimension.textSizeButton));
                restorePurchase.SetTextColor(Color.Black);
                restorePurchase.Elevation = 10f;
                var restorePurchaseLayoutParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(ParentView.Resources.Configuration.ScreenWidthDp / 2.7f), 0);
                restorePurchaseLayoutParams.BottomToBottom = ContentView.Id;
                restorePurchaseLayoutParams.LeftToLeft = ContentView.Id;
                restorePurchaseLayoutParams.SetMargins(ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(19));
                restorePurchase.LayoutParameters = restorePurchaseLayoutParams;
                ContentView.FindViewById<ConstraintLayout>(Resource.Id.inner_content).AddView(restorePurchase);
                // Shows the restore progress popup, closes this one and starts a purchase check.
                // The restore-specific handlers are attached before the check begins.
                restorePurchase.Click += (object s, EventArgs e) =>
                {
                    ProgressPopup = new GenericPopup(Context, ParentView, Lang.ProcessingRestoreHeading, Lang.ProcessingRestore);
                    ProgressPopup.Show();
                    Dismiss();

                    ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchasesCheckError += InAppPurchaseManager_PurchasesCheckOnRestoreError;
                    ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchaseResultsAvailable += InAppPurchaseManager_RestorePurchaseResultsAvailable;
                    ((Global)Context.ApplicationContext).InAppPurchaseManager.BeginCheckForPurchases(true);
                };

                // Decline button, pinned to the bottom-right. It gets no generated id because no
                // other view constrains against it.
                var cancelButton = new AppCompatButton(Context);
                cancelButton.SetBackgroundResource(Resource.Drawable.custom_white_button);
                cancelButton.Text = Lang.NoThanks;
                cancelButton.Gravity = GravityFlags.Center;
                cancelButton.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.andika), TypefaceStyle.Normal);
                cancelButton.SetTextSize(ComplexUnitType.Px, ParentView.Resources.GetDimension(Resource.Dimension.textSizeButton));
                cancelButton.SetTextColor(Color.Black);
                cancelButton.Elevation = 10f;
                var cancelButtonLayoutParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(ParentView.Resources.Configuration.ScreenWidthDp / 2.7f), 0);
                cancelButtonLayoutParams.BottomToBottom = ContentView.Id;
                cancelButtonLayoutParams.RightToRight = ContentView.Id;
                cancelButtonLayoutParams.SetMargins(ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(19));
                cancelButton.LayoutParameters = cancelButtonLayoutParams;
                ContentView.FindViewById<ConstraintLayout>(Resource.Id.inner_content).AddView(cancelButton);
                cancelButton.Click += (object s, EventArgs e) =>
                {
                    Closing();
                    Dismiss();
                };

                var priceButton = new AppCompatButton(Context);
                priceButton.Id = View.GenerateViewId();
                priceButton.SetBackgroundResource(Resource.Drawable.custom_white_button);
                // Substitutes the store-formatted price for the {price} placeholder. A template
                // "Buy {price}" with price "€2.99" becomes "Buy €2.99".
                priceButton.Text = Lang.BuyFor.Replace("{price}", priceText);
                priceButton.Gravity = GravityFlags.Center;
                priceButton.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.andika), TypefaceStyle.Normal);
                priceButton.SetTextSize(ComplexUnitType.Px, ParentView.Resources.GetDimension(Resource.Dimension.textSizeButton));
                priceButton.SetTextColor(Color.Black);
                priceButton.Elevation = 10f;
                // Wider button, for example 360 / 1.7 ≈ 212 dp. It is centred by its left and
                // right constraints and sits above the restore button.
                var priceButtonLayoutParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(ParentView.Resources.Configuration.ScreenWidthDp / 1.7f), 0);
                priceButtonLayoutParams.BottomToTop = restorePurchase.Id;
                priceButtonLayoutParams.LeftToLeft = ContentView.Id;
                priceButtonLayoutParams.RightToRight = ContentView.Id;
                priceButtonLayoutParams.SetMargins(ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(19));
                priceButton.LayoutParameters = priceButtonLayoutParams;
                ContentView.FindViewById<ConstraintLayout>(Resource.Id.inner_content).AddView(priceButton);
                // Attaches four outcome handlers before launching the billing flow. Each of them
                // removes all four, so only the first outcome reported is acted on.
                priceButton.Click += (object s, EventArgs e) =>
                {
                    ProgressPopup = new GenericPopup(Context, ParentView, Lang.ProcessingPaymentHeading, Lang.ProcessingPayment);
                    ProgressPopup.Show();
                    Dismiss();

                    ((Global)Context.ApplicationContext).InAppPurchaseManager.BillingError += InAppPurchaseManager_BillingError;
                    ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionPending += InAppPurchaseManager_TransactionPending;
                    ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionCancelled += InAppPurchaseManager_TransactionCancelled;
                    ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionAlreadyOwned += InAppPurchaseManager_TransactionAlreadyOwned;
                    ((Global)Context.ApplicationContext).InAppPurchaseManager.BeginProductPurchase(_parentActivity, _currentSkuDetails);
                };
            });
        }

        /// <summary>
        /// Handles the purchase list from a restore check. It counts entries that are both
        /// Purchased and acknowledged, and shows a "none restored" popup only when that count is
        /// zero.
        /// </summary>
        private void InAppPurchaseManager_RestorePurchaseResultsAvailable(object sender, List<Purchase> e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchasesCheckError -= InAppPurchaseManager_PurchasesCheckOnRestoreError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchaseResultsAvailable -= InAppPurchaseManager_RestorePurchaseResultsAvailable;

            ParentView.Post(() =>
            {
                // Guards against a progress popup that was never created or has already closed.
                if (ProgressPopup != null && ProgressPopup.IsShowing)
                {
                    ProgressPopup.Dismiss();
                }

                if (e.Count(x => x.PurchaseState == PurchaseState.Purchased && x.IsAcknowledged) == 0)
                {
                    var noneGeneric = new GenericPopup(Context, ParentView, Lang.NoneRestoredHeading, Lang.NoneRestored);
                    noneGeneric.Show();
                }
            });
        }

        /// <summary>
        /// The store reports the product as already owned: clears the buy-flow subscriptions, then
        /// swaps the progress popup for an explanation popup.
        /// </summary>
        private void InAppPurchaseManager_TransactionAlreadyOwned(object sender, EventArgs e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.BillingError -= InAppPurchaseManager_BillingError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionPending -= InAppPurchaseManager_TransactionPending;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionCancelled -= InAppPurchaseManager_TransactionCancelled;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionAlreadyOwned -= InAppPurchaseManager_TransactionAlreadyOwned;

            ParentView.Post(() =>
            {
                if (ProgressPopup != null && ProgressPopup.IsShowing)
                {
                    ProgressPopup.Dismiss();
                }

                var failedGeneric = new GenericPopup(Context, ParentView, Lang.TransactionAlreadyOwnedHeading, Lang.TransactionAlreadyOwned);
                failedGeneric.Show();
            });
        }

        /// <summary>
        /// A cancelled transaction only closes the progress popup and shows no further message.
        /// </summary>
        private void InAppPurchaseManager_TransactionCancelled(object sender, EventArgs e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.BillingError -= InAppPurchaseManager_BillingError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionPending -= InAppPurchaseManager_TransactionPending;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionCancelled -= InAppPurchaseManager_TransactionCancelled;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionAlreadyOwned -= InAppPurchaseManager_TransactionAlreadyOwned;

            ParentView.Post(() =>
            {
                if (ProgressPopup != null && ProgressPopup.IsShowing)
                {
                    ProgressPopup.Dismiss();
                }
            });
        }

        /// <summary>
        /// Used both by the billing flow and by the initial check's pending branch. Either way it
        /// shows one deferred-payment popup per call.
        /// </summary>
        private void InAppPurchaseManager_TransactionPending(object sender, Purchase e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.BillingError -= InAppPurchaseManager_BillingError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionPending -= InAppPurchaseManager_TransactionPending;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionCancelled -= InAppPurchaseManager_TransactionCancelled;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionAlreadyOwned -= InAppPurchaseManager_TransactionAlreadyOwned;

            ParentView.Post(() =>
            {
                if (ProgressPopup != null && ProgressPopup.IsShowing)
                {
                    ProgressPopup.Dismiss();
                }

                var pendingGeneric = new GenericPopup(Context, ParentView, Lang.PaymentDeferredHeading, Lang.PaymentDeferred);
                pendingGeneric.Show();
            });
        }

        /// <summary>
        /// Any billing error code leads to the same generic payment-error popup; the code itself is
        /// not inspected.
        /// </summary>
        private void InAppPurchaseManager_BillingError(object sender, BillingResponseCode e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.BillingError -= InAppPurchaseManager_BillingError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionPending -= InAppPurchaseManager_TransactionPending;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionCancelled -= InAppPurchaseManager_TransactionCancelled;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.TransactionAlreadyOwned -= InAppPurchaseManager_TransactionAlreadyOwned;

            ParentView.Post(() =>
            {
                if (ProgressPopup != null && ProgressPopup.IsShowing)
                {
                    ProgressPopup.Dismiss();
                }

                var errorGeneric = new GenericPopup(Context, ParentView, Lang.PaymentErrorHeading, Lang.PurchaseTransactionError);
                errorGeneric.Show();
            });
        }

        /// <summary>
        /// Restore check failed: removes both restore subscriptions, so a late result cannot also
        /// show the "none restored" popup.
        /// </summary>
        private void InAppPurchaseManager_PurchasesCheckOnRestoreError(object sender, BillingResponseCode e)
        {
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchasesCheckError -= InAppPurchaseManager_PurchasesCheckOnRestoreError;
            ((Global)Context.ApplicationContext).InAppPurchaseManager.PurchaseResultsAvailable -= InAppPurchaseManager_RestorePurchaseResultsAvailable;

            ParentView.Post(() =>
            {
                if (ProgressPopup != null && ProgressPopup.IsShowing)
                {
                    ProgressPopup.Dismiss();
                }

                var errorGeneric = new GenericPopup(Context, ParentView, Lang.RestoreErrorHeading, Lang.RestoreErrorHeading);
                errorGeneric.Show();
            });
        }

        /// <summary>
        /// Sets the text and hides it until the next layout pass. Heights read after Post reflect
        /// the new text, and only then is the text shifted down and revealed.
        /// </summary>
        private void DisplayText(string text)
        {
            var mainText = ContentView.FindViewById<TextView>(Resource.Id.main_text);
            mainText.Text = text;
            mainText.Visibility = ViewStates.Invisible;

            ContentView.Post(() =>
            {
                var availableHeight = ContentView.Height - mainText.Height;

                int topMarginOffset = 0;
                // Short text is pushed down by a fraction of the free space. With content 1100 px
                // and text 220 px, the ratio 0.2 is under 0.3, so the offset is 880 / 5.5 = 160. A
                // 400 px text gives a ratio of about 0.36 and no offset. A zero content height
                // gives an infinite or NaN ratio, which fails the test and leaves the offset at 0.
                if (((float)mainText.Height / ContentView.Height) < 0.3f)
                {
                    topMarginOffset = (int)Math.Round(availableHeight / 5.5f);
                }

                // Copies the parameters and assigns them back, so the view picks up the new margin
                // on its next layout.
                var mainTextLayoutParams = new ConstraintLayout.LayoutParams(mainText.LayoutParameters as ConstraintLayout.LayoutParams);
                mainTextLayoutParams.TopMargin = _origTopMargin + topMarginOffset;
                mainText.LayoutParameters = mainTextLayoutParams;
                mainText.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Adds a centred OK button that only dismisses the popup. Its width is, for example, 360 /
        /// 2.2 ≈ 164 dp, and every call adds another button.
        /// </summary>
        private void SetOkCloseButton()
        {
            var okButton = new AppCompatButton(Context);
            okButton.Id = View.GenerateViewId();
            okButton.SetBackgroundResource(Resource.Drawable.custom_white_button);
            okButton.Text = Lang.Ok;
            okButton.Gravity = GravityFlags.Center;
            okButton.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.andika), TypefaceStyle.Normal);
            okButton.SetTextSize(ComplexUnitType.Px, ParentView.Resources.GetDimension(Resource.Dimension.textSizeButton));
            okButton.SetTextColor(Color.Black);
            okButton.Elevation = 10f;
            var okButtonLayoutParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(ParentView.Resources.Configuration.ScreenWidthDp / 2.2f), 0);
            okButtonLayoutParams.BottomToBottom = ContentView.Id;
            okButtonLayoutParams.LeftToLeft = ContentView.Id;
            okButtonLayoutParams.RightToRight = ContentView.Id;
            okButtonLayoutParams.SetMargins(ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(19));
            okButton.LayoutParameters = okButtonLayoutParams;
            ContentView.FindViewById<ConstraintLayout>(Resource.Id.inner_content).AddView(okButton);
            okButton.Click += (object s, EventArgs e) =>
            {
                Dismiss();
            };
        }
    }
}
