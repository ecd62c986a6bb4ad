/*
 * Lights the profile button with the notification's text and colour, then raises Finished with the
 * notification's id before Run returns.
 */
using System;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp.Performers
{
    /// <summary>
    /// Shows the notification's text on the profile button, green or red.
    /// </summary>
    public class ProfileNotificationPerformer : INarrativeRenderer
    {
        private readonly ProfileNotification _notification;
        private readonly ProfileButton _button;

        public event EventHandler<string> Finished;

        public ProfileNotificationPerformer(ProfileNotification notification, ProfileButton button)
        {
            _notification = notification;
            _button = button;
        }

        public void Run(bool isReplay)
        {
            // Any bubble type other than Green gives the red alert; the last argument is true on a
            // first run and false on a replay.
            _button.ShowAlert(_notification.Type == BubbleType.Green ? UserIconAlert.Green : UserIconAlert.Red, _notification.Text, !isReplay);
            Finished?.Invoke(this, _notification.Id);
        }
    }
}
