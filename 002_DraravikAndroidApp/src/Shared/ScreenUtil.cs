using System;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Draravik.AndroidApp.Shared
{
    /// <summary>
    /// Screen size and unit conversions. Sizes come from the window insets once they arrive, and
    /// from the display metrics before that.
    /// </summary>
    public static class ScreenUtil
    {
        private static DisplayMetrics Metrics => Application.Context.Resources.DisplayMetrics;

        public static int SafeInsetTopPx { get; set; }

        public static int WidthDp { get; set; }

        public static int HeightDp { get; set; }

        public static int WidthPixels => WidthDp > 0 ? DpToPx(WidthDp) : Metrics.WidthPixels;

        public static int HeightPixels => HeightDp > 0 ? DpToPx(HeightDp) : Metrics.HeightPixels;

        public static int DpToPx(float dp)
        {
            return (int)Math.Round(dp * Metrics.Density);
        }

        public static int PxToDp(float px)
        {
            return (int)Math.Round(px / Metrics.Density);
        }

        /// <summary>
        /// Hides the status and navigation bars until the user swipes them in, and lets the
        /// content use the area beside a display cutout.
        /// </summary>
        public static void EnableImmersiveMode(this Window window)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;

            window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.ImmersiveSticky | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation
                | SystemUiFlags.LayoutStable | SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutHideNavigation);
        }

        public static void DisableImmersiveMode(this Window window)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.Default;

            window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Visible;
        }
    }
}
