/*
 * Clears the profile button when a ClearProfileNotification step runs, then reports the step's Id
 * through Finished straight away.
 */
using System;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp.Performers
{
    public class ClearProfileNotificationPerformer : INarrativeRenderer
    {
        private readonly ClearProfileNotification _clear;
        private readonly ProfileButton _button;

        public event EventHandler<string> Finished;

        public ClearProfileNotificationPerformer(ClearProfileNotification clear, ProfileButton button)
        {
            _clear = clear;
            _button = button;
        }

        public void Run(bool isReplay)
        {
            // The flag passed is true on a live run and false on a replay.
            _button.Clear(!isReplay);
            Finished?.Invoke(this, _clear.Id);
        }
    }
}
