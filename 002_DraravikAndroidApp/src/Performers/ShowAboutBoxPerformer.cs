/*
 * On a first run, builds an about popup over the main layout and shows it. Finished fires with the
 * prompt's id either way, right after Show returns.
 */
using System;
using Android.Views;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp.Performers
{
    public class ShowAboutBoxPerformer : INarrativeRenderer
    {
        private readonly ShowAboutBox _prompt;
        private readonly GameFlowActivity _activity;

        public event EventHandler<string> Finished;

        public ShowAboutBoxPerformer(ShowAboutBox prompt, GameFlowActivity activity)
        {
            _prompt = prompt;
            _activity = activity;
        }

        public void Run(bool isReplay)
        {
            if (!isReplay)
            {
                // The new popup replaces whatever the activity's AboutPopup held and is anchored
                // to the view with id mainLayout.
                _activity.AboutPopup = new AboutPopup(_activity, _activity.FindViewById<View>(Resource.Id.mainLayout));
                _activity.AboutPopup.Show();
            }

            Finished?.Invoke(this, _prompt.Id);
        }
    }
}
