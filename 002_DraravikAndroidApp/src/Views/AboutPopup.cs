/*
 * Builds the about popup from its layout, setting the heading and the close button's description.
 * It fills the text view with about text in which placeholders become the app version, the content
 * version for the user's language, the OS version and the language code. The result is shown as
 * rich text.
 */
using System;
using Android.Content;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
    public class AboutPopup : PopupBase
    {
        public AboutPopup(Context context, View parentView) : base(context, parentView, Resource.Layout.about, 0, 0)
        {
            ContentView!.FindViewById<AppCompatTextView>(Resource.Id.popup_heading)!.Text = Lang.AboutGame;
            ContentView.FindViewById<AppCompatImageButton>(Resource.Id.closeButton)!.ContentDescription = Lang.Close;
            TextView tv = ContentView.FindViewById<TextView>(Resource.Id.about_tv)!;
            // A link movement method is needed for links in the spannable text to respond to taps.
            tv.MovementMethod = new LinkMovementMethod();
            tv.LinksClickable = true;
            tv.SetTextSize(Android.Util.ComplexUnitType.Px, Constants.TextSizePx);
            tv.TextAlignment = TextAlignment.Center;
            DeviceHelperAndroid dh = new DeviceHelperAndroid();
            string lang = ((Global)Context!.ApplicationContext!).UserSettings!.Language;
            string text = Lang.AboutText.Replace("{version}", dh.GetAppVersion()).Replace("{contentversion}", dh.GetContentVersion(lang)).Replace("{os}", dh.GetOsVersion()).Replace("{lang}", lang);
            tv.SetText(text.ToRichText(), TextView.BufferType.Spannable);
        }
    }
}
