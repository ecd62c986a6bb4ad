/*
 * Shows a two-page help popup: page 0 lists the current game's hints, with a switch that toggles
 * whether they are shown, and page 1 shows help text filled with app, content and OS version
 * details. The constructor wires everything once. The page-change handler and the two tab buttons
 * keep the title, the indicator images and the pager position in step, so they must agree that
 * index 0 is hints and index 1 is help. The hint switch writes to the in-memory user settings, and
 * Closing saves them when the base close button is pressed.
 */
namespace Draravik.AndroidApp.Views
{
    using AndroidX.AppCompat.Widget;
    using AndroidX.ConstraintLayout.Widget;
    using AndroidX.ViewPager.Widget;
    using Android.Content;
    using Android.Text.Method;
    using Android.Views;
    using Android.Views.Accessibility;
    using Android.Widget;
    using EvsaVex.Core.Mobile;
    using EvsaVex.Core.Model;
    using Draravik.AndroidApp.Shared;

    public class HelpPopup : PopupBase
    {
        public HelpPopup(Context context, View parentView)
            : base(context, parentView, Resource.Layout.Help)
        {
            var viewPager = ContentView.FindViewById<ViewPager>(Resource.Id.viewPager);
            var closeButton = ContentView.FindViewById<AppCompatImageButton>(Resource.Id.closeButton);
            closeButton.ContentDescription = Lang.Close;
            var helpTitle = ContentView.FindViewById<AppCompatTextView>(Resource.Id.titleLabel);
            helpTitle.Text = Lang.Hints;

            // The insertion order fixes the indices used below: hintsViewLayout is position 0 and
            // helpViewLayout is position 1. Reordering these calls means changing the PageSelected
            // branches and both button handlers too.
            var adapter = new CommonPagerAdapter();
            adapter.InsertViewId(Resource.Id.hintsViewLayout);
            adapter.InsertViewId(Resource.Id.helpViewLayout);
            viewPager.Adapter = adapter;
            // Any position other than 0 takes the help branch. Each branch ends with a focus event
            // on the title, so a screen reader announces the new page name.
            viewPager.PageSelected += (obj, e) => {
                if (e.Position == 0)
                {
                    helpTitle.Text = Lang.Hints;
                    ContentView.FindViewById<ImageView>(Resource.Id.helpQuestion).SetImageResource(Resource.Drawable.indicator_disabled);
                    ContentView.FindViewById<ImageView>(Resource.Id.helpInfo).SetImageResource(Resource.Drawable.indicator_enabled);
                    helpTitle.SendAccessibilityEvent(EventTypes.ViewFocused);
                }
                else
                {
                    helpTitle.Text = Lang.Help;
                    ContentView.FindViewById<ImageView>(Resource.Id.helpQuestion).SetImageResource(Resource.Drawable.indicator_enabled);
                    ContentView.FindViewById<ImageView>(Resource.Id.helpInfo).SetImageResource(Resource.Drawable.indicator_disabled);
                    helpTitle.SendAccessibilityEvent(EventTypes.ViewFocused);
                }
            };
            ContentView.FindViewById<AppCompatImageButton>(Resource.Id.hintsButton).Click += (obj, e) => {
                viewPager.CurrentItem = 0;
            };
            ContentView.FindViewById<AppCompatImageButton>(Resource.Id.helpButton).Click += (obj, e) => {
                viewPager.CurrentItem = 1;
            };

            AppCompatTextView showHintsLabel = viewPager.FindViewById<ConstraintLayout>(Resource.Id.hintsViewLayout).FindViewById<AppCompatTextView>(Resource.Id.showHintsLabel);
            showHintsLabel.Text = Lang.ShowHints;
            var showHints = viewPager.FindViewById<ConstraintLayout>(Resource.Id.hintsViewLayout).FindViewById<Switch>(Resource.Id.showHints);
            var hintsText = viewPager.FindViewById<ConstraintLayout>(Resource.Id.hintsViewLayout).FindViewById<TextView>(Resource.Id.hintsText);
            // The start state is set before the CheckedChange handler is attached, so loading the
            // saved value does not fire the handler or write the setting back.
            showHints.Checked = Global.UserSettings.ShowHints;
            showHints.CheckedChange += (s, e) =>
            {
                // Invisible rather than Gone keeps the hint text's space in the layout, so
                // toggling does not shift the page.
                hintsText.Visibility = ((Switch)s).Checked ? ViewStates.Visible : ViewStates.Invisible;
                Global.UserSettings.ShowHints = ((Switch)s).Checked;
            };
            // Mirrors the switch's start state, because the handler above only runs on later
            // changes.
            if (Global.UserSettings.ShowHints)
            {
                hintsText.Visibility = ViewStates.Visible;
            }
            else
            {
                hintsText.Visibility = ViewStates.Invisible;
            }
            // Building the text runs the game's hints command and passes the result to
            // MarkHintsAsSeen, so this happens every time the popup is constructed.
            hintsText.SetText(GetHintStrings(Global.CurrentGame).ToRichText(), TextView.BufferType.Spannable);
            // The spannable buffer plus LinkMovementMethod lets link spans in the converted text
            // respond to taps.
            hintsText.MovementMethod = new LinkMovementMethod();
            hintsText.SetTextSize(Android.Util.ComplexUnitType.Px, Constants.TextSizePx);

            TextView helpText = viewPager.FindViewById<ConstraintLayout>(Resource.Id.helpViewLayout).FindViewById<TextView>(Resource.Id.helpText);
            helpText.MovementMethod = new LinkMovementMethod();
            helpText.LinksClickable = true;
            helpText.SetTextSize(Android.Util.ComplexUnitType.Px, Constants.TextSizePx);
            var deviceUtil = new DeviceHelperAndroid();
            string appLanguage = Global.UserSettings.Language;
            // Each placeholder is replaced with literal text, and Replace leaves the string
            // unchanged when a placeholder is absent. The content version is looked up for the
            // user's current language setting.
            var helpTextStr = Lang.HelpText
                .Replace("{version}", deviceUtil.GetAppVersion())
                .Replace("{contentversion}", deviceUtil.GetContentVersion(appLanguage))
                .Replace("{os}", deviceUtil.GetOsVersion())
                .Replace("{lang}", Global.UserSettings.Language);
            helpText.SetText(helpTextStr.ToRichText(), TextView.BufferType.Spannable);

        }

        /// <summary>
        /// Runs the game's hints command, hands the result to MarkHintsAsSeen, and then formats it,
        /// with Lang.NoHintsAvailable given as the fallback text.
        /// </summary>
        private string GetHintStrings(Game game)
        {
            var result = game.Execute("hints");
            HintsHelper.MarkHintsAsSeen(result, game);
            return HintsHelper.GetHintsText(result, Lang.NoHintsAvailable);
        }

        /// <summary>
        /// Runs from the base class's close-button handler just before Dismiss, and saves the
        /// settings so that a changed ShowHints value persists.
        /// </summary>
        protected override void Closing() {
            Global.Storage.SaveUserSettings(Global.UserSettings.InnerSettings);
        }

    }
}
