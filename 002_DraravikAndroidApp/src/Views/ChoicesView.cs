/*
 * Shows a menu of story choices as buttons and lets the reader open submenus, each as a new column
 * one screen width to the right of its parent inside one wide RelativeLayout. The frame is
 * scrolled horizontally to the column in use. Run builds the root column. AddChoices places a
 * column and, during replay, passes the next recorded text to TapChoice, which opens a submenu
 * (back into AddChoices), goes back a column, or animates the final pick and raises Finished.
 * _currentLevel, _currentOffset and the stack of opened submenu texts change together, and each
 * button's Tag encodes its level and position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Views.Accessibility;
using Android.Widget;
using Draravik.AndroidApp.Shared;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;

namespace Draravik.AndroidApp.Views
{
    public class ChoicesView : FrameLayout, INarrativeRenderer
    {
        private readonly IEnumerable<ChoiceDisplay> _choices;
        /// <summary>
        /// Texts of the submenus opened so far, newest on top: pushed when a submenu opens and
        /// popped on back navigation, so its depth follows _currentLevel.
        /// </summary>
        private readonly Stack<string> _recordedSubChoices;
        /// <summary>
        /// Texts to tap automatically, one per level: AddChoices dequeues one after placing each
        /// column until the queue is empty or a text finds no match.
        /// </summary>
        private readonly Queue<string> _subChoicesReplay;
        /// <summary>
        /// Level of the visible column, 0 for the root; _currentOffset moves by one screen width
        /// each time this moves by one.
        /// </summary>
        private int _currentLevel;
        private int _currentOffset;
        private int _maxHeight;
        private RelativeLayout _choiceGrid;
        /// <summary>
        /// Text of the submenu most recently closed by back navigation, used to move accessibility
        /// focus back onto the button that opened it.
        /// </summary>
        private string _previousNavigationChoice;

        public ChoicesView(Context context, IEnumerable<ChoiceDisplay> choices, string[] subChoicesReplayPath)
            : base(context)
        {
            _choices = choices;
            _recordedSubChoices = new Stack<string>();
            _subChoicesReplay = new Queue<string>(subChoicesReplayPath);
            _currentLevel = 0;
            _currentOffset = 0;

            var layoutParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent,
                LinearLayout.LayoutParams.WrapContent)
            {
                TopMargin = Constants.BoxSpacing,
                BottomMargin = 0
            };
            LayoutParameters = layoutParams;

            _choiceGrid = new RelativeLayout(Context);
            // The grid starts one screen wide; AddChoices widens it by each column's offset so
            // later columns fit and can be scrolled to.
            _choiceGrid.LayoutParameters = new ViewGroup.LayoutParams(ScreenUtil.WidthPixels, ViewGroup.LayoutParams.WrapContent);
            // With clipping off on the grid and the frame, the 1.1 scale pulse of a tapped button
            // and views moving during animations are drawn past the bounds instead of being cut
            // off.
            _choiceGrid.SetClipChildren(false);
            _choiceGrid.SetClipToPadding(false);
            AddView(_choiceGrid);

            SetClipChildren(false);
            SetClipToPadding(false);

            HorizontalScrollBarEnabled = false;
            OverScrollMode = OverScrollMode.Never;
            _previousNavigationChoice = "";
        }

        public bool AccessibilityFocusSet { get; internal set; }
        public event EventHandler<string> Finished;
        public Action<int> HeightChangedCallback { get; set; }

        /// <summary>
        /// Returning false from both touch handlers leaves every touch to the child buttons; the
        /// frame is never dragged and only moves through the scrollX animators and ScrollTo.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        /// <summary>
        /// Stack enumeration runs newest first, so reversing gives root-first order: opening A then
        /// B gives [A, B], the same shape as subChoicesReplayPath.
        /// </summary>
        public string[] GetChoicesMadePath()
        {
            return _recordedSubChoices.Reverse().ToArray();
        }

        /// <summary>
        /// The container and grid are hidden from accessibility so only the buttons are announced;
        /// with touch exploration on the view shows at full opacity at once, otherwise it fades in
        /// over the user's configured time.
        /// </summary>
        public void Run(bool isReplay)
        {
            ImportantForAccessibility = ImportantForAccessibility.No;
            _choiceGrid.ImportantForAccessibility = ImportantForAccessibility.No;
            AddChoices(_choices, 0);
            var am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);
            if (am.IsTouchExplorationEnabled)
            {
                Alpha = 1.0F;
            }
            else
            {
                ObjectAnimator.OfFloat(this, "alpha", 0f, 1f)
                    .SetDuration(((Global)Android.App.Application.Context).UserSettings.GetChoiceFadeInTimeMs())
                    .Start();
            }
        }

        /// <summary>
        /// Focuses the first non-back button of the visible column, skipped on replay or when the
        /// grid holds a single view; the focus calls are posted so they run after pending layout,
        /// and opacity is forced to full in every case.
        /// </summary>
        public void PutAccessibilityFocus(bool isReplay)
        {
            if (!isReplay && _choiceGrid.ChildCount > 1)
            {
                for (int i = 0; i < _choiceGrid.ChildCount; i++)
                {
                    var child = _choiceGrid.GetChildAt(i);
                    // Tag / 100 recovers the level from the Tag set in AddChoices.
                    if (child is ChoiceButton cb && (int)child.Tag / 100 == _currentLevel
                        && cb.ContentDescription != null && !cb.ContentDescription.StartsWith(Lang.AccessibilityChoiceBack))
                    {
                        Post(() =>
                        {
                            cb.PerformAccessibilityAction(global::Android.Views.Accessibility.Action.AccessibilityFocus, null);
                            cb.SendAccessibilityEvent(EventTypes.ViewAccessibilityFocused);
                            cb.SendAccessibilityEvent(EventTypes.ViewFocused);
                        });
                        break;
                    }
                }
            }
            Alpha = 1.0F;
        }

        /// <summary>
        /// Places one column of buttons at xOffset, stacked top to bottom in the given order, then
        /// reports the new height and, during replay, taps the next recorded choice; the result is
        /// always 0.
        /// </summary>
        public int AddChoices(IEnumerable<ChoiceDisplay> choices, int xOffset)
        {
            // count is the 1-based position within this column and feeds the Tag; level stays -1
            // when choices is empty.
            int count = 1;
            int level = -1;
            ChoiceButton previous = null;
            foreach (ChoiceDisplay choice in choices)
            {
                level = choice.Level;

                TextBoxType boxType = TextBoxType.Choice;
                // Sub-choices are checked first, so a choice that has sub-choices is drawn as
                // forward even if it is also flagged as back navigation.
                if (choice.SubChoices.Count > 0)
                {
                    boxType = TextBoxType.ChoiceForward;
                }
                else if (choice.IsBackNavigation)
                {
                    boxType = TextBoxType.ChoiceBack;
                }

                ChoiceButton button = new ChoiceButton(Context, boxType, choice.Text, ScreenUtil.WidthPixels);

                button.Id = View.GenerateViewId();
                // Tag = level * 100 + position, e.g. the third button of level 2 gets 203, and 203
                // / 100 gives back 2; the decode holds while a column has at most 99 buttons.
                button.Tag = (Java.Lang.Object)(choice.Level * 100 + count);
                RelativeLayout.LayoutParams choiceLayout = new RelativeLayout.LayoutParams((ViewGroup.MarginLayoutParams)button.LayoutParameters);
                // The first button is pinned to the top of the grid and each later one sits below
                // the previous, so all columns share the same rows and differ only in their X
                // shift.
                if (count == 1)
                {
                    choiceLayout.AddRule(LayoutRules.AlignParentTop);
                }
                else
                {
                    choiceLayout.AddRule(LayoutRules.Below, previous.Id);
                }
                button.SetX(xOffset);
                button.LayoutParameters = choiceLayout;
                // The lambda captures this iteration's choice, so each button taps its own choice.
                button.Click += (object? sender, EventArgs args) =>
                {
                    TapChoice(choice, (ChoiceButton)sender);
                };
                // The back prefix on the description is how PutAccessibilityFocus and
                // EnsureOnlyAccessibilitySwipeCurrent tell back buttons apart.
                button.ContentDescription = boxType == TextBoxType.ChoiceBack ? $"{Lang.AccessibilityChoiceBack} {button.Text}" : $"{Lang.AccessibilityChoice} {button.Text}";
                _choiceGrid.AddView(button);
                previous = button;
                count++;
            }
            // The grid is widened only when this column reaches beyond it: at level 2 with a 1080
            // px screen the offset is 2160, so the grid needs 3240 px.
            if (_choiceGrid.MinimumWidth < ScreenUtil.WidthPixels + xOffset)
            {
                _choiceGrid.SetMinimumWidth(ScreenUtil.WidthPixels + xOffset);
                _choiceGrid.LayoutParameters.Width = ScreenUtil.WidthPixels + xOffset;
            }
            // Read before the replay dequeue below, so only a column added once the replay queue
            // is empty reports its height; intermediate replay columns trigger no scrolling.
            bool shouldScroll = _subChoicesReplay.Count == 0;
            // Posted so the grid has been laid out and the Height and Bottom values are current.
            Post(() =>
            { 
                if (_choiceGrid.Height > _maxHeight)
                {
                    _maxHeight = _choiceGrid.Height;
                }
                if (shouldScroll)
                {
                    if (level != -1)
                    {
                        // Uses the bottom of this column's buttons rather than the grid height,
                        // since the grid is as tall as its tallest column.
                        HeightChangedCallback?.Invoke(Top + GetTrueBottom(level) + Constants.BoxSpacing);
                    }
                    else
                    {
                        // With no choices there is no column to measure, so the view's own bottom
                        // is reported.
                        HeightChangedCallback?.Invoke(Bottom);
                    }
                }
            });
            if (_subChoicesReplay.Count > 0)
            {
                string replayChoice = _subChoicesReplay.Dequeue();
                // The choice is matched on exact text and the button on trimmed text; replay
                // continues only if both are found.
                ChoiceDisplay choice = choices.FirstOrDefault(x => x.Text == replayChoice);
                ChoiceButton button = null;
                for (int i = 0; i < _choiceGrid.ChildCount; i++)
                {
                    // Searches every column and takes the first button whose text matches.
                    if (_choiceGrid.GetChildAt(i) is ChoiceButton cb && cb.Text.Trim() == replayChoice.Trim())
                    {
                        button = cb;
                        break;
                    }
                }
                if (button != null && choice != null)
                {
                    // For a submenu this goes back into AddChoices, which consumes the next queued
                    // text.
                    TapChoice(choice, button, true);
                }
                else
                {
                    // A text that cannot be matched ends the replay: the rest of the queue is
                    // dropped and this column's height is reported instead.
                    _subChoicesReplay.Clear();
                    Post(() =>
                    {
                        HeightChangedCallback?.Invoke(Top + GetTrueBottom(level) + Constants.BoxSpacing);
                    });
                }
            }
            return 0;
        }

        /// <summary>
        /// Depending on the choice, an entry with an action and no sub-choices is animated as the
        /// final pick, one with sub-choices opens a new column, and a back entry returns one
        /// column. Every button is made untouchable first so no second tap lands while animations
        /// run.
        /// </summary>
        public void TapChoice(ChoiceDisplay choice, ChoiceButton button, bool replay = false)
        {
            button.IsTouchable = false;
            for (int i = 0; i < _choiceGrid.ChildCount; i++)
            {
                if (_choiceGrid.GetChildAt(i) is ChoiceButton cb)
                {
                    cb.IsTouchable = false;
                }
            }
            if (choice.Action != null && choice.SubChoices.Count == 0 && !choice.IsBackNavigation)
            {
                var am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);
                AnimatorSet set = new AnimatorSet();
                var grow1 = ObjectAnimator.OfFloat(button, "scaleX", 1, 1.1f);
                var grow2 = ObjectAnimator.OfFloat(button, "scaleY", 1, 1.1f);
                var downscale1 = ObjectAnimator.OfFloat(button, "scaleX", 1.1f, 1);
                var downscale2 = ObjectAnimator.OfFloat(button, "scaleY", 1.1f, 1);
                // grow1 and grow2 run together, then downscale1 and downscale2 together, giving a
                // brief 1.1 scale pulse.
                set.Play(grow1).Before(downscale1);
                set.Play(grow1).With(grow2);
                set.Play(downscale1).With(downscale2);
                set.SetInterpolator(new AccelerateDecelerateInterpolator());
                if (am.IsTouchExplorationEnabled)
                {
                    set.SetDuration(10);
                }
                else
                {
                    set.SetDuration(10);
                }
                set.Start();
                set.AnimationEnd += (object sender, System.EventArgs e) =>
                {
                    var context = Context;
                    // The pick is replaced by a content box showing the choice's SelectedText at
                    // the button's place in the current column; the button is only hidden here and
                    // removed later.
                    var text = new Textbox() { Id = "na", Type = choice.BoxType, Effect = TextBoxEffect.None, ProcessedText = choice.SelectedText, AllowTapToContinue = false, AppendPauseBarSpace = false };
                    var chosen = new ContentBox(context, text, ScreenUtil.WidthPixels, false);

                    var parentLayout = (RelativeLayout)button.Parent;
                    var chosenLayout = new RelativeLayout.LayoutParams((ViewGroup.MarginLayoutParams)chosen.LayoutParameters);
                    chosenLayout.TopMargin = 0;
                    chosenLayout.BottomMargin = 0;
                    chosen.LayoutParameters = chosenLayout;
                    chosen.SetX(_currentOffset);
                    chosen.SetY(button.GetY());
                    parentLayout.AddView(chosen);
                    button.Alpha = 0;
                    // Posted so chosen has been laid out before its Y is read and animated to the
                    // top.
                    Post(() =>
                    {
                        AnimatorSet selectedSet = new AnimatorSet();
                        var moveSelected = ObjectAnimator.OfFloat(chosen, "y", chosen.GetY(), 0);
                        // Every other child of the grid, in every column, fades while the chosen
                        // box slides to the top.
                        for (int i = 0; i < parentLayout.ChildCount; i++)
                        {
                            var child = parentLayout.GetChildAt(i);
                            if (child != chosen)
                            {
                                var fadeOut = ObjectAnimator.OfFloat(child, "alpha", child.Alpha, 0.0f);
                                selectedSet.Play(moveSelected).With(fadeOut);
                            }
                        }
                        if (am.IsTouchExplorationEnabled)
                        {
                            selectedSet.SetDuration(10);
                        }
                        else
                        {
                            selectedSet.SetDuration(300);
                        }
                        selectedSet.AnimationEnd += (object s, System.EventArgs args) =>
                        {
                            // Removing from the end keeps the lower indexes valid during the loop.
                            for (int i = parentLayout.ChildCount - 1; i >= 0; i--)
                            {
                                var child = parentLayout.GetChildAt(i);
                                if (child != chosen)
                                {
                                    parentLayout.RemoveView(child);
                                }
                            }
                            chosen.TranslationY = 0;
                            // The grid shrinks to the chosen box; the action runs and Finished is
                            // raised only after this cleanup.
                            _choiceGrid.LayoutParameters.Height = chosen.Height;
                            choice.ExecuteChoiceMadeAction();
                            Finished?.Invoke(this, null);
                        };
                        selectedSet.Start();
                    });
                };
            } 
            else if (choice.SubChoices.Count > 0) // open submenu
            {
                var am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);
                // Pushed before the column is added so GetChoicesMadePath includes this submenu.
                _recordedSubChoices.Push(choice.Text);
                // The back entry carries the parent's text and goes first in the new column;
                // copying the list keeps it out of choice.SubChoices, but the loop below sets
                // Level on the shared sub-choice objects.
                var back = new ChoiceDisplay(choice.Text ?? "");
                back.IsBackNavigation = true;
                var newSubChoices = new List<ChoiceDisplay>(choice.SubChoices);
                newSubChoices.Insert(0, back);
                foreach(var nsc in newSubChoices)
                {
                    nsc.Level = choice.Level + 1;
                }
                // Level and offset advance before AddChoices so the new column lands one screen
                // width to the right and its Tags carry the new level.
                _currentLevel++;
                _currentOffset += ScreenUtil.WidthPixels;
                AddChoices(newSubChoices, _currentOffset);
                // On replay the frame jumps to the column without animation and the method returns
                // before the loop below, so the new column's buttons stay touchable.
                if (replay)
                {
                    Post(() =>
                    {
                        this.ScrollTo(_currentOffset, ScrollY);
                        EnsureOnlyAccessibilitySwipeCurrent();
                    });
                    return;
                }

                // Buttons just created by AddChoices are touchable, so they are disabled again
                // until the scroll ends.
                for (int i = 0; i < _choiceGrid.ChildCount; i++)
                {
                    if (_choiceGrid.GetChildAt(i) is ChoiceButton cb)
                    {
                        cb.IsTouchable = false;
                    }
                }

                ObjectAnimator animator = ObjectAnimator.OfInt(this, "scrollX", ScrollX, _currentOffset);
                if (am.IsTouchExplorationEnabled)
                {
                    animator.SetDuration(10);
                } else
                {
                    animator.SetDuration(290);
                }
                animator.AnimationEnd += (object s, System.EventArgs e) =>
                {
                    for (int i = 0; i < _choiceGrid.ChildCount; i++)
                    {
                        if (_choiceGrid.GetChildAt(i) is ChoiceButton cb)
                        {
                            cb.IsTouchable = true;
                        }
                    }
                    EnsureOnlyAccessibilitySwipeCurrent();
                };
                // Started on a later pass so the new buttons are attached before scrolling.
                Post(() =>
                {
                    animator.Start();
                });
            }
            else if (choice.IsBackNavigation) // go back
            {
                var am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);
                // Level, offset and the recorded stack step back together; the popped text is kept
                // to return accessibility focus to the button that opened the closed submenu.
                _currentLevel--;
                _currentOffset -= ScreenUtil.WidthPixels;
                _previousNavigationChoice = _recordedSubChoices.Pop();
                // Scrolls one width left of the current position; the closed column's buttons are
                // removed only when the scroll ends.
                ObjectAnimator animator = ObjectAnimator.OfInt(this, "scrollX", ScrollX, ScrollX - ScreenUtil.WidthPixels);
                if (am.IsTouchExplorationEnabled)
                {
                    animator.SetDuration(10);
                } else
                {
                    animator.SetDuration(290);
                }
                animator.AnimationEnd += ScrollBack_AnimationEnd;
                Post(() =>
                {
                    animator.Start();
                });
                // Reported at once for the parent column, whose buttons are still in the grid.
                HeightChangedCallback?.Invoke(Top + GetTrueBottom(_currentLevel) + Constants.BoxSpacing);
            }
        }

        /// <summary>
        /// With touch exploration on, hides buttons of lower columns from accessibility so swipe
        /// navigation stays in the visible column, then focuses that column's first non-back
        /// button. Children are appended in level order, so lower levels are handled before the
        /// loop breaks.
        /// </summary>
        private void EnsureOnlyAccessibilitySwipeCurrent()
        {
            var am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);
            if (am.IsTouchExplorationEnabled)
            {
                for (int i = 0; i < _choiceGrid.ChildCount; i++)
                {
                    var child = _choiceGrid.GetChildAt(i);
                    if (child is ChoiceButton cb && ((int)child.Tag / 100) < _currentLevel)
                    {
                        child.ImportantForAccessibility = ImportantForAccessibility.No; 
                    }
                    if (_choiceGrid.GetChildAt(i) is ChoiceButton cbSel && (int)cbSel.Tag / 100 == _currentLevel 
                        && cbSel.ContentDescription != null && !cbSel.ContentDescription.StartsWith(Lang.AccessibilityChoiceBack))
                    {
                        Post(() =>
                        {
                            cbSel.SendAccessibilityEvent(EventTypes.ViewFocused);
                        });
                        break;
                    }
                }
            }
        }

        private void ScrollBack_AnimationEnd(object? sender, System.EventArgs e)
        {
            // Collected first and removed afterwards so removals don't shift indexes during the
            // scan.
            var removed = new List<View>();
            for (int i = 0; i < _choiceGrid.ChildCount; i++)
            {
                var child = _choiceGrid.GetChildAt(i);
                if (child != null)
                {
                    if (child is ChoiceButton cb)
                    {
                        cb.IsTouchable = true;
                    }
                    // Drops the column just closed and anything above it.
                    if ((int)child.Tag / 100 > _currentLevel)
                    {
                        removed.Add(child);
                    }
                }
            }
            foreach (var r in removed)
            {
                _choiceGrid.RemoveView(r);
            }
            var am = (AccessibilityManager)Context.GetSystemService(Context.AccessibilityService);
            if (am.IsTouchExplorationEnabled)
            {
                for (int i = 0; i < _choiceGrid.ChildCount; i++)
                {
                    var child = _choiceGrid.GetChildAt(i);
                    // Makes the parent column reachable again, since
                    // EnsureOnlyAccessibilitySwipeCurrent hid it when the submenu opened, and
                    // focuses the button whose text matches the closed submenu.
                    if (child is ChoiceButton cb && (int)child.Tag / 100 == _currentLevel)
                    {
                        cb.ImportantForAccessibility = ImportantForAccessibility.Yes;
                        if (cb.Text.Trim() == _previousNavigationChoice.Trim())
                        {
                            cb.Post(() => {
                                cb.SendAccessibilityEvent(EventTypes.ViewFocused);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highest Bottom among one level's buttons, or 0 if it has none; buttons ending at 120,
        /// 240 and 360 give 360. Because columns share rows, this measures one column where the
        /// grid height would give the tallest.
        /// </summary>
        private int GetTrueBottom(int level)
        {
            var currentBottom = 0;
            for (int i = 0; i < _choiceGrid.ChildCount; i++)
            {
                if (_choiceGrid.GetChildAt(i) is ChoiceButton cb && ((int)cb.Tag / 100) == level)
                {
                    if (cb.Bottom > currentBottom)
                    {
                        currentBottom = cb.Bottom;
                    }
                }
            }
            return currentBottom;
        }
    }
}
