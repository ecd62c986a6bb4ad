/*
 * Shows a popup for switching the app language between English and Danish, and reports back
 * whether the language actually changed. The constructor fills in the localized texts and adds two
 * choice buttons, placed above and below a center view in the layout. Each button's click runs
 * SetLanguage with its language code. SetLanguage stores and applies the new language only when it
 * differs from the current one, then raises OnClosing and dismisses the popup, so subscribers
 * receive the changed flag.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;
using System;

namespace Draravik.AndroidApp.Views
{
    public class ChangeLanguagePopup : PopupBase
    {
        /// <summary>
        /// Raised from Closing with true when a different language was saved while this popup was
        /// open.
        /// </summary>
        public event EventHandler<bool> OnClosing;

        /// <summary>
        /// Set only by SetLanguage and never reset to false.
        /// </summary>
        private bool _languageChanged;

        /// <summary>
        /// The height passed to the base is 70% of the screen height minus the margin, truncated to
        /// an int; for example, 2000 px with a 100 px margin gives 1330.
        /// </summary>
        public ChangeLanguagePopup(Context context, View parentView) : base(context, parentView, Resource.Layout.change_language_popup, 0, (int)((ScreenUtil.HeightPixels - Constants.Margin) * 0.7))
        {
            ContentView.FindViewById<AppCompatTextView>(Resource.Id.change_language_title).Text = Lang.ChangeLanguage;
            ContentView.FindViewById<AppCompatImageButton>(Resource.Id.closeButton).ContentDescription = Lang.Close;

            var choicesContainer = ContentView.FindViewById<ConstraintLayout>(Resource.Id.change_language_popup_choices_container);

            var englishChoice = new ChoiceButton(context, TextBoxType.Button, Lang.English);
            englishChoice.Gravity = GravityFlags.Center;
            var englishChoiceLayout = new ConstraintLayout.LayoutParams(englishChoice.LayoutParameters);
            // Pinning the bottom of this button to the center view puts English above it, 12 dp
            // away.
            englishChoiceLayout.BottomToBottom = Resource.Id.change_language_popup_center;
            englishChoiceLayout.BottomMargin = ScreenUtil.DpToPx(12);
            englishChoiceLayout.LeftMargin = Constants.BoxPadding;
            englishChoiceLayout.RightMargin = Constants.BoxPadding;
            englishChoice.LayoutParameters = englishChoiceLayout;
            englishChoice.Elevation = ScreenUtil.DpToPx(5);
            englishChoice.Click += (sender, args) =>
            {
                SetLanguage("en");
            };
            choicesContainer.AddView(englishChoice);

            var danishChoice = new ChoiceButton(context, TextBoxType.Button, Lang.Danish);
            danishChoice.Gravity = GravityFlags.Center;
            var danishChoiceLayout = new ConstraintLayout.LayoutParams(danishChoice.LayoutParameters);
            // Pinning the top of this button to the bottom of the center view puts Danish below
            // it, mirroring the English button's gap.
            danishChoiceLayout.TopToBottom = Resource.Id.change_language_popup_center;
            danishChoiceLayout.TopMargin = ScreenUtil.DpToPx(12);
            danishChoiceLayout.LeftMargin = Constants.BoxPadding;
            danishChoiceLayout.RightMargin = Constants.BoxPadding;
            danishChoice.LayoutParameters = danishChoiceLayout;
            danishChoice.Elevation = ScreenUtil.DpToPx(5);
            danishChoice.Click += (sender, args) =>
            {
                SetLanguage("da");
            };
            choicesContainer.AddView(danishChoice);

        }

        protected override void Closing()
        {
            OnClosing?.Invoke(this, _languageChanged);
        }

        private void SetLanguage(string lang)
        {
            // Choosing the language that is already active skips saving and the device change, but
            // still closes the popup.
            if (Global.UserSettings.Language != lang)
            {
                _languageChanged = true;

                Global.UserSettings.Language = lang;
                // The settings are written to storage before the device language is changed.
                Global.Storage.SaveUserSettings(Global.UserSettings.InnerSettings);

                var deviceHelper = new DeviceHelperAndroid();
                deviceHelper.SetLanguage(lang);
            }

            // Closing is called explicitly so that OnClosing fires before Dismiss.
            Closing();
            Dismiss();
        }
    }
}
