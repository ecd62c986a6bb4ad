/*
 * Shows a progress popup while the shared content manager makes sure the story's content packages
 * are on the device, then tells the user if that failed. EnsureContent builds a popup holding a
 * progress bar and shows it. It then awaits the core ContentManager, whose progress callback moves
 * the bar and swaps the status text. Afterwards it closes the popup and, on a false result, logs
 * an analytics event and opens an error popup. Every view change is posted through
 * activity.RunOnUiThread, so it reaches the UI thread whichever thread the callback or the code
 * after the await runs on.
 */
using Android.App;
using Android.Content;
using Android.Views;
using EvsaVex.Core.Mobile;
using Microsoft.AppCenter.Analytics;
using Draravik.AndroidApp.Views;
using System;
using System.Threading.Tasks;
using static AndroidX.ConstraintLayout.Widget.ConstraintLayout;

namespace Draravik.AndroidApp.Shared
{
    public static class ContentFetchManager
    {
        public static async Task<bool> EnsureContent(Activity activity, Context context, ViewGroup parentView, bool includeFull, bool allowMajorUpdate)
        {
            // The popup takes 90% of each screen dimension, using integer division; a 1080 px wide
            // screen gives 1080 - 1080/10 = 972 px.
            var downloadView = new PopupBox(context, parentView, ScreenUtil.WidthPixels - ScreenUtil.WidthPixels / 10, ScreenUtil.HeightPixels - ScreenUtil.HeightPixels / 10);
            downloadView.Title = Lang.DownloadingContent;
            var bar = new ValueBar(context);
            // The 0–100 range matches progress * 100 in the callback below; the bar shows 1 until
            // the first progress report arrives.
            bar.Max = 100;
            bar.Current = 1;
            // A width of 0 together with left and right constraints to the popup layout makes the
            // bar stretch across it, placed below the popup's text view; the height is set to 20
            // dp further down.
            var layoutParams = new LayoutParams(0, 0);
            layoutParams.TopToBottom = downloadView.TextView.Id;
            layoutParams.LeftToLeft = downloadView.Layout.Id;
            layoutParams.RightToRight = downloadView.Layout.Id;
            layoutParams.SetMargins(Constants.Margin, Constants.Margin, Constants.Margin, Constants.Margin);
            layoutParams.Height = ScreenUtil.DpToPx(20);
            bar.LayoutParameters = layoutParams;
            downloadView.Layout.AddView(bar);

            activity.RunOnUiThread(() =>
            {
                downloadView.Show();
            });

            var device = new DeviceHelperAndroid();
            // The request names the story, the user's chosen language, the device channel and a
            // scale string ("2x" from DeviceHelperAndroid.Scale). It asks for the base package
            // only, or base plus full when includeFull is set.
            var result = await new EvsaVex.Core.Mobile.ContentManager(device).EnsureContent(Constants.StoryName, ((Global)context.ApplicationContext).UserSettings.Language, device.Channel, $"{device.Scale}x", allowMajorUpdate, new ProgressCallback((progress, type) =>
            {
                activity.RunOnUiThread(() =>
                {
                    // Progress is scaled by 100 into the bar's range, so 0.35 shows as 35.
                    bar.Current = (float)progress * 100;

                    // Only these three progress types change the text; any other type leaves the
                    // previous text in place.
                    if (type == ProgressType.PreparingContent)
                    {
                        downloadView.TextView.Text = Lang.PreparingContent;
                    }
                    if (type == ProgressType.UpdatingContent)
                    {
                        downloadView.TextView.Text = Lang.UpdatingContent;
                    }
                    if (type == ProgressType.DownloadingExtraContent)
                    {
                        downloadView.TextView.Text = Lang.FetchingContent;
                    }                    
                });
            }), includeFull ? new[] 
                {
                    Constants.BasePackageKey,
                    Constants.FullPackageKey
                } : new[]
                {
                    Constants.BasePackageKey
                });

            // The popup is closed on success and on failure, before any error popup is shown.
            activity.RunOnUiThread(() =>
            {
                downloadView.Close();
            });

            if (!result)
            {
                Analytics.TrackEvent("Download error");
                activity.RunOnUiThread(() =>
                {
                    DisplayError(context, parentView);
                });
            }

            // The caller gets the content manager's result unchanged, so it can decide whether to
            // continue.
            return result;
        }

        private static void DisplayError(Context context, ViewGroup parentView)
        {
            // The error popup fills the screen minus one margin on each side.
            var errorView = new PopupBox(context, parentView, ScreenUtil.WidthPixels - Constants.Margin * 2, ScreenUtil.HeightPixels - Constants.Margin * 2);
            errorView.Title = Lang.ErrorDownloading;
            // Literal backslash-n pairs in the localized text become real line breaks.
            errorView.Text = Lang.ErrorDownloadingText.Replace("\\n", System.Environment.NewLine);
            errorView.SetOk(() =>
            {
                errorView.Close();
            });
            errorView.Show();
        }
    }
}
