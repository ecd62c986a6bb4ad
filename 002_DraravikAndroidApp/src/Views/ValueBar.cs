/*
 * Horizontal bar, 20 dp high, with a bordered background and an inner view whose width shows
 * Current as a share of Max. Setting Current posts the width change, so the change uses the
 * measured width once layout has run.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
    public class ValueBar : RelativeLayout
    {
        private View _bar;

        private float _current;
        /// <summary>
        /// Each set resizes the bar.
        /// </summary>
        public float Current
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
                SetValue(_current);
            }
        }

        /// <summary>
        /// Full-scale value: Current equal to Max fills the bar.
        /// </summary>
        public float Max { get; set; } = 100;

        public ValueBar(Context context) : base(context)
        {
            Init();
        }

        public ValueBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public ValueBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public ValueBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected ValueBar(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        /// <summary>
        /// The width is MeasuredWidth × value / Max, rounded: a 400 px bar with Max 100 and value
        /// 25 gives 100 px. Any positive result below 20 dp is raised to 20 dp so small values stay
        /// visible.
        /// </summary>
        private void SetValue(float value)
        {
            Post(() =>
            {
                var newWidth = (int)Math.Round(MeasuredWidth * (value / Max));

                // A value of zero or less empties a measured bar; an unmeasured one is left as it
                // is.
                if (newWidth > 0)
                {
                    var min = ScreenUtil.DpToPx(20);
                    if (newWidth < min)
                    {
                        newWidth = min;
                    }
                    _bar.LayoutParameters.Width = newWidth;
                    _bar.SetMinimumWidth(newWidth);
                }
                else if (MeasuredWidth > 0)
                {
                    _bar.LayoutParameters.Width = 0;
                    _bar.SetMinimumWidth(0);
                }
            });
        }

        private void Init()
        {
            Background = Context.GetDrawable(Resource.Drawable.progress_border);
            // The height is fixed at 20 dp, while the constraint parameters start at 0 by 0.
            LayoutParameters = new ConstraintLayout.LayoutParams(0, 0) { Height = ScreenUtil.DpToPx(20) };

            _bar = new View(Context);
            _bar.Background = Context.GetDrawable(Resource.Drawable.progress);
            // The inner bar starts at the 20 dp minimum width until a value is set.
            _bar.LayoutParameters = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(20), 0) { Height = ScreenUtil.DpToPx(20) };
            AddView(_bar);

        }
    }
}
