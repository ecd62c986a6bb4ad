// Stand-in for the Android platform (Android.Widget): only the members the app calls. Views hold
// their state; nothing is drawn.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Vertical = 1
    }

    public enum LayoutRules
    {
        Below = 3,
        AlignParentTop = 10
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public void SetGravity(GravityFlags gravity)
        {
        }

        internal override ViewGroup.LayoutParams AdaptLayoutParams(ViewGroup.LayoutParams source)
        {
            if (source is LayoutParams own)
                return own;
            return source == null ? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent) : new LayoutParams(source);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(MarginLayoutParams source) : base(source)
            {
            }

            public void AddRule(LayoutRules verb)
            {
            }

            public void AddRule(LayoutRules verb, int subject)
            {
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public GravityFlags Gravity { get; set; }
        public Paint Paint { get; } = new Paint();
        public IMovementMethod MovementMethod { get; set; }
        public bool LinksClickable { get; set; }
        public int CompoundDrawablePadding { get; set; }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            // Only the plain string is kept. Spans such as links are dropped, while Android keeps
            // them in the shown text.
            Text = text?.ToString();
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }

        public void SetTextColor(Color color)
        {
        }

        public void SetShadowLayer(float radius, float dx, float dy, Color color)
        {
        }

        public void SetWidth(int pixels)
        {
        }

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
        }

        public enum BufferType
        {
            Spannable = 1
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// A tap toggles the button.
        /// </summary>
        internal override bool PerformClick()
        {
            // A disabled button refuses the tap and keeps its state. Android's performClick
            // toggles it anyway.
            if (!Enabled)
                return false;
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Matrix ImageMatrix { get; set; }

        public void SetImageBitmap(Bitmap bm)
        {
        }

        public void SetImageResource(int resId) => Resources.GetDrawable(resId);

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        public enum ScaleType
        {
            Matrix = 0,
            FitXy = 1
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public int Max { get; set; } = 100;
        /// <summary>
        /// Any value is kept here, unlike Android, which clamps progress to the range up to Max.
        /// Only SeekBar clamps in this stub.
        /// </summary>
        public virtual int Progress { get; set; }
        public Drawable ProgressDrawable { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        private int _progress;

        public SeekBar(Context context) : base(context)
        {
        }

        public override int Progress
        {
            get => _progress;
            set
            {
                value = Math.Max(0, Math.Min(Max, value));
                if (value == _progress)
                    return;
                _progress = value;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(value));
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress)
            {
                Progress = progress;
            }

            public int Progress { get; }
        }
    }

    public class Space : View
    {
        public Space(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Shows and dismisses; the host lists the popups that are showing.
    /// </summary>
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(Context context)
        {
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public int AnimationStyle { get; set; }
        public bool Focusable { get; set; }
        public View ContentView { get; set; }
        public bool OutsideTouchable { get; set; }
        public float Elevation { get; set; }
        public bool IsShowing { get; private set; }

        public event EventHandler<View.TouchEventArgs> TouchIntercepted;

        public void SetBackgroundDrawable(Drawable background)
        {
        }

        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            if (AnimationStyle != 0)
                Device.Resources.Name("style", AnimationStyle);
            // Android ignores this call while the popup is already showing. Here a second call
            // lists it in Device.Popups again.
            IsShowing = true;
            Device.Popups.Add(this);
            Device.Log("popup shown: " + GetType().Name);
        }

        /// <summary>
        /// Closes the popup; the log keeps the texts it showed last.
        /// </summary>
        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Device.Popups.Remove(this);
            var texts = ContentView?.Traverse().OfType<TextView>().Select(t => t.Text).Where(t => t.Length > 0) ?? new string[0];
            Device.Log("popup closed: " + GetType().Name + " \"" + string.Join(" | ", texts) + "\"");
        }

    }
}
