using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Draravik.AndroidApp.Shared
{
    /// <summary>
    /// Hint reminders: an alarm per reminder that opens the game. A reminder is known by its
    /// title and text, so cancelling with the same two finds the one that was scheduled.
    /// </summary>
    public static class NotificationUtil
    {
        public static void CreateNotificationChannel(Context ctx, string channelId, string name, string description)
        {
            // Channels only exist from Android 8.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var channel = new NotificationChannel(channelId, name, NotificationImportance.Default) { Description = description };
            ((NotificationManager)ctx.GetSystemService(Context.NotificationService)).CreateNotificationChannel(channel);
        }

        public static void ScheduleNotification(Context ctx, string title, string text, int delaySeconds)
        {
            var alarmManager = (AlarmManager)ctx.GetSystemService(Context.AlarmService);
            var triggerAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + delaySeconds * 1000L;
            alarmManager.Set(AlarmType.Rtc, triggerAt, CreatePendingIntent(ctx, title, text));
        }

        public static void CancelNotifications(Context ctx, string title, string text)
        {
            ((AlarmManager)ctx.GetSystemService(Context.AlarmService)).Cancel(CreatePendingIntent(ctx, title, text));
        }

        /// <summary>
        /// The title and text go into the intent's data, which makes each reminder a pending
        /// intent of its own.
        /// </summary>
        private static PendingIntent CreatePendingIntent(Context ctx, string title, string text)
        {
            var intent = new Intent(ctx, typeof(MainActivity))
                .SetData(Android.Net.Uri.Parse("draravik://hint/" + Android.Net.Uri.Encode(title) + "/" + Android.Net.Uri.Encode(text)));
            return PendingIntent.GetActivity(ctx, Constants.NotificationScheduleId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }
    }
}
