/*
 * Offers the full package by showing a purchase popup over the main layout. The popup appears only
 * on a first run and only when storage has no purchase of the full package product id. Finished is
 * raised in every case, so completion never waits for a purchase.
 */
using System;
using Android.App;
using Android.Views;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Offers the full story, unless it is already bought; the story goes on behind the popup.
    /// </summary>
    public class ShowContentPurchasingPerformer : INarrativeRenderer
    {
        private readonly ShowContentPurchasing _prompt;
        private readonly GameFlowActivity _activity;

        public event EventHandler<string> Finished;

        public ShowContentPurchasingPerformer(ShowContentPurchasing prompt, GameFlowActivity activity)
        {
            _prompt = prompt;
            _activity = activity;
        }

        public void Run(bool isReplay)
        {
            // The replay test comes first and short-circuits, so on replay the purchase storage is
            // never read. Application.Context must be the app's Global class, or the cast throws.
            if (!isReplay && !((Global)Application.Context).Storage.HasPurchasedContent(Constants.FullPackageProductId))
            {
                // The activity goes in twice, once as the popup's context and once as its third
                // argument; the popup is stored in BuyPopup, replacing any earlier one.
                _activity.BuyPopup = new BuyFullPopup(_activity, _activity.FindViewById<View>(Resource.Id.mainLayout), _activity);
                _activity.BuyPopup.Show();
            }

            Finished?.Invoke(this, _prompt.Id);
        }
    }
}
