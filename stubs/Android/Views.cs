// Stand-in for the Android platform (Android.Views, Android.Views.Accessibility,
// Android.Views.Animations): only the members the app calls. Views hold their state; nothing is
// drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Center = 17
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum ImportantForAccessibility
    {
        Yes = 1,
        No = 2
    }

    public enum TextAlignment
    {
        Center = 4
    }

    public enum OverScrollMode
    {
        Never = 2
    }

    public interface IViewParent
    {
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View(null);

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
    }

    public enum LayoutInDisplayCutoutMode
    {
        Default = 0,
        ShortEdges = 1
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
        ImmersiveSticky = 4096
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(float x, float y)
        {
            _x = x;
            _y = y;
        }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public class View : Java.Lang.Object, IViewParent
    {
        private static int _nextGeneratedId = 1;
        private string _contentDescription;
        private EventHandler _click;
        private readonly object _eventLock = new object();

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : this(Device.Application)
        {
        }

        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref _nextGeneratedId);

        public Context Context { get; }
        public Resources Resources => Device.Resources;
        public int Id { get; set; } = -1;
        public float Alpha { get; set; } = 1f;
        public float Elevation { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public bool Focusable { get; set; }
        public bool Enabled { get; set; } = true;
        public string ContentDescription { get => _contentDescription; set => _contentDescription = value; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        /// <summary>
        /// Width and Height are the positive layout-param sizes only, so MatchParent, WrapContent
        /// or no params give 0; there is no measure or layout pass as on Android.
        /// </summary>
        public int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : 0;
        public int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 0;
        public int MeasuredWidth => Width;
        /// <summary>
        /// Top and Bottom come from the value given to SetY, not from a layout position inside the
        /// parent.
        /// </summary>
        public int Top => (int)_y;
        public int Bottom => (int)_y + Height;
        public ViewStates Visibility { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public float TranslationY { get; set; }
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public OverScrollMode OverScrollMode { get; set; }
        public bool VerticalFadingEdgeEnabled { get; set; }
        public int MinimumWidth { get; private set; }
        public Drawable Background { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        internal float X { get; private set; }
        private float _y;

        protected virtual float TopFadingEdgeStrength => 0f;

        protected virtual float BottomFadingEdgeStrength => 0f;

        public event EventHandler Click
        {
            add { lock (_eventLock) _click += value; }
            remove { lock (_eventLock) _click -= value; }
        }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// A tap: the touch handler may refuse it, as a disabled view does.
        /// </summary>
        internal virtual bool PerformClick()
        {
            if (!Enabled || !OnTouchEvent(new MotionEvent(0, 0)))
                return false;
            EventHandler handler;
            lock (_eventLock)
                handler = _click;
            handler?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal bool HasClickHandler
        {
            get
            {
                lock (_eventLock)
                    return _click != null;
            }
        }

        internal void RaiseLayoutChange() => LayoutChange?.Invoke(this, new LayoutChangeEventArgs(Bottom));

        public void SetBackgroundResource(int resid)
        {
            Background = Resources.GetDrawable(resid);
        }

        /// <summary>
        /// Padding is dropped in this stub, whereas Android stores it and uses it in measuring and
        /// drawing.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        /// <summary>
        /// As on a device, a view of an activity that is gone no longer runs what is posted to it.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            if (!(Context is Android.App.Activity activity) || Device.Activities.Contains(activity))
                Looper.MainLooper.Enqueue(action, delayMillis);
            return true;
        }

        public void ClearAnimation()
        {
        }

        /// <summary>
        /// The action and arguments are ignored and true is always returned; Android performs the
        /// action and reports whether it was handled.
        /// </summary>
        public bool PerformAccessibilityAction(Accessibility.Action action, Bundle arguments) => true;

        /// <summary>
        /// As on a device, events go out only while an accessibility service listens.
        /// </summary>
        public void SendAccessibilityEvent(Accessibility.EventTypes eventType)
        {
            if (Device.TouchExploration && Parent is ViewGroup group)
                group.RequestSendAccessibilityEvent(this, new Accessibility.AccessibilityEvent(eventType));
        }

        /// <summary>
        /// The minimum height is dropped, while SetMinimumWidth below is kept in MinimumWidth.
        /// </summary>
        public void SetMinimumHeight(int minHeight)
        {
        }

        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void SetX(float x) => X = x;

        public void SetY(float y) => _y = y;

        public float GetY() => _y;

        public void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        /// <summary>
        /// Fading edges are not drawn here, so the length is ignored.
        /// </summary>
        public void SetFadingEdgeLength(int length)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => true;

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public View FindViewById(int id) => FindViewById<View>(id);

        public T FindViewById<T>(int id) where T : View
        {
            return Traverse().FirstOrDefault(v => v.Id == id) as T;
        }

        public View FindViewWithTag(Java.Lang.Object tag)
        {
            return Traverse().FirstOrDefault(v => v.Tag != null && v.Tag.Equals(tag));
        }

        /// <summary>
        /// This view and every view below it, depth first.
        /// </summary>
        internal IEnumerable<View> Traverse()
        {
            yield return this;
            if (this is ViewGroup group)
            {
                foreach (var child in group.Children.ToArray())
                foreach (var v in child.Traverse())
                    yield return v;
            }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e)
            {
                Event = e;
            }

            public MotionEvent Event { get; }
            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int bottom)
            {
                Bottom = bottom;
            }

            public int Bottom { get; }
        }
    }

    public class ViewGroup : View
    {
        internal List<View> Children { get; } = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => Children.Count;

        internal Func<View, Accessibility.AccessibilityEvent, bool> AccessibilityEventFilter { get; set; }

        public virtual void AddView(View child)
        {
            // Android throws IllegalStateException when the child already has a parent; this stub
            // adds it again without a check.
            child.LayoutParameters = AdaptLayoutParams(child.LayoutParameters);
            Children.Add(child);
            child.Parent = this;
            // The layout change is raised at once on every add, not after a later layout pass as
            // on Android.
            RaiseLayoutChange();
        }

        public void AddView(View child, int index)
        {
            AddView(child);
            Children.Remove(child);
            // An index past the end is clamped to an append, whereas Android throws; an index of
            // -1, which appends on Android, makes List.Insert throw here.
            Children.Insert(Math.Min(index, Children.Count), child);
        }

        /// <summary>
        /// Gives a child the params type of this layout, keeping params of that type as they are.
        /// </summary>
        internal virtual LayoutParams AdaptLayoutParams(LayoutParams source)
        {
            return source ?? new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public void RemoveView(View view)
        {
            if (Children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in Children)
                child.Parent = null;
            Children.Clear();
        }

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        /// <summary>
        /// Clipping flags are ignored, since nothing is drawn.
        /// </summary>
        public void SetClipChildren(bool clipChildren)
        {
        }

        public void SetClipToPadding(bool clipToPadding)
        {
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        internal bool RequestSendAccessibilityEvent(View child, Accessibility.AccessibilityEvent e)
        {
            if (AccessibilityEventFilter != null && !AccessibilityEventFilter(child, e))
                return false;
            return !(Parent is ViewGroup group) || group.RequestSendAccessibilityEvent(this, e);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Add(listener);
            // A layout pass follows soon after the view tree changes.
            Looper.MainLooper.Enqueue(() =>
            {
                if (_listeners.Contains(listener))
                    listener.OnGlobalLayout();
            }, 0);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Remove(listener);

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator X(float value)
        {
            // The position is set at once, and SetDuration and Start do nothing, so no animation
            // runs over time as on Android.
            _view.SetX(value);
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration) => this;

        public void Start()
        {
        }
    }

    /// <summary>
    /// Builds view trees from the app's Resources/layout XML files.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = Device.AndroidNs;
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// With a non-null root, Android's Inflate attaches the view and returns the root; this
        /// stub attaches it but returns the inflated view itself.
        /// </summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var path = Device.Resources.File("layout", resource);
            var view = Build(XDocument.Load(path).Root, root);
            root?.AddView(view);
            return view;
        }

        private View Build(XElement element, ViewGroup parent)
        {
            var view = Create(element.Name.LocalName);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = Device.Resources.Identifier("id", id.Substring(id.IndexOf('/') + 1));

            // Only "gone" and "invisible" are read; any other value leaves the view Visible.
            switch ((string)element.Attribute(AndroidNs + "visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }

            if (view is Widget.LinearLayout linear && (string)element.Attribute(AndroidNs + "orientation") == "vertical")
                linear.Orientation = Widget.Orientation.Vertical;
            if (view is Widget.ProgressBar bar && element.Attribute(AndroidNs + "max") != null)
                bar.Max = (int)element.Attribute(AndroidNs + "max");

            view.LayoutParameters = new ViewGroup.MarginLayoutParams(
                Size((string)element.Attribute(AndroidNs + "layout_width")),
                Size((string)element.Attribute(AndroidNs + "layout_height")));
            if (parent != null)
                view.LayoutParameters = parent.AdaptLayoutParams(view.LayoutParameters);

            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                    group.AddView(Build(child, group));
            }

            return view;
        }

        private static int Size(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                default:
                    return (int)Device.Resources.ToPixels(value);
            }
        }

        private View Create(string tag)
        {
            switch (tag)
            {
                case "Button": return new AndroidX.AppCompat.Widget.AppCompatButton(_context);
                case "TextView": return new AndroidX.AppCompat.Widget.AppCompatTextView(_context);
                case "ImageButton": return new AndroidX.AppCompat.Widget.AppCompatImageButton(_context);
                case "ImageView": return new Widget.ImageView(_context);
                case "LinearLayout": return new Widget.LinearLayout(_context);
                case "FrameLayout": return new Widget.FrameLayout(_context);
                case "RelativeLayout": return new Widget.RelativeLayout(_context);
                case "ScrollView": return new Widget.ScrollView(_context);
                case "ProgressBar": return new Widget.ProgressBar(_context);
                case "SeekBar": return new Widget.SeekBar(_context);
                case "Switch": return new Widget.Switch(_context);
                case "Space": return new Widget.Space(_context);
                case "View": return new View(_context);
                case "androidx.constraintlayout.widget.ConstraintLayout": return new AndroidX.ConstraintLayout.Widget.ConstraintLayout(_context);
                case "androidx.viewpager.widget.ViewPager": return new AndroidX.ViewPager.Widget.ViewPager(_context);
            }

            // A custom view is matched by full type name ignoring case and built with a (Context,
            // null) constructor; Android matches the class name exactly and passes the real
            // attribute set.
            var type = Device.Application.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t));
            if (type == null)
                throw new InvalidOperationException("InflateException: Error inflating class " + tag);
            return (View)Activator.CreateInstance(type, _context, null);
        }
    }
}

