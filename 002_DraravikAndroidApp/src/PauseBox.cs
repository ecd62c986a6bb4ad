/*
 * A button-shaped view that holds a narrative pause in a scrolling sequence until a tap, a timer
 * or accessibility focus ends it. When the pause ends, the view removes itself from the scroll
 * view and raises Finished with the pause id. Run chooses the path: a replay ends at once, and
 * otherwise Setup sets layout and look. Under touch exploration only a tap or focus ends the
 * pause; otherwise there may be a tap handler, a timer and a fade-in. The tap and timer paths
 * check and set _finished so neither acts once the pause has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.AccessibilityServices;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;
using Draravik.AndroidApp.Views;

namespace Draravik.AndroidApp
{
    public class PauseBox : Button, INarrativeRenderer
    {
        private readonly SequentialScrollView _scroll;
        private readonly Pause _pause;
        private bool _finished = false;

        public event EventHandler<string>? Finished;

        public PauseBox(Context context, SequentialScrollView scroll, Pause pause) : base(context)
        {
            _scroll = scroll;
            _pause = pause;
            // The view stays hidden and takes no space until Setup runs, so a replayed pause is
            // removed without ever being shown.
            Visibility = ViewStates.Gone;
        }

        private void Setup()
        {
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Draravik.AndroidApp.Shared.Constants.PauseButtonHeight);
            layoutParams.SetMargins(Draravik.AndroidApp.Shared.Constants.Margin, Draravik.AndroidApp.Shared.Constants.BoxSpacing, Draravik.AndroidApp.Shared.Constants.Margin, Draravik.AndroidApp.Shared.Constants.BoxSpacing);
            LayoutParameters = layoutParams;            

            AccessibilityManager am = (AccessibilityManager) Context.GetSystemService(Context.AccessibilityService)!;

            // With touch exploration on, even an Invisible pause gets a visible button so it can
            // be reached by touch.
            if (_pause.Type != PauseType.Invisible || am.IsTouchExplorationEnabled)
            {
                if (am.IsTouchExplorationEnabled)
                {
                    IList<AccessibilityServiceInfo> enabledServices = am.GetEnabledAccessibilityServiceList(global::Android.AccessibilityServices.FeedbackFlags.SpokenFeedback);
                    // When spoken-feedback services are enabled and none has an id ending in
                    // TalkBackService, the button gets no text and no description.
                    if (am.IsTouchExplorationEnabled && enabledServices.Count > 0 && !enabledServices.Any(x => x.Id.EndsWith("TalkBackService")))
                    {
                        Text = "";
                    }
                    else
                    {
                        Text = "...";
                        ContentDescription = Lang.AccessibilityNext;
                    }
                }
                else
                {
                    Text = "...";
                    ContentDescription = Lang.AccessibilityNext;
                }

                // It starts transparent: Run sets BoxAlpha directly under touch exploration or
                // fades in for Bar, and any other type stays at zero alpha.
                Alpha = 0f;
                float textSizePx = Resources!.GetDimension(Resource.Dimension.text_size);
                var tf = ResourcesCompat.GetFont(Context!, Resource.Font.libreBaskerville);
                SetTypeface(tf, TypefaceStyle.Normal);
                SetTextSize(ComplexUnitType.Px, textSizePx);
                Gravity = GravityFlags.Center;
                SetTextColor(new Android.Graphics.Color(0,0,0));
                SetBackgroundResource(Resource.Drawable.white_box);
                Visibility = ViewStates.Visible;
            }
            else
            {
                Visibility = ViewStates.Invisible;
                // An Invisible pause listens on the scroll view instead, so a tap anywhere on it
                // ends the pause.
                _scroll.Click += PauseBox_Click;
            }
        }

        public void AccessibilityFocus()
        {
            // Marking the pause finished makes a pending timer or a later tap do nothing.
            _finished = true;
            End();
        }

        public void Run(bool isReplay)
        {
            if (isReplay)
            {
                End();
                return;
            }

            Setup();

            AccessibilityManager am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService)!;

            // Under touch exploration the timer, AllowTapToEnd and the fade-in are all skipped.
            if (am.IsTouchExplorationEnabled)
            {
                Click += PauseBox_Click;
                Alpha = Constants.BoxAlpha;
                return;
            }

            if (_pause.AllowTapToEnd)
            {
                Click += PauseBox_Click;
            }

            // WaitTime is in milliseconds, and zero or less starts no timer.
            if (_pause.WaitTime > 0)
            {
                // The delay completes off the UI thread, so End is posted back to the view; a
                // pause already ended by a tap or focus is not ended again.
                Task.Delay(_pause.WaitTime).ContinueWith(t => Post(() =>
                {
                    if (_finished)
                    {
                        return;
                    }
                    _finished = true;
                    End();
                }));
            }

            if (_pause.Type == PauseType.Bar)
            {
                var fadeIn = ObjectAnimator.OfFloat(this, "alpha", 0, Constants.BoxAlpha);
                fadeIn.SetDuration(100);
                fadeIn.Start();
            }
        }

        private void PauseBox_Click(object? sender, EventArgs e)
        {
            // Both handlers are detached first, so a second tap cannot end the pause twice.
            Click -= PauseBox_Click;
            _scroll.Click -= PauseBox_Click;

            if (_finished)
            {
                return;
            }

            _finished = true;

            // Visible types fade out over 100 ms and end only when the animation finishes; an
            // Invisible pause ends immediately.
            if (_pause.Type != PauseType.Invisible)
            {
                var fadeOut = ObjectAnimator.OfFloat(this, "alpha", Constants.BoxAlpha, 0);
                fadeOut.SetDuration(100);
                fadeOut.AnimationEnd += (sender2, e2) =>
                {
                    End();
                };
                fadeOut.Start();
            }
            else
            {
                End();
            }
        }

        private void End()
        {
            // Removal and Finished are posted to run later on the UI thread rather than inside the
            // calling handler or animation callback.
            Post(() =>
            {
                _scroll.Remove(this);
                Finished?.Invoke(this, _pause!.Id);
            });
        }
    }
}
