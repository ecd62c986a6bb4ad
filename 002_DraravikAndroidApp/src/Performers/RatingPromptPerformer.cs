/*
 * On a first run, opens this app's store page through a view intent; a replay only reports
 * completion. Finished carries the prompt's id in both cases.
 */
using System;
using Android.Content;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Asks for a rating by opening the app's page in the store.
    /// </summary>
    public class RatingPromptPerformer : INarrativeRenderer
    {
        private readonly RatingPrompt _prompt;
        private readonly GameFlowActivity _activity;

        public event EventHandler<string> Finished;

        public RatingPromptPerformer(RatingPrompt prompt, GameFlowActivity activity)
        {
            _prompt = prompt;
            _activity = activity;
        }

        public void Run(bool isReplay)
        {
            if (!isReplay)
                _activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + _activity.PackageName)));

            Finished?.Invoke(this, _prompt.Id);
        }
    }
}
