// Stand-in for the Android platform (AndroidX AppCompat, ConstraintLayout, Core, ViewPager): only
// the members the app calls.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }
    }

    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }
    }

    public class AppCompatImageButton : ImageButton
    {
        public AppCompatImageButton(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override ViewGroup.LayoutParams AdaptLayoutParams(ViewGroup.LayoutParams source)
        {
            if (source is LayoutParams own)
                return own;
            return source == null ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(source);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(LayoutParams source) : base(source)
            {
                TopToTop = source.TopToTop;
                TopToBottom = source.TopToBottom;
                BottomToBottom = source.BottomToBottom;
                BottomToTop = source.BottomToTop;
                LeftToLeft = source.LeftToLeft;
                RightToRight = source.RightToRight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public int TopToTop { get; set; } = -1;
            public int TopToBottom { get; set; } = -1;
            public int BottomToBottom { get; set; } = -1;
            public int BottomToTop { get; set; } = -1;
            public int LeftToLeft { get; set; } = -1;
            public int RightToRight { get; set; } = -1;
        }
    }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
    }

    public class DisplayCutoutCompat : Java.Lang.Object
    {
        public int SafeInsetTop { get; internal set; }
    }

    public class WindowInsetsCompat : Java.Lang.Object
    {
        public DisplayCutoutCompat DisplayCutout { get; internal set; }
    }

    public class AccessibilityDelegateCompat : Java.Lang.Object
    {
        public virtual bool OnRequestSendAccessibilityEvent(ViewGroup host, Android.Views.View child, AccessibilityEvent e) => true;
    }

    public static class ViewCompat
    {
        /// <summary>
        /// As the first layout pass does, the listener gets the window insets once, soon after.
        /// </summary>
        public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener)
        {
            // The insets passed have a null DisplayCutout, unlike a device, which reports the
            // cutout when the screen has one.
            Looper.MainLooper.Enqueue(() => listener.OnApplyWindowInsets(v, new WindowInsetsCompat()), 0);
        }

        /// <summary>
        /// Returns the insets unchanged without applying them to the view, unlike AndroidX, which
        /// passes them to the view's own handling.
        /// </summary>
        public static WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets) => insets;

        public static void SetAccessibilityDelegate(Android.Views.View v, AccessibilityDelegateCompat @delegate)
        {
            if (v is ViewGroup group)
                group.AccessibilityEventFilter = (child, e) => @delegate.OnRequestSendAccessibilityEvent(group, child, e);
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        public static Typeface GetFont(Context context, int id)
        {
            Android.Host.Device.Resources.File("font", id);
            // Returns a new default Typeface whatever the font resource is, unlike AndroidX, which
            // returns the typeface loaded from it.
            return new Typeface();
        }

        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id);
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        /// <summary>
        /// Returns null when not overridden, unlike AndroidX, whose base InstantiateItem throws
        /// UnsupportedOperationException.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
    }

    /// <summary>
    /// Shows one page at a time: the child that the adapter gives for the current item.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private readonly List<Java.Lang.Object> _items = new List<Java.Lang.Object>();
        private int _currentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _items.Clear();
                // Every page is made at once, and a null adapter throws here, unlike ViewPager,
                // which accepts null and makes only the current page and its neighbours.
                for (var i = 0; i < value.Count; i++)
                    _items.Add(value.InstantiateItem(this, i));
            }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set
            {
                if (_currentItem == value)
                    return;
                // The value is not clamped to the page count, unlike ViewPager, which clamps it to
                // the adapter's range.
                _currentItem = value;
                PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
            }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>
        /// Whether a child is the page on show; without an adapter every child shows.
        /// </summary>
        internal bool IsShowing(Android.Views.View child)
        {
            return _adapter == null || _currentItem >= _items.Count || _adapter.IsViewFromObject(child, _items[_currentItem]);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}
