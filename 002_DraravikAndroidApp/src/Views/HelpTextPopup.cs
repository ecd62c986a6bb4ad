/*
 * Reuses the Help layout as a plain popup, filling its title and help text views with the given
 * strings at the shared text size; a width or height of 0 means the base default size.
 */
namespace Draravik.AndroidApp.Views
{
    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using Draravik.AndroidApp.Shared;

    public class HelpTextPopup : PopupBase
    {
        public HelpTextPopup(Context context, View parentView, string title, string text, int width = 0, int height = 0)
            : base(context, parentView, Resource.Layout.Help, width, height)
        {
            TextView titleTV = ContentView.FindViewById<TextView>(Resource.Id.titleLabel);
            titleTV.Text = title;
            TextView helpText = ContentView.FindViewById<TextView>(Resource.Id.helpText);
            helpText.Text = text;
            helpText.SetTextSize(Android.Util.ComplexUnitType.Px, Constants.TextSizePx);
        }
    }
}
