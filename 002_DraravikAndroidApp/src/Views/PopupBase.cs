/*
 * Base popup window for the app's dialogs. Subclasses pass a layout resource, which is inflated as
 * the content and must contain a closeButton view. The constructor sizes the window, chooses
 * animation or focus depending on whether touch exploration is on, and wires the close button to
 * call the Closing hook and then Dismiss. Show posts to the main looper, displays the popup, and
 * calls Showing. After layout it moves accessibility focus to the content and to any view tagged
 * heading.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Java.Lang;
using Draravik.AndroidApp.Shared;
using System;
using Constants = Draravik.AndroidApp.Shared.Constants;
using Exception = System.Exception;
using String = System.String;

namespace Draravik.AndroidApp.Views
{
    public class PopupBase : PopupWindow
    {
        #region Constructors

        /// <summary>
        /// A width or height of 0 selects the default: the screen width minus Constants.Margin, and
        /// the screen height minus the top safe inset and Constants.Margin. The application context
        /// is cast to Shared.Global, so the cast throws if the app's Application object is of
        /// another type.
        /// </summary>
        public PopupBase(Context context, View parentView, int innerViewId, int width = 0, int height = 0)
            : base(context)
        {
            // Set some main properties
            Global = (Shared.Global)context.ApplicationContext;
            Context = context;
            ParentView = parentView;
            Width = width;
            if (Width == 0)
                Width = ScreenUtil.WidthPixels - Constants.Margin;
            Height = height;
            if (Height == 0)
                Height = ScreenUtil.HeightPixels - ScreenUtil.SafeInsetTopPx - Constants.Margin;
            // With touch exploration on, the popup takes focus so a screen reader can move into
            // it, and no open animation is set. Otherwise it animates and stays unfocusable.
            if (!((context.GetSystemService(Context.AccessibilityService) as AccessibilityManager).IsTouchExplorationEnabled))
            {
                AnimationStyle = Resource.Style.PopupAnimation;
                Focusable = false;
            }
            else
                Focusable = true;

            SetBackgroundDrawable(null);

            // Inflate
            var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            ContentView = layoutInflater.Inflate(innerViewId, null);

            // Wire up close button
            var closeButton = (ImageButton)ContentView.FindViewById(Resource.Id.closeButton);
            // The inflated layout must include a closeButton; otherwise the lookup above yields
            // null and this line fails.
            closeButton.ContentDescription = Lang.Close;
            // This handler is the only place where Closing runs before Dismiss. Code that calls
            // Dismiss directly skips the hook.
            closeButton.Click += (sender, args) =>
            {
                Closing();
                Dismiss();
            };

            // Set default properties.
            OutsideTouchable = false;

            TouchIntercepted += (obj, e) =>
            {
                // A touch outside the sender's bounds, for example x = -5 or x greater than its
                // width, is marked handled and consumed. Touches inside the bounds pass on
                // normally.
                if (e.Event.GetX() < 0 || e.Event.GetX() > (obj as ViewGroup).Width)
                    e.Handled = true;
                else if (e.Event.GetY() < 0 || e.Event.GetY() > (obj as ViewGroup).Height)
                    e.Handled = true;
                else
                    e.Handled = false;
            };
            
        }

        #endregion

        /// <summary>
        /// With a safe inset of 81 px, the vertical offset is 40, because of integer division.
        /// </summary>
        public void Show()
        {
            // Shifts the pop-up down by half the top safe inset, in pixels.
            Show(GravityFlags.Center, 0, ScreenUtil.SafeInsetTopPx / 2);
        }

        public void Show(GravityFlags gravityFlags, int x, int y)
        {
            // Posting to the main looper lets callers on any thread show the popup. Showing runs
            // right after ShowAtLocation.
            new Handler(Looper.MainLooper).Post(() =>
            {
                // Show
                ShowAtLocation(ParentView, gravityFlags, x, y);
                Showing();

                // Set screen reader announcements and focus. Need to be run 
                // after the popup is rendered.
                ContentView.Post(() =>
                {
                    ContentView.SendAccessibilityEvent(EventTypes.ViewAccessibilityFocused);

                    View headingItem = ContentView.FindViewWithTag("heading");
                    headingItem?.SendAccessibilityEvent(EventTypes.ViewFocused);
                });
            });
        }

        protected virtual void Showing()
        {
        }

        protected virtual void Closing()
        {
        }

        #region Properties

        protected Shared.Global Global { get; }
        protected Context Context { get; }
        protected View ParentView { get; }
        #endregion
    }
}
