/*
 * Shared layout, timing and identifier values for the Android app. Sizes given in dp are converted
 * to pixels once, when the type is initialised. BoxIndent is computed from the screen width on
 * first use and then cached. The two text sizes are recomputed on every read from resources and
 * the user's text-size setting.
 */
using System;
using Android.App;

namespace Draravik.AndroidApp.Shared
{
    public class Constants
    {
        private static int? _boxIndent = null;
        public static int BoxIndent
        {
            get
            {
                // 9.2% of the screen width, rounded: a 1080 px wide screen gives 99.36, so 99.
                // Later width changes are not picked up.
                return _boxIndent ?? (_boxIndent = (int)Math.Round(ScreenUtil.WidthPixels * 0.092f)).Value;
            }
        }

        public static float TextSizePx
        {
            get
            {
                // The user's text size shifts the base dimension by steps of userTextMorph,
                // centred on 3: size 3 gives the base size, size 5 adds two steps, size 1 removes
                // two.
                return Application.Context.Resources.GetDimension(Resource.Dimension.textSize) +
                    (((Global)Application.Context).UserSettings.TextSize - 3) * Application.Context.Resources.GetFloat(Resource.Dimension.userTextMorph);
            }
        }

        public static float BubbleSizePx
        {
            get
            {
                // Same scaling as TextSizePx, applied to the bubble dimension.
                return Application.Context.Resources.GetDimension(Resource.Dimension.bubbleSize) +
                    (((Global)Application.Context).UserSettings.TextSize - 3) * Application.Context.Resources.GetFloat(Resource.Dimension.userTextMorph);
            }
        }

        public static string NotificationChannelId = "seraniahints";
        public static int NotificationScheduleId = 40220;

        public static string StoryName = "draravik-1";

        public static string BasePackageKey = "base";

        public static string FullPackageKey = "full";

        public static string FullPackageProductId = "com.syrafen.draravik.fullcontent";

        // Sizes
        public static int Margin = ScreenUtil.DpToPx(16); // Left & right screen margin

        public static int BoxSpacing = ScreenUtil.DpToPx(14); // Vertical Spacing between boxes

        public static int BoxPadding = ScreenUtil.DpToPx(9); // Padding inside boxes

        public static int BoxPaddingExtra = ScreenUtil.DpToPx(8); // Extra Padding for bubble text

        public static int ImageMargin = ScreenUtil.DpToPx(8); // Margins around images

        public static float BoxShadowElevation = ScreenUtil.DpToPx(5);

        /// <summary>
        /// A plain number, not converted from dp like the sizes above.
        /// </summary>
        public static int TextImageSpacing = 5;

        public static float BoxAlpha = 0.9f;

        public static int PauseButtonHeight = ScreenUtil.DpToPx(37);

        public static int ChoiceButtonSpacing = ScreenUtil.DpToPx(8);

        /// <summary>
        /// Text pause and delay timings in milliseconds.
        /// </summary>
        public static int DefaultTextPauseMs = 600;
        public static int DefaultTextPausePerWordMs = 50;
        public static int DefaultTextLetterDelay = 12;

        public static int PopupPadding = 22;
    }
}
