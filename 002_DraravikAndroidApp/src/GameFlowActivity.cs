/*
 * Runs the story screen of the game. It takes the application's current game and feeds each action
 * result into a sequential rendering queue: first the narratives, then an optional hint bubble,
 * then the choices. The queue asks CreateNarrativeRenderer for each item, which either adds a view
 * to the scroll view or returns a performer. A choice the player makes calls back into the game,
 * and the new result goes through EnqueueChoiceResult again, so the story advances in a loop.
 * Lifecycle methods pause and resume audio, attach and detach purchase handlers, cancel hint
 * notifications on create and schedule them on pause, while the insets callback keeps shared
 * screen measurements and the nav button margins current.
 */
using System;
using System.Linq;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.View;
using EvsaVex.Core;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Performers;
using Draravik.AndroidApp.Shared;
using Draravik.AndroidApp.Views;
using NotificationUtil = Draravik.AndroidApp.Shared.NotificationUtil;

namespace Draravik.AndroidApp
{
    [Activity(Theme = "@style/AppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GameFlowActivity : AndroidX.AppCompat.App.AppCompatActivity, IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// Padding in dp, not pixels: it goes through ScreenUtil.DpToPx and is then added to the
        /// safe top inset to give each nav button's top margin.
        /// </summary>
        private const float NAV_BUTTON_TOP_PADDING = 4f;
        /// <summary>
        /// Fraction of the screen height added as blank space at the top of the scroll view; on a
        /// 2000 px tall screen, Math.Round(2000 * 0.7) gives a 1400 px spacer.
        /// </summary>
        private const float SPACE_TOP_PERCENTAGE = 0.7f;

        private SequentialRenderingQueue _queue;
        /// <summary>
        /// Path of sub-choices returned by the last finished ChoicesView, which is handed to the
        /// next ChoicesView; it starts as an empty array, not null.
        /// </summary>
        private string[] _lastSubChoicePath;
        private Game _game;
        private SequentialScrollView _scroll;
        private ConstraintLayout _mainLayout;
        private BackgroundView _backgroundView;
        /// <summary>
        /// Narrative most recently passed to CreateNarrativeRenderer, kept so that the Pause case
        /// can tell whether the item before it was also a Pause.
        /// </summary>
        private object _lastNarrative;

        /// <summary>
        /// May be null; the purchase handler checks it and its ProgressPopup before dismissing
        /// anything.
        /// </summary>
        public BuyFullPopup BuyPopup { get; set; }
        public AboutPopup AboutPopup { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTheme(Resource.Style.AppTheme);

            // The immersive setting is applied here and again each time the settings popup closes.
            if (((Global) Application).UserSettings.ImmersiveMode)
                Window.EnableImmersiveMode();
            else
                Window.DisableImmersiveMode();
            
            _lastSubChoicePath = new string[0];
            _game = ((Global) Application).CurrentGame;
            
            // The queue calls this factory once per narrative, passing the replay flag that was
            // stored with the item when it was enqueued.
            _queue =
                new SequentialRenderingQueue(_game,
                    (narrative, isReplay) => CreateNarrativeRenderer(narrative, isReplay));

            SetContentView(Resource.Layout.game_flow);

            _scroll = FindViewById<SequentialScrollView>(Resource.Id.scrollView);
            _backgroundView = FindViewById<BackgroundView>(Resource.Id.backgroundView);
            _mainLayout = FindViewById<ConstraintLayout>(Resource.Id.mainLayout);
            // Routes window insets for the main layout to OnApplyWindowInsets below, which
            // recalculates the margins set in this method.
            ViewCompat.SetOnApplyWindowInsetsListener(_mainLayout, this);

            // SafeInsetTopPx may still hold an older value here, so OnApplyWindowInsets works out
            // this sum again once the insets arrive.
            var navButtonTopMargin =
                (ScreenUtil.DpToPx(NAV_BUTTON_TOP_PADDING) +
                 ScreenUtil.SafeInsetTopPx);

            var topLeft = FindViewById<ImageButton>(Resource.Id.btnBackToMain);
            topLeft.ContentDescription = Lang.AccessibilityBackToMain;

            ((ConstraintLayout.LayoutParams) topLeft.LayoutParameters).TopMargin = navButtonTopMargin;
            // Opens MainActivity with a scene transition and a fade, the same as OnBackPressed;
            // this activity is not finished.
            topLeft.Click += (sender, args) =>
            {
                var intent = new Intent(this, typeof(MainActivity));
                StartActivity(intent,
                    ActivityOptions.MakeSceneTransitionAnimation(this).ToBundle());
                OverridePendingTransition(
                    Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
            };

            var profileButton = FindViewById<ProfileButton>(Resource.Id.profileButton);
            profileButton.ContentDescription = Lang.AccessibilityProfile;
            profileButton.Click += (sender, args) =>
            {
                var popup = new ProfilePopup(this, _mainLayout);
                popup.Show();
            };
            profileButton.Setup();

            var hintsBtn = FindViewById<ImageButton>(Resource.Id.btnHints);
            ((ConstraintLayout.LayoutParams) hintsBtn.LayoutParameters).TopMargin = navButtonTopMargin;
            hintsBtn.ContentDescription = Lang.AccessibilityHintsHelp;
            hintsBtn.Click += (sender, args) =>
            {
                var popup = new HelpPopup(this, _mainLayout);
                popup.Show();
            };

            var settingsBtn = FindViewById<ImageButton>(Resource.Id.btnTopRight);
            ((ConstraintLayout.LayoutParams) settingsBtn.LayoutParameters).TopMargin = navButtonTopMargin;
            settingsBtn.ContentDescription = Lang.AccessibilitySettings;
            settingsBtn.Click += (sender, args) =>
            {
                // The text size is read before the popup opens so that its close callback can tell
                // whether it changed.
                var oldTextSize = ((Global) Application).UserSettings.TextSize;
                var popup = new SettingsPopup(this, _mainLayout, () =>
                {
                    // A new text size rebuilds the whole screen from the stored game through
                    // ReRenderCurrentGame; other settings changes keep the rendered content.
                    if (oldTextSize != ((Global) Application).UserSettings.TextSize)
                        ReRenderCurrentGame();

                    if (((Global) Application).UserSettings.ImmersiveMode)
                        Window.EnableImmersiveMode();
                    else
                        Window.DisableImmersiveMode();
                    
                    // Post runs the refresh from the background view's message queue instead of
                    // inside the popup callback.
                    _backgroundView.Post(() => _backgroundView.Refresh());
                });
                popup.Show();
            };

            _scroll.AddSpace((int) Math.Round(ScreenUtil.HeightPixels * SPACE_TOP_PERCENTAGE), true);

            // The start result is queued before RenderNext is called, so the queue has content
            // when rendering begins.
            EnqueueChoiceResult(_game.Start());
            CancelAllNotifications();
            _queue.RenderNext();
        }

        private void CancelAllNotifications()
        {
            try
            {
                // The hint texts come from executing the "hints" command. Up to three
                // notifications are cancelled, and a missing second or third hint falls back to
                // hints[0], as OnPause does when scheduling: with two hints it cancels hints[0],
                // hints[1], hints[0].
                var hints = HintsHelper.GetHintsForNotification(_game.Execute("hints"), _game);
                if (hints.Length == 0)
                    return;
                
                NotificationUtil.CancelNotifications(this, Lang.NotificationCenterHeading, hints[0]);
                NotificationUtil.CancelNotifications(this, Lang.NotificationCenterHeading, hints.Length > 1 ? hints[1] : hints[0]);
                NotificationUtil.CancelNotifications(this, Lang.NotificationCenterHeading, hints.Length > 2 ? hints[2] : hints[0]);
            }
            catch (Exception e)
            {
                ((Global)Android.App.Application.Context).Helper.LogEvent("Error clearing notifications.", new System.Collections.Generic.Dictionary<string, string>() { { "Error", e.Message } });
            }
        }

        /// <summary>
        /// Audio is paused and the purchase handlers are detached before notifications are
        /// scheduled, so the early return for no hints still leaves them detached.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            ((Global) Android.App.Application.Context).Audio.Pause(null);
            ((Global) Application).InAppPurchaseManager.TransactionPurchased -= InAppPurchaseManager_TransactionPurchased;
            ((Global) Application).InAppPurchaseManager.TransactionRestored -= InAppPurchaseManager_TransactionPurchased;
            ((Global) Application).GameScreenVisible = false;
            
            try
            {
                var hints = HintsHelper.GetHintsForNotification(_game.Execute("hints"), _game);
                // Three delays in seconds, one for each notification slot below.
                var notificationSlots = HintsHelper.GetNotificationSlotSeconds();
                if (hints.Length == 0)
                    return;
                
                // Convert.ToInt32 throws OverflowException for values outside the int range; like
                // any other failure here, it is caught and logged instead of ending the pause.
                NotificationUtil.ScheduleNotification(this, Lang.NotificationCenterHeading, hints[0], Convert.ToInt32(notificationSlots.Item1));
                NotificationUtil.ScheduleNotification(this, Lang.NotificationCenterHeading, hints.Length > 1 ? hints[1] : hints[0], Convert.ToInt32(notificationSlots.Item2));
                NotificationUtil.ScheduleNotification(this, Lang.NotificationCenterHeading, hints.Length > 2 ? hints[2] : hints[0], Convert.ToInt32(notificationSlots.Item3));
            }
            catch (Exception e)
            {
                ((Global)Android.App.Application.Context).Helper.LogEvent("Error setting notifications.", new System.Collections.Generic.Dictionary<string, string>() { { "Error", e.Message } });
            }
        }

        /// <summary>
        /// Mirrors OnPause: the same handler is attached to both the purchased and the restored
        /// events, so a restore is processed like a purchase.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ((Global) Application).GameScreenVisible = true;
            ((Global) Android.App.Application.Context).Audio.Resume(null);
            ((Global) Application).InAppPurchaseManager.TransactionPurchased += InAppPurchaseManager_TransactionPurchased;
            ((Global) Application).InAppPurchaseManager.TransactionRestored += InAppPurchaseManager_TransactionPurchased;
            ((Global) Application).InAppPurchaseManager.BeginCheckForPurchases(false);
        }

        public override void OnBackPressed()
        {
            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent, ActivityOptions.MakeSceneTransitionAnimation(this).ToBundle());
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Handles purchases and restores alike. The progress popup is dismissed on the UI thread,
        /// then the content is fetched asynchronously, and the continuation decides what happens
        /// next from the fetch result.
        /// </summary>
        private void InAppPurchaseManager_TransactionPurchased(object sender, Purchase purchase)
        {
            RunOnUiThread(() =>
            {
                if (BuyPopup != null && BuyPopup.ProgressPopup != null && BuyPopup.ProgressPopup.IsShowing)
                    BuyPopup.ProgressPopup.Dismiss();
            });
            
            ContentFetchManager.EnsureContent(this, this, _mainLayout, true, false).ContinueWith(res =>
            {
                // Only a successful fetch marks the full package as purchased and finishes the
                // purchase with its token; a failed fetch is only logged and the purchase is not
                // finished.
                if (res.Result)
                {
                    ((Global) Android.App.Application.Context).Storage.SetPurchasedContent(Shared.Constants
                        .FullPackageProductId);
                    ((Global) Android.App.Application.Context).InAppPurchaseManager
                        .FinishProductPurchase(purchase.PurchaseToken);
                    ((Global) Android.App.Application.Context).Helper.LogEvent("Buy/restore full download success", null);
                    // The continuation may run off the UI thread, so the popup is created through
                    // RunOnUiThread.
                    RunOnUiThread(() =>
                    {
                        var popup = new GenericPopup(this, _mainLayout, Lang.TransactionCompleteHeading,
                            Lang.TransactionCompleteText, 0, 0);
                        popup.Show();
                    });
                }
                else
                    ((Global) Android.App.Application.Context).Helper.LogEvent("Buy/restore full download fail", null);
            });
        }

        /// <summary>
        /// Reloads the game saved as "current", puts it in place of both the global and the local
        /// game, and clears the background, audio, scroll content and queue. It then replays from
        /// Start, as OnCreate does.
        /// </summary>
        public void ReRenderCurrentGame()
        {
            var game = Game.Restore(((Global)Application.ApplicationContext).Storage, ((Global)Android.App.Application.Context).Helper, "current");
            ((Global) Application.ApplicationContext).CurrentGame = game;
            _game = game;
            _backgroundView.ClearImage();
            ((Global) Application.ApplicationContext).Audio.Stop(null, 0, false, false);
            _scroll.Clear(true, null);
            // The spacer has to be added again because the Clear call above removed the content.
            _scroll.AddSpace((int) Math.Round(ScreenUtil.HeightPixels * SPACE_TOP_PERCENTAGE), true);
            _queue.Clear();
            // The queue must point at the restored game before anything is enqueued.
            _queue.Game = game;
            EnqueueChoiceResult(_game.Start());
            _queue.RenderNext();
        }

        /// <summary>
        /// Queues items in a fixed order: the result's narratives with their replay flags, then
        /// possibly a hint bubble, and last the choices. The hint check, and with it
        /// HintsHelper.CountUpHints, runs only when no narrative is a replay; an empty narrative
        /// list counts as no replays.
        /// </summary>
        private void EnqueueChoiceResult(ActionResult content)
        {
            _queue.Enqueue(content.Narratives.Select(n => new EnquedNarrative()
                {Narrative = n, IsReplay = content.IsReplay(n)}));

            if(!content.Narratives.Any(n => content.IsReplay(n)) && HandleHints())
                _queue.Enqueue(new[]
                {
                    new EnquedNarrative()
                    {
                        Narrative = new Bubble()
                        {
                            Id = "hintBubble",
                            AffectProfileIcon = false,
                            Text = Lang.HintAvailable,
                        },
                        IsReplay = false
                    }
                });
            
            // The whole Choice array is queued as one narrative, which the Choice[] case below
            // turns into a single ChoicesView.
            _queue.Enqueue(new[] { new EnquedNarrative() { Narrative = content.Choices, IsReplay = false} });
        }

        /// <summary>
        /// Chooses a renderer from the narrative's runtime type. Text-like items are added to the
        /// scroll view and returned as their own renderer, while sound, background, stage and popup
        /// items get performers. _lastNarrative is updated before the switch, so each call sees the
        /// item before it.
        /// </summary>
        private INarrativeRenderer CreateNarrativeRenderer(object narrative, bool isReplay)
        {
            var accMan = (Android.Views.Accessibility.AccessibilityManager) GetSystemService(AccessibilityService);
            var previousNarrative = _lastNarrative;
            _lastNarrative = narrative;
            
            switch (narrative)
            {
                case Textbox textBox:
                    var textBoxView = new ContentBox(this, textBox, -1, true);
                    _scroll.AddContent(textBoxView, isReplay, true);
                    return textBoxView;
                case ChoiceMade choiceMade:
                    // A made choice is shown as a plain box with the fixed Id "na", no effect and
                    // no tap-to-continue, sized to the full screen width instead of -1.
                    var newBox = new ContentBox(this, new Textbox()
                    {
                        Type = choiceMade.BoxType,
                        ProcessedText = choiceMade.Text,
                        Id = "na",
                        Effect = TextBoxEffect.None,
                        AllowTapToContinue = false,
                        AppendPauseBarSpace = false
                    }, ScreenUtil.WidthPixels, false);
                    _scroll.AddContent(newBox, isReplay, true);
                    return newBox;
                case BackgroundImage img:
                    return new BackgroundPerformer(img, _backgroundView);
                // Images produce no output and get a dummy renderer.
                case Image _:
                    return new DummNarrativeRenderer();
                case Pause pause:
                    // With touch exploration on, a pause that directly follows another pause is
                    // added as though it were a replay.
                    bool lastPauseWasZero = previousNarrative is Pause;
                    var pauseBox = new PauseBox(this, _scroll, pause);
                    _scroll.AddContent(pauseBox, isReplay || (lastPauseWasZero && accMan.IsTouchExplorationEnabled), true);
                    return pauseBox;
                case Sound sound:
                    return new SoundPerformer(sound);
                case StopSound stopSound:
                    return new StopSoundPerformer(stopSound);
                case ClearStage clearStage:
                    return new ClearStagePerformer(clearStage, _scroll, _backgroundView);
                case ProfileNotification profileNotification:
                    return new ProfileNotificationPerformer(profileNotification, FindViewById<ProfileButton>(Resource.Id.profileButton));
                case ClearProfileNotification clearProfileNotification:
                    return new ClearProfileNotificationPerformer(clearProfileNotification, FindViewById<ProfileButton>(Resource.Id.profileButton));
                // Without touch exploration the bubble floats over the main layout. With it, the
                // bubble becomes a text box in the scroll view whose "/" is replaced with the
                // localized out-of word, so "3/5" reads as "3 <out of> 5", followed by the profile
                // icon text.
                case Bubble bubble:
                    if (!accMan.IsTouchExplorationEnabled)
                    {
                        var bubbleText = new BubbleText(this, bubble, FindViewById<ProfileButton>(Resource.Id.profileButton));
                        _mainLayout.AddView(bubbleText);
                        return bubbleText;
                    }
                    
                    var bubbleTextShort = new ContentBox(this, new Textbox()
                    {
                        Type = TextBoxType.AccessibilityBubble,
                        ProcessedText = bubble.Text.Replace("/", " " + Lang.AccessibilityOutOf + " ") + " " + bubble.ProfileIconText,
                        Id = bubble.Id
                    }, -1, true);
                    // PutFirst puts a short, tap-to-end pause at the front of the queue, so it
                    // renders right after this bubble and before anything already queued.
                    _queue.PutFirst(new EnquedNarrative()
                    {
                        IsReplay = isReplay,
                        Narrative = new Pause()
                        {
                            Id = "accbubblepause_" + bubble.Id,
                            Type = PauseType.Short,
                            AllowTapToEnd = true
                        }
                    });
                    _scroll.AddContent(bubbleTextShort, isReplay, true);
                    return bubbleTextShort;
                case ShowContentPurchasing showContentPurchasing:
                    return new ShowContentPurchasingPerformer(showContentPurchasing, this);
                case ShowAboutBox showAboutBox:
                    return new ShowAboutBoxPerformer(showAboutBox, this);
                case RatingPrompt ratingPrompt:
                    return new RatingPromptPerformer(ratingPrompt, this);
                // Each choice calls back into the game only when it resolves to at least one
                // action. The result then goes through EnqueueChoiceResult, which closes the
                // render loop.
                case Choice[] choices:
                    var choicesView = new ChoicesView(this, 
                        choices.Select(c => new ChoiceDisplay(c, _game, choiceMade => 
                        {
                            if (choiceMade.ResolveActions(_game).Any())
                                EnqueueChoiceResult(_game.Choose(choiceMade.ExecuteOuter(_game)));
                        })), _lastSubChoicePath);

                    // Each time the choices view changes height, the scroll view is asked to keep
                    // it in view, passing the replay flag along.
                    choicesView.HeightChangedCallback = newHeight =>
                    {
                        _scroll.EnsureScrolledIntoView(choicesView, newHeight, isReplay);
                    };
                    choicesView.Finished += (sender, args) =>
                    {
                        // The finished view's path is stored for the next ChoicesView created
                        // here.
                        _lastSubChoicePath = ((ChoicesView) sender).GetChoicesMadePath();
                    };
                    _scroll.AddContent(choicesView, isReplay, false);

                    return choicesView;
                // Narrative types not handled above get a dummy renderer, so the queue always
                // receives one.
                default:
                    return new DummNarrativeRenderer();
            }
        }
        
        /// <summary>
        /// With a display cutout, the safe top inset becomes the cutout's inset plus 10 px, so 80
        /// becomes 90; otherwise it is 0. The screen size in dp is refreshed, the nav margins are
        /// worked out again and the profile button is set up again, then the insets are passed on
        /// to the default handling.
        /// </summary>
        public WindowInsetsCompat OnApplyWindowInsets (View v, WindowInsetsCompat insets)
        {
            if(insets.DisplayCutout != null)
                ScreenUtil.SafeInsetTopPx = insets.DisplayCutout.SafeInsetTop + 10;
            else
                ScreenUtil.SafeInsetTopPx = 0;

            ScreenUtil.WidthDp = Application.Resources.Configuration.ScreenWidthDp;
            ScreenUtil.HeightDp = Application.Resources.Configuration.ScreenHeightDp;

            var btnLeft = FindViewById<ImageButton>(Resource.Id.btnBackToMain);
            var profileBtn = FindViewById<ProfileButton>(Resource.Id.profileButton);            
            var hintsBtn = FindViewById<ImageButton>(Resource.Id.btnHints);
            var settingsBtn = FindViewById<ImageButton>(Resource.Id.btnTopRight);
            var navButtonTopMargin =
                (ScreenUtil.DpToPx(NAV_BUTTON_TOP_PADDING) +
                 ScreenUtil.SafeInsetTopPx);
            
            ((ConstraintLayout.LayoutParams) btnLeft.LayoutParameters).TopMargin = navButtonTopMargin;
            profileBtn.Setup();
            ((ConstraintLayout.LayoutParams) hintsBtn.LayoutParameters).TopMargin = navButtonTopMargin;            
            ((ConstraintLayout.LayoutParams) settingsBtn.LayoutParameters).TopMargin = navButtonTopMargin;

            return ViewCompat.OnApplyWindowInsets (v, insets);
        }

        /// <summary>
        /// Returns false when hints are turned off; otherwise it returns HintsHelper.CountUpHints
        /// for the "hints" command result.
        /// </summary>
        private bool HandleHints()
        {
            // Hints are counted only when the user settings turn them on.
            if (!((Global) Application).UserSettings.ShowHints) return false;
            return HintsHelper.CountUpHints(_game.Execute("hints"), _game);
        }
    }
}