namespace Android.Views.Accessibility
{
    public enum EventTypes
    {
        ViewFocused = 8,
        ViewAccessibilityFocused = 32768
    }

    public enum Action
    {
        AccessibilityFocus = 64
    }

    public class AccessibilityEvent : Java.Lang.Object
    {
        internal AccessibilityEvent(EventTypes eventType)
        {
            EventType = eventType;
        }

        public EventTypes EventType { get; }
    }

    /// <summary>
    /// Touch exploration is on when the host turns on TalkBack, the one spoken-feedback service.
    /// </summary>
    public class AccessibilityManager : Java.Lang.Object
    {
        public bool IsTouchExplorationEnabled => Device.TouchExploration;

        public IList<Android.AccessibilityServices.AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags feedbackTypeFlags)
        {
            var services = new List<Android.AccessibilityServices.AccessibilityServiceInfo>();
            if (Device.TouchExploration)
                services.Add(new Android.AccessibilityServices.AccessibilityServiceInfo { Id = "com.google.android.marvin.talkback/.TalkBackService" });
            return services;
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>
    /// These interpolators carry no curve; nothing here animates over time.
    /// </summary>
    public class DecelerateInterpolator : Java.Lang.Object, ITimeInterpolator
    {
    }

    public class AccelerateInterpolator : Java.Lang.Object, ITimeInterpolator
    {
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, ITimeInterpolator
    {
    }

    public class LinearInterpolator : Java.Lang.Object, ITimeInterpolator
    {
    }
}

namespace Android.AccessibilityServices
{
    [Flags]
    public enum FeedbackFlags
    {
        SpokenFeedback = 1
    }

    public class AccessibilityServiceInfo : Java.Lang.Object
    {
        public string Id { get; internal set; }
    }
}
