/*
 * A styled button for story choices and popup options; the constructor sets its font, text size,
 * color, background and shadow. It then builds margin layout params from an optional width.
 * SetupLayout adds padding and, for forward or back choice types, an arrow drawable on the
 * matching side. IsTouchable lets callers turn off touch handling without disabling the view.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
    public class ChoiceButton : AppCompatButton
    {
        /// <summary>
        /// When false, OnTouchEvent returns false without passing the event on, so presses are not
        /// handled and Click does not fire.
        /// </summary>
        public bool IsTouchable { get; set; } = true;

        private readonly TextBoxType _type;

        public ChoiceButton(Context context, TextBoxType type, string text, int width = -1) : base(context)
        {
            _type = type;
            Text = text;

            SetBackgroundResource(Resource.Drawable.story_choice_normal);
            Typeface font = ResourcesCompat.GetFont(Context, Resource.Font.lato);
            SetTypeface(font, TypefaceStyle.Normal);
            var textSize = Constants.TextSizePx;
            SetTextSize(Android.Util.ComplexUnitType.Px, textSize);
            SetTextColor(new Color(0, 0, 0));
            Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
            Elevation = Constants.BoxShadowElevation;

            // A width of -1 equals MatchParent and is passed through unchanged. An explicit width
            // loses both side margins so that the width plus the margins fits it; for example,
            // 1080 with a 20 px margin gives 1040.
            if (width != -1)
            {
                width -= Constants.Margin * 2;
            }

            // The bottom margin spaces stacked choice buttons apart; the top margin is zero.
            LayoutParameters = new ViewGroup.MarginLayoutParams(width, ViewGroup.LayoutParams.WrapContent)
            {
                LeftMargin = Constants.Margin,
                RightMargin = Constants.Margin,
                TopMargin = 0,
                BottomMargin = Constants.ChoiceButtonSpacing
            };

            SetupLayout();
        }

        private void SetupLayout()
        {
            var paddingLeft = Constants.BoxPadding + Constants.BoxPaddingExtra;
            var paddingRight = Constants.BoxPadding + Constants.BoxPaddingExtra;
            var paddingTop = Constants.BoxPadding;
            var paddingBottom = Constants.BoxPadding;

            // Other types, such as Button, get no arrow and keep only the padding.
            if (_type == TextBoxType.ChoiceForward)
            {
                var arrow = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.story_box_arrow_right, null);
                // SetCompoundDrawables uses these explicit bounds rather than the drawable's own
                // size: a box 10 dp wide and 16 dp high, starting 5 dp in.
                arrow.SetBounds(ScreenUtil.DpToPx(5), 0, ScreenUtil.DpToPx(15), ScreenUtil.DpToPx(16));
                SetCompoundDrawables(null, null, arrow, null);
            }

            if (_type == TextBoxType.ChoiceBack)
            {
                var arrow = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.story_box_arrow_left, null);
                // Running from -5 to 5 dp pushes the left arrow half outside its slot, and the
                // drawable padding keeps 8 dp between the arrow and the text.
                arrow.SetBounds(ScreenUtil.DpToPx(-5), 0, ScreenUtil.DpToPx(5), ScreenUtil.DpToPx(16));
                SetCompoundDrawables(arrow, null, null, null);
                CompoundDrawablePadding = ScreenUtil.DpToPx(8);
            }

            SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!IsTouchable)
                return false;

            return base.OnTouchEvent(e);
        }
    }
}
