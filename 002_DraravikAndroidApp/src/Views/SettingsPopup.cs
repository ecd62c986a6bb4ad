/*
 * Settings popup that labels its controls with localized text, shows the current user settings and
 * writes each change straight back to Global.UserSettings. Sound and music changes are passed to
 * the audio manager at once. The settings are saved to storage only when the popup closes, and
 * then the caller's closing callback runs.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
    public class SettingsPopup : PopupBase
    {
        private readonly Action _closingCallback;

        public SettingsPopup(Context context, View parentView, Action closingCallback) : base(context, parentView, Resource.Layout.popup_settings, 0, 0)
        {
            ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.settings_title).Text = Lang.Settings;
            ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.textspeed_text).Text = Lang.TextSpeed;
            ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.textsize_text).Text = Lang.TextSize;
            ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.sound_text).Text = Lang.Sound;
            ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.music_text).Text = Lang.Music;

            // The immersive mode option is shown from Android 9 (API 28) on; on older versions the
            // label and switch are made Invisible, so they still keep their space in the layout.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.immersive_text).Text = Lang.ImmersiveMode;
            }
            else
            {
                ContentView.FindViewById<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.immersive_text).Visibility = ViewStates.Invisible;
                ContentView.FindViewById<Switch>(Resource.Id.immersive_switch).Visibility = ViewStates.Invisible;
            }


            var sound = ContentView.FindViewById<Switch>(Resource.Id.sound_switch);
            // Each control is set from the stored value before its handler is attached, so filling
            // it in does not write the value back.
            sound.Checked = Global.UserSettings.Sound;
            sound.CheckedChange += (s, e) =>
            {
                Global.UserSettings.Sound = ((Switch)s).Checked;
                // Re-applying the settings makes the sound change take effect immediately.
                Global.Audio.ApplyUserSettings(Global.UserSettings.InnerSettings);
            };
            var music = ContentView.FindViewById<Switch>(Resource.Id.music_switch);
            music.Checked = Global.UserSettings.Music;
            music.CheckedChange += (s, e) =>
            {
                Global.UserSettings.Music = ((Switch)s).Checked;
                Global.Audio.ApplyUserSettings(Global.UserSettings.InnerSettings);
            };

            var speed = ContentView.FindViewById<SeekBar>(Resource.Id.textspeed_seekbar);
            // Seek bars count from 0 while the settings count from 1: a speed of 1 is progress 0,
            // and the handler adds the 1 back.
            speed.Progress = Global.UserSettings.Speed - 1;
            speed.ProgressChanged += (s, e) =>
            {
                Global.UserSettings.Speed = e.Progress + 1;
            };

            var text = ContentView.FindViewById<SeekBar>(Resource.Id.textsize_seekbar);
            // The text size uses the same offset of one.
            text.Progress = Global.UserSettings.TextSize - 1;
            text.ProgressChanged += (s, e) =>
            {
                Global.UserSettings.TextSize = e.Progress + 1;
            };

            var immersive = ContentView.FindViewById<Switch>(Resource.Id.immersive_switch);
            immersive.Checked = Global.UserSettings.ImmersiveMode;
            immersive.CheckedChange += (s, e) =>
            {
                Global.UserSettings.ImmersiveMode = ((Switch)s).Checked;
            };

            _closingCallback = closingCallback;
        }

        protected override void Closing()
        {
            // Settings are saved once, on close, rather than on each change.
            Global.Storage.SaveUserSettings(Global.UserSettings.InnerSettings);
            _closingCallback?.Invoke();
        }
    }
}
