/*
 * Runs the launcher menu screen. On creation it sets up the shared application object with a
 * device helper, storage, user settings and audio, applies the saved language and immersive mode,
 * and connects the menu buttons to their popups or actions. Starting or continuing a game fades
 * the menu out and awaits ContentFetchManager.EnsureContent; on success it stores the new or
 * restored game on the application object and opens GameFlowActivity, and otherwise it fades the
 * menu back in. OnResume subscribes the purchase handlers and OnPause removes them, so a purchase
 * or restore is handled only while the menu is in front. The _existingGame flag is re-read from
 * storage on resume and decides between starting a new game and continuing.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Android.Views;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.Graphics;
using AndroidX.ConstraintLayout.Widget;
using Android.Widget;
using Android.Animation;
using AndroidX.Core.View;
using Android.BillingClient.Api;
using AndroidX.AppCompat.Widget;
using Draravik.AndroidApp.Views;
using Draravik.AndroidApp.Shared;
using Android.Content;
using Android.Views.Accessibility;
using System.Net.Http;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Draravik.AndroidApp
{
    /// <summary>
    /// Launcher activity locked to portrait. It starts with the splash theme, which OnCreate
    /// replaces with the main theme.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, Theme = "@style/SplashTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// Root layout. It is the parent of every popup opened here, the target of the fade
        /// animations and the view that receives window insets.
        /// </summary>
        ConstraintLayout _baseLayout;
        /// <summary>
        /// True when a save under the key "current" exists. It chooses continue or new game in
        /// GoGameButton_Click and enables the checkpoint button; it is set in OnCreate and in
        /// RefreshGoGameButton.
        /// </summary>
        bool _existingGame;
        /// <summary>
        /// Most recent purchase popup. It is kept so a repeated tap can dismiss it and the purchase
        /// handler can close its progress popup.
        /// </summary>
        BuyFullPopup _buyPopup;
        /// <summary>
        /// Last fade-out animator, kept so FadeIn can cancel it.
        /// </summary>
        ObjectAnimator _fadeOut;
        
        /// <summary>
        /// Passes permission results to Xamarin.Essentials so its pending permission requests can
        /// complete, then to the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
			// App Center analytics and crash reporting start first, so the Analytics.TrackEvent
			// calls later in this class are recorded.
			AppCenter.Start("<app-center-app-secret>", typeof(Analytics), typeof(Crashes));

			// Xamarin.Essentials must be given the activity before its APIs are used.
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Replaces the splash theme before SetContentView, so the layout inflates with the
            // main theme.
            SetTheme(Resource.Style.MainTheme);

            // The order matters: storage needs the helper's folder paths, and the settings are
            // built from what storage loads.
            var appContext = (Global)global::Android.App.Application.Context;
            appContext.Helper = new DeviceHelperAndroid();
            appContext.Storage = new DeviceStorageAndroid(appContext.Helper.DataFolderPath, appContext.Helper.UserFolderPath);
            appContext.UserSettings = new UserSettingsAndroid(appContext.Storage.LoadUserSettings());

            if (((Global)Application).UserSettings.ImmersiveMode)
            {
                ScreenUtil.EnableImmersiveMode(Window);
            }
            else
            {
                ScreenUtil.DisableImmersiveMode(Window);
            }

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.activity_main);

            _baseLayout = FindViewById<ConstraintLayout>(Resource.Id.baseLayout);
            // Sends window insets to OnApplyWindowInsets, which records the cutout inset and
            // screen size in ScreenUtil.
            ViewCompat.SetOnApplyWindowInsetsListener(_baseLayout, this);

            var dh = new DeviceHelperAndroid();

            // With no saved language, the device language is applied and then saved, so later
            // launches take the else branch.
            if (string.IsNullOrEmpty(appContext.UserSettings.Language))
            {
                var deviceLang = new DeviceHelperAndroid().GetDeviceLanguage();
                dh.SetLanguage(deviceLang);
                // Runs after SetLanguage so the Lang strings it reads are already in the chosen
                // language.
                SetLanguageTexts();

                appContext.UserSettings.Language = deviceLang;
                appContext.Storage.SaveUserSettings(appContext.UserSettings.InnerSettings);
            }
            else
            {
                dh.SetLanguage(appContext.UserSettings.Language);
                SetLanguageTexts();
            }

            // The channel name and description come from Lang, so this must follow the language
            // setup above.
            NotificationUtil.CreateNotificationChannel(this, Constants.NotificationChannelId, Lang.NotificationChannelName, Lang.NotificationChannelDescription);

            _existingGame = appContext.Storage.HasSaveGame("current");

            // The checkpoint picker raises Ok with a (key, name) pair, which leads to a
            // confirmation popup before anything loads.
            FindViewById<Button>(Resource.Id.todoButton).Click += (object sender, EventArgs args) =>
            {
                var popup = new LoadCheckpointPopup(this, _baseLayout);
                
                popup.Ok += (object lcp, Tuple<string, string> lcpargs) =>
                {
                    LoadCheckpoint_Ok(lcp, lcpargs);
                };
                popup.Show();
            };

            // The async lambda awaits the whole start flow, including the content check, within
            // the click.
            FindViewById<Button>(Resource.Id.gogameButton).Click += async (object sender, EventArgs args) =>
            {
                await GoGameButton_Click(sender, args);
            };

            // Any open purchase popup and its progress popup are dismissed before the new one is
            // created, so one popup is on screen and _buyPopup refers to it.
            FindViewById<Button>(Resource.Id.buyButton).Click += (object sender, EventArgs args) =>
            {
                if (_buyPopup != null && _buyPopup.IsShowing)
                {
                    if (_buyPopup.ProgressPopup is not null && _buyPopup.ProgressPopup.IsShowing)
                    {
                        _buyPopup.ProgressPopup.Dismiss();
                    }
                    _buyPopup.Dismiss();
                }

                _buyPopup = new BuyFullPopup(this, _baseLayout, this);
                _buyPopup.Show();
            };

            FindViewById<Button>(Resource.Id.changeLanguageButton).Click += (sender, args) =>
            {
                // Read before the popup opens, so the check below looks for a save made in the
                // previous language.
                var currentLang = appContext.UserSettings.Language;
                var langpopup = new ChangeLanguagePopup(this, _baseLayout);
                langpopup.OnClosing += (c, changed) =>
                {
                    if (changed)
                    {
                        SetLanguageTexts();

                        // If a save exists in the old language, a notice about the language change
                        // is shown after the labels are refreshed.
                        if (appContext.Storage.HasSaveGame("current", currentLang))
                        {
                            var popup = new GenericPopup(this, _baseLayout, Lang.LanguageChangedHeading, Lang.LanguageChangedText, 0, 0);
                            popup.Show();
                        }
                    }
                };
                langpopup.Show();
            };

            // Each link button gets a localized accessibility description and opens its Lang URL
            // through a view intent, which Android hands to an app that can display it.
            var web = FindViewById<ImageButton>(Resource.Id.btnWeb);
            web.ContentDescription = Lang.AccessibilityWeb;
            web.Click += (object sender, EventArgs args) =>
            {
                var url = Lang.WebUrl;
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                StartActivity(intent);
            };

            var discord = FindViewById<ImageButton>(Resource.Id.btnDiscord);
            discord.ContentDescription = Lang.AccessibilityDiscord;
            discord.Click += (object sender, EventArgs args) =>
            {
                var url = Lang.DiscordUrl;
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                StartActivity(intent);
            };

            var facebook = FindViewById<ImageButton>(Resource.Id.btnFacebook);
            facebook.ContentDescription = Lang.AccessibilityFacebook;
            facebook.Click += (object sender, EventArgs args) =>
            {
                var url = Lang.FacebookUrl;
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                StartActivity(intent);
            };

            var twitter = FindViewById<ImageButton>(Resource.Id.btnTwitter);
            twitter.ContentDescription = Lang.AccessibilityTwitter;
            twitter.Click += (object sender, EventArgs args) =>
            {
                var url = Lang.TwitterUrl;
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                StartActivity(intent);
            };

            FindViewById<Button>(Resource.Id.aboutButton).Click += (sender, args) =>
            {
                var aboutPopup = new AboutPopup(this, _baseLayout);
                aboutPopup.Show();
            };

            var copyright = FindViewById<AppCompatTextView>(Resource.Id.copyrightLabel);
            // The version name shown in the label is read from the installed package info.
            var pInfo = this.PackageManager.GetPackageInfo(this.PackageName, 0);
            copyright.Text = $"v{pInfo.VersionName}, © EvsaVex Productions 2020";

            // Audio reads the user settings, so it is created only after they are loaded.
            appContext.Audio = new AudioManagerAndroid(appContext.UserSettings);
            appContext.Audio.PlayBackgroundMusic(ResourceUtil.ResourcePath(Resource.Raw.theme), 1f, "music");

            // With touch exploration on, focus moves to the title. Post queues the event on the UI
            // thread so it is sent after OnCreate has finished building the view.
            if (((AccessibilityManager)GetSystemService(AccessibilityService)).IsTouchExplorationEnabled)
            {
                var title = FindViewById<TextView>(Resource.Id.mainTitle);
                title.Post(() => title.SendAccessibilityEvent(EventTypes.ViewFocused));
            }
        }

        /// <summary>
        /// Removes the one handler from both events that OnResume added it to, so purchases are not
        /// handled while the menu is hidden. It also pauses the audio.
        /// </summary>
        protected override void OnPause()
        {
            ((Global)Application).MainScreenVisible = false;
            ((Global)Application).InAppPurchaseManager.TransactionPurchased -= InAppPurchaseManager_TransactionPurchased;
            ((Global)Application).InAppPurchaseManager.TransactionRestored -= InAppPurchaseManager_TransactionPurchased;
            ((Global)Android.App.Application.Context).Audio.Pause();
            base.OnPause();
        }

        /// <inheritdoc />
        protected override void OnResume()
        {
            base.OnResume();
            // A FadeOut before opening the game leaves the layout at alpha 0, so it is reset when
            // the user returns.
            _baseLayout.Alpha = 1f;
            ((Global)Application).MainScreenVisible = true;
            ((Global)Android.App.Application.Context).Audio.Resume();
            // Reads the save flag again, because the game screen may have created or removed the
            // current save.
            RefreshGoGameButton();

            ((Global)Application).InAppPurchaseManager.TransactionPurchased += InAppPurchaseManager_TransactionPurchased;
            ((Global)Application).InAppPurchaseManager.TransactionRestored += InAppPurchaseManager_TransactionPurchased;
            ((Global)Application).InAppPurchaseManager.BeginCheckForPurchases(false);
        }

        /// <summary>
        /// Sets _existingGame from storage and updates the start button label to continue or new
        /// game. The checkpoint button is disabled and grey when no current save exists.
        /// </summary>
        private void RefreshGoGameButton()
        {
            var goGameButton = FindViewById<Button>(Resource.Id.gogameButton);

            _existingGame = ((Global)global::Android.App.Application.Context).Storage.HasSaveGame("current");
            goGameButton.Text = _existingGame ? Lang.ContinueGame : Lang.NewGame;
            var loadCheckpointButton = FindViewById<Button>(Resource.Id.todoButton);
            loadCheckpointButton.Enabled = _existingGame;
            if (_existingGame)
            {
                loadCheckpointButton.SetTextColor(new Color(GetColor(Resource.Color.primaryTextColor)));
            }
            else
            {
                loadCheckpointButton.SetTextColor(Color.Gray);
            }
        }
        /// <summary>
        /// Reapplies every localized label after a language change; RefreshGoGameButton supplies
        /// the start button's text.
        /// </summary>
        private void SetLanguageTexts()
        {
            RefreshGoGameButton();
            FindViewById<AppCompatTextView>(Resource.Id.mainTitle).Text = Lang.Title;
            FindViewById<AppCompatTextView>(Resource.Id.mainSubtitle).Text = Lang.Subtitle;
            FindViewById<AppCompatButton>(Resource.Id.todoButton).Text = Lang.LoadCheckpoint;
            FindViewById<AppCompatButton>(Resource.Id.buyButton).Text = Lang.Buy;
            FindViewById<AppCompatButton>(Resource.Id.changeLanguageButton).Text = Lang.ChangeLanguage;
            FindViewById<AppCompatButton>(Resource.Id.aboutButton).Text = Lang.AboutGame;
        }

        /// <summary>
        /// Handles both new purchases and restores. The progress popup is closed through
        /// RunOnUiThread because views may be touched only on the UI thread.
        /// </summary>
        private void InAppPurchaseManager_TransactionPurchased(object sender, Purchase purchase)
        {
            RunOnUiThread(() => {
                if (_buyPopup is not null && _buyPopup.ProgressPopup is not null && _buyPopup.ProgressPopup.IsShowing)
                {
                    _buyPopup.ProgressPopup.Dismiss();
                }
            });

            // The content is fetched with the full-content flag set to true. Only after a
            // successful fetch is the product marked as purchased in storage and the purchase
            // finished with its token. The continuation posts its popup back through
            // RunOnUiThread.
            ContentFetchManager.EnsureContent(this, this, _baseLayout, true, false).ContinueWith(res => {
                if (res.Result)
                {
                    ((Global)Android.App.Application.Context).Storage.SetPurchasedContent(Constants.FullPackageProductId);
                    ((Global)Android.App.Application.Context).InAppPurchaseManager.FinishProductPurchase(purchase.PurchaseToken);
                    ((Global)Android.App.Application.Context).Helper.LogEvent("Buy/restore full download success");
                    RunOnUiThread(() => {
                        var popup = new GenericPopup(this, _baseLayout, Lang.TransactionCompleteHeading, Lang.TransactionCompleteText, 0, 0);
                        popup.Show();
                    });
                }
                else
                {
                    ((Global)Android.App.Application.Context).Helper.LogEvent("Buy/restore full download fail");
                }
            });
        }

        protected override void OnStart()
        {
            base.OnStart();


        }

        /// <summary>
        /// Stops the menu music, then starts a new game or resumes the "current" save according to
        /// _existingGame as last refreshed.
        /// </summary>
        async Task GoGameButton_Click(object sender, EventArgs e)
        {
            ((Global)global::Android.App.Application.Context).Audio.Stop();

            if (!_existingGame)
            {
                await StartNewGame();
            }
            else
            {
                await LoadAndStartGame("current");
            }
        }

        private void LoadCheckpoint_Ok(object sender, Tuple<string, string> e)
        {
            LoadCheckpointConfirm(e.Item1, e.Item2);
        }

        /// <summary>
        /// Restores the game saved under key, such as "current" or a checkpoint key from the
        /// picker. The full-content flag comes from the purchase record in storage. If
        /// EnsureContent fails, the menu fades back in and no activity starts.
        /// </summary>
        async Task LoadAndStartGame(string key)
        {
            FadeOut();
            if (await ContentFetchManager.EnsureContent(this, this, _baseLayout, ((Global)global::Android.App.Application.Context).Storage.HasPurchasedContent(Constants.FullPackageProductId), false))
            {
                var game = EvsaVex.Core.Model.Game.Restore(((Global)global::Android.App.Application.Context).Storage, ((Global)global::Android.App.Application.Context).Helper, key);
                ((Global)global::Android.App.Application.Context).CurrentGame = game;
            }
            else
            {
                FadeIn();
                return;
            }
            var mainIntent = new Intent(this, typeof(GameFlowActivity));
            // The event name includes the key, for example "Start game from current".
            Analytics.TrackEvent($"Start game from {key}");
            StartActivity(mainIntent);
        }

        /// <summary>
        /// Same flow as LoadAndStartGame, but it creates a fresh game and passes true as the last
        /// EnsureContent argument.
        /// </summary>
        async Task StartNewGame()
        {
            FadeOut();
            if (await ContentFetchManager.EnsureContent(this, this, _baseLayout, ((Global)global::Android.App.Application.Context).Storage.HasPurchasedContent(Constants.FullPackageProductId), true))
            {
                var mainIntent = new Intent(this, typeof(GameFlowActivity));
                var game = EvsaVex.Core.Model.Game.CreateNew(((Global)global::Android.App.Application.Context).Storage, ((Global)global::Android.App.Application.Context).Helper);
                ((Global)global::Android.App.Application.Context).CurrentGame = game;

                Analytics.TrackEvent("Start New Game");
                // Adds a second event when the game starts with touch exploration on.
                if (((AccessibilityManager)GetSystemService(AccessibilityService)).IsTouchExplorationEnabled)
                {
                    Analytics.TrackEvent("New game with TalkBack");
                }
                StartActivity(mainIntent);
            }
            else
            {
                FadeIn();
            }
        }

        /// <summary>
        /// Stops the audio and fades the menu to alpha 0 over 300 ms. It stays hidden until FadeIn
        /// or OnResume restores the alpha.
        /// </summary>
        private void FadeOut()
        {
            ((Global)global::Android.App.Application.Context).Audio.Stop();
            var fadeValues = new float[] { 1, 0 };
            _fadeOut = ObjectAnimator.OfFloat(_baseLayout, "alpha", fadeValues);
            _fadeOut.SetDuration(300);
            _fadeOut.Start();
        }

        /// <summary>
        /// Resumes the audio and fades the menu back to full alpha over 100 ms.
        /// </summary>
        private void FadeIn()
        {
            ((Global)global::Android.App.Application.Context).Audio.Resume();
            // A fade-out still running would otherwise end after this and leave the menu hidden.
            _fadeOut?.Cancel();
            var fadeValues = new float[] { 0, 1 };
            var fadeIn = ObjectAnimator.OfFloat(_baseLayout, "alpha", fadeValues);

            fadeIn.SetDuration(100);
            fadeIn.Start();
        }

        private void LoadCheckpointConfirm(string key, string name)
        {
            // The popup is the screen width minus a margin on each side, and 90% of the screen
            // height; for a 2000 px screen that is 2000 - 200 = 1800 px.
            var popup = new PopupBox(this, _baseLayout, ScreenUtil.WidthPixels - Constants.Margin * 2, ScreenUtil.HeightPixels - (ScreenUtil.HeightPixels / 10));
            popup.EnableCloseIcon();
            popup.Title = Lang.ReallyStartFromCheckpoint;
            // Puts the checkpoint name in place of the "{name}" placeholder.
            popup.Text = Lang.ReallyStartFromCheckpointText.Replace("{name}", name);
            // Ok starts loading the chosen checkpoint by its key.
            popup.SetOkCancel(async () => {
                await LoadAndStartGame(key);
            });
            popup.Show();
        }

        /// <summary>
        /// Stores the cutout's top safe inset, or 0 without a cutout, and the current screen size
        /// in dp in ScreenUtil. It then passes the insets on to the default handling.
        /// </summary>
        public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
        {
            if (insets.DisplayCutout is not null)
            {
                ScreenUtil.SafeInsetTopPx = insets.DisplayCutout.SafeInsetTop;
            }
            else
            {
                ScreenUtil.SafeInsetTopPx = 0;
            }

            ScreenUtil.WidthDp = Application.Resources.Configuration.ScreenWidthDp;
            ScreenUtil.HeightDp = Application.Resources.Configuration.ScreenHeightDp;

            return ViewCompat.OnApplyWindowInsets(v, insets);
        }
    }
}
