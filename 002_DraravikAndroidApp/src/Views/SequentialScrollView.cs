/*
 * Vertical scroll view holding one vertical LinearLayout that story content is added to in order.
 * Each added view schedules a scroll, run after layout, that brings its bottom into view. The
 * scroll is animated normally but jumps on replay or when touch exploration is on, and in that
 * case accessibility focus also moves to the new choices or content box. The layout's minimum
 * height only grows until the view is cleared, and clearing fades the whole view out first unless
 * replaying.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AndroidX.Core.View;

namespace Draravik.AndroidApp.Views
{
    public class SequentialScrollView : ScrollView
    {
        /// <summary>
        /// Length of the scroll animation in milliseconds.
        /// </summary>
        private const int ScrollDuration = 300;
        /// <summary>
        /// Shortest gap, in milliseconds, allowed between two accessibility focus moves.
        /// </summary>
        private const int WaitTimeBetweenScrollToBottomEvents = 300;

        /// <summary>
        /// Largest bottom the layout has reached; used as its minimum height so it does not shrink
        /// before ClearAll.
        /// </summary>
        private int _fixHeight;
        /// <summary>
        /// Target of the running scroll animation, or -1 once that animation has ended.
        /// </summary>
        private int _currentlyAnimatingScrollYTo;

        private LinearLayout _linear;

        private EventAccessibilityDelegate _accessibilityDelegate;

        /// <summary>
        /// Time of the last accessibility focus move; it starts a minute back so the first move is
        /// not throttled.
        /// </summary>
        private DateTimeOffset _lastAccessibilityFocus;

        public SequentialScrollView(Context context) : base(context)
        {
            Init();
        }

        public SequentialScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SequentialScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        protected SequentialScrollView(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        /// <summary>
        /// Only the top edge fades, so older content fades out upward while the newest content at
        /// the bottom stays sharp.
        /// </summary>
        protected override float BottomFadingEdgeStrength => 0;

        protected override float TopFadingEdgeStrength => 1;


        private void Init()
        {
            // Make top of layout fade out
            VerticalFadingEdgeEnabled = true;
            // The fading edge is a third of the screen height, with the dp height converted to
            // pixels.
            var screenHeight = Resources.Configuration.ScreenHeightDp;
            var dp = Draravik.AndroidApp.Shared.ScreenUtil.DpToPx(screenHeight);
            SetFadingEdgeLength(dp / 3);


            // Disable clipping to allow animations in and out of layout. A peer made again for an
            // existing view takes the layout it already holds.
            _linear = ChildCount > 0 ? (LinearLayout)GetChildAt(0) : new LinearLayout(Context);
            // Fixed id for the inner layout.
            _linear.Id = 7777;
            _linear.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            _linear.Orientation = Orientation.Vertical;
            _linear.SetClipChildren(false);
            _linear.SetClipToPadding(false);
            _linear.LayoutChange += (s, e) =>
            {
                // Keeping the largest bottom as the minimum height stops the content from
                // collapsing when views are removed or animate out, which would make the scroll
                // position jump.
                if (e.Bottom > _fixHeight)
                {
                    _fixHeight = e.Bottom;
                    _linear.SetMinimumHeight(_fixHeight);
                }
            };

            _accessibilityDelegate = new EventAccessibilityDelegate();
            ViewCompat.SetAccessibilityDelegate(_linear, _accessibilityDelegate);

            // When a PauseBox inside the layout gains accessibility focus, that box is notified.
            _accessibilityDelegate.OnAccessibilityFocus += (sender, view) =>
            {
                if (view is PauseBox pauseBox)
                {
                    pauseBox.AccessibilityFocus();
                }
            };

            // Added only when new; a reused layout already has this view as its parent.
            if (_linear.Parent == null)
                base.AddView(_linear);

            VerticalScrollBarEnabled = false;

            OverScrollMode = OverScrollMode.Never;

            _currentlyAnimatingScrollYTo = 0;

            _lastAccessibilityFocus = DateTimeOffset.Now.AddMinutes(-1);
        }

        public void AddSpace(int pixels, bool isReplay)
        {
            var space = new Space(Context);

            var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, pixels);

            space.LayoutParameters = layoutParams;

            // The space is scrolled into view like other content, never in replay mode.
            AddContent(space, false, true);
        }

        public void AddContent(View v, bool isReplay, bool autoScroll = true)
        {
            if (autoScroll)
            {
                // Posted so the view has been laid out and its Bottom is known. The bottom margin
                // is added so the gap below it shows too, and the view must carry
                // LinearLayout.LayoutParams.
                v.Post(() =>
                {
                    EnsureScrolledIntoView(v, v.Bottom + ((LinearLayout.LayoutParams)v.LayoutParameters).BottomMargin, isReplay);
                });
            }

            _linear.AddView(v);
        }


        /// <summary>
        /// Scrolls just far enough to show bottomY at the lower edge, or pulls it down to the
        /// middle line when it sits in the upper half. Example: ScrollY 2000, Height 1000, bottomY
        /// 2300: 2300 &lt; 2500, so the target is 1800.
        /// </summary>
        public void EnsureScrolledIntoView(View v, int bottomY, bool isReplay)
        {
            var accessMgr = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);

            var targetScrollY = ScrollY;

            // See if bottom is positioned below visible area
            if (ScrollY + Height < bottomY)
            {
                targetScrollY = bottomY - Height;
            }
            // See if bottom is positioned above halfway line
            else if (bottomY < ScrollY + Height / 2)
            {
                targetScrollY = bottomY - Height / 2;
            }

            // No need to scroll
            if (targetScrollY == ScrollY)
            {
                if (accessMgr.IsTouchExplorationEnabled)
                {
                    // Give a chance for the view to animate in first
                    Post(() => EnsureAccessibilityFocus(v, isReplay));
                }
                return;
            }

            // If replay, always jump to position instead of animating
            if (isReplay || accessMgr.IsTouchExplorationEnabled)
            {
                ScrollTo(0, targetScrollY);

                if (accessMgr.IsTouchExplorationEnabled)
                {
                    Post(() => EnsureAccessibilityFocus(v, isReplay));
                }
            }
            else
            {
                Post(() =>
                {
                    // A new animator starts only when the target changes; the stored target is
                    // cleared when the animation ends, so a later request for it animates again.
                    if (_currentlyAnimatingScrollYTo != targetScrollY)
                    {
                        // Animates the scrollY property to the target over ScrollDuration.
                        var scrollAnimator = global::Android.Animation.ObjectAnimator.OfInt(this, "scrollY", targetScrollY);
                        scrollAnimator.SetDuration(ScrollDuration);
                        scrollAnimator.AnimationEnd += (s, e) =>
                        {
                            if (_currentlyAnimatingScrollYTo == targetScrollY)
                                _currentlyAnimatingScrollYTo = -1;
                        };
                        scrollAnimator.Start();
                        // Keep track of target
                        _currentlyAnimatingScrollYTo = targetScrollY;
                    }
                });
            }

        }

        /// <summary>
        /// Moves accessibility focus to a new choices view, once per view, or to a content box;
        /// other views are ignored.
        /// </summary>
        private void EnsureAccessibilityFocus(View v, bool isReplay)
        {
            var now = DateTimeOffset.Now;

            var diff = now.Subtract(_lastAccessibilityFocus);
            // A call within WaitTimeBetweenScrollToBottomEvents of the last focus move is dropped.
            if (diff.TotalMilliseconds < WaitTimeBetweenScrollToBottomEvents)
            {
                // Throttle message to not cause interruptions
                return;
            }

            if (v is ChoicesView choicesView && !choicesView.AccessibilityFocusSet)
            {
                _lastAccessibilityFocus = DateTimeOffset.Now;
                choicesView.AccessibilityFocusSet = true;
                choicesView.PutAccessibilityFocus(isReplay);
            }
            else if (v is ContentBox boxView)
            {
                _lastAccessibilityFocus = DateTimeOffset.Now;
                boxView.PutAccessibilityFocus(isReplay);
            }
        }


        /// <summary>
        /// On replay it clears at once; otherwise it fades the view out over 500 ms, clears it,
        /// restores full opacity and then calls whenDone.
        /// </summary>
        public void Clear(bool isReplay, System.Action whenDone)
        {
            if (isReplay)
            {
                ClearAll();
                whenDone?.Invoke();
            }
            else
            {
                var anim = global::Android.Animation.ObjectAnimator.OfFloat(this, "alpha", 1, 0);
                anim.SetDuration(500);

                anim.AnimationEnd += (s, e) =>
                {
                    ClearAll();
                    Alpha = 1;
                    whenDone?.Invoke();
                };

                anim.Start();
            }
        }

        private void ClearAll()
        {
            // Resetting the stored height lets the layout shrink again for new content.
            _fixHeight = 0;
            _linear.SetMinimumHeight(0);
            _linear.RemoveAllViews();
        }

        public void Remove(View v)
        {
            // The minimum height stays, so a removed view's space remains until the next clear.
            _linear.RemoveView(v);
        }
    }
}
