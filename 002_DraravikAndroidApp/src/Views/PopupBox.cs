/*
 * Builds a simple message popup entirely in code. A ConstraintLayout holds a centered title, a
 * text body constrained below it, and a close button at the top right that stays invisible until
 * EnableCloseIcon is called. Callers set Title and Text, optionally add buttons with SetOk or
 * SetOkCancel, and then call Show, which centers the popup over ParentView. Every button path ends
 * in Close, which only dismisses the window; the OK buttons run the supplied action first. Touches
 * outside the content bounds are consumed.
 */
using Draravik.AndroidApp.Shared;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content.Resources;
using Java.Lang;
using System;
using Exception = System.Exception;
using String = System.String;

namespace Draravik.AndroidApp.Views
{
    public class PopupBox : PopupWindow
    {
        /// <summary>
        /// These fields hold the buttons most recently added by SetOk or SetOkCancel. Each call
        /// creates fresh buttons and overwrites these references.
        /// </summary>
        private Button _okButton;
        private Button _cancelButton;

        #region Constructors

        /// <summary>
        /// A width or height of 0 selects the default: the full screen width or height minus
        /// Constants.Margin. Unlike PopupBase, no top safe inset is subtracted.
        /// </summary>
        public PopupBox(Context context, View parentView, int width = 0, int height = 0)
            : base(context)
        {
            Context = context;
            ParentView = parentView;
            Width = width;
            if (Width == 0)
                Width = ScreenUtil.WidthPixels - Constants.Margin;
            Height = height;
            if (Height == 0)
                Height = ScreenUtil.HeightPixels - Constants.Margin;

            Focusable = true;
            AnimationStyle = Resource.Style.PopupAnimation;
            SetBackgroundDrawable(null);
            // Elevation is set in pixels, so 21 dp is converted first.
            Elevation = ScreenUtil.DpToPx(21);

            Layout = new ConstraintLayout(Context);
            // The layout needs an id because the children's constraints refer to it as their
            // parent.
            Layout.Id = View.GenerateViewId();
            ContentView = Layout;
            Layout.SetBackgroundResource(Resource.Drawable.popup_background);

            TitleView = new TextView(Context);
            TitleView.Id = View.GenerateViewId();
            TitleView.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.gentium_book_basic), TypefaceStyle.Normal);
            TitleView.SetTextSize(Android.Util.ComplexUnitType.Px, Layout.Resources.GetDimension(Resource.Dimension.HelpTitleFontSize));
            TitleView.SetTextColor(Color.Black);
            TitleView.Gravity = GravityFlags.Center;
            // A width of 0 with both left and right constraints stretches the title between the
            // parent's edges, minus margins. The top margin is 13 dp and the other margins are
            // Constants.Margin.
            var titleParams = new ConstraintLayout.LayoutParams(0, ConstraintLayout.LayoutParams.WrapContent);
            titleParams.SetMargins(Constants.Margin, ScreenUtil.DpToPx(13), Constants.Margin, Constants.Margin);
            titleParams.TopToTop = Layout.Id;
            titleParams.RightToRight = Layout.Id;
            titleParams.LeftToLeft = Layout.Id;
            TitleView.LayoutParameters = titleParams;
            Layout.AddView(TitleView);

            TextView = new TextView(Context);
            TextView.Id = View.GenerateViewId();
            TextView.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.gentium_book_basic_bold), TypefaceStyle.Normal);
            TextView.SetTextSize(Android.Util.ComplexUnitType.Px, Constants.TextSizePx);
            TextView.SetTextColor(Color.Black);
            TextView.Gravity = GravityFlags.Top | GravityFlags.Left;
            var helpParams = new ConstraintLayout.LayoutParams(0, ConstraintLayout.LayoutParams.WrapContent);
            helpParams.SetMargins(Constants.Margin, Constants.Margin, Constants.Margin, Constants.Margin);
            // Anchors the text below the title, which is why TitleView's id has to be generated
            // before this point.
            helpParams.TopToBottom = TitleView.Id;
            helpParams.RightToRight = Layout.Id;
            helpParams.LeftToLeft = Layout.Id;
            
            TextView.LayoutParameters = helpParams;
            Layout.AddView(TextView);

            CloseButton = new AppCompatButton(Context);
            CloseButton.SetBackgroundResource(Resource.Drawable.close);
            CloseButton.ContentDescription = Lang.Close;
            CloseButton.Id = View.GenerateViewId();
            // A 27 dp square pinned to the top right corner with 13 dp margins.
            var closeButtonParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(27), ScreenUtil.DpToPx(27));
            closeButtonParams.SetMargins(ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(13));
            closeButtonParams.TopToTop = Layout.Id;
            closeButtonParams.RightToRight = Layout.Id;
            CloseButton.LayoutParameters = closeButtonParams;
            // Invisible keeps the button hidden while it stays in the layout. EnableCloseIcon is
            // the only member here that shows it.
            CloseButton.Visibility = ViewStates.Invisible;
            CloseButton.Click += CloseButton_Click;
            Layout.AddView(CloseButton);

            // Set default properties.
            OutsideTouchable = false;

            // Uses the same rule as PopupBase: a touch with x or y outside the sender's width or
            // height is marked handled, and touches inside are left unhandled so child views
            // receive them.
            TouchIntercepted += (obj, e) =>
            {
                if (e.Event.GetX() < 0 || e.Event.GetX() > (obj as ViewGroup).Width)
                    e.Handled = true;
                else if (e.Event.GetY() < 0 || e.Event.GetY() > (obj as ViewGroup).Height)
                    e.Handled = true;
                else
                    e.Handled = false;
            };
        }
        #endregion

        public void EnableCloseIcon()
        {
            CloseButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Adds OK at the bottom left and Cancel at the bottom right. OK runs okAction and then
        /// closes, so the popup stays open if the action throws. Cancel closes without any
        /// callback. Calling this more than once adds more buttons to the layout.
        /// </summary>
        public void SetOkCancel(Action okAction)
        {
            // Okay button
            _okButton = new AppCompatButton(Context);
            _okButton.SetBackgroundResource(Resource.Drawable.button_nofill_approve);
            _okButton.Text = "OK";
            _okButton.Gravity = GravityFlags.Center;
            _okButton.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.gentium_book_basic_bold), TypefaceStyle.Normal);
            _okButton.SetTextSize(Android.Util.ComplexUnitType.Px, Layout.Resources.GetDimension(Resource.Dimension.ButtonFontSize));
            _okButton.SetTextColor(Color.Black);
            // A raw 10 px, not converted from dp like the window elevation.
            _okButton.Elevation = 10;
            // Each button's width is the screen width in dp divided by 2.7, then converted to
            // pixels. For example, a 360 dp screen gives about 133 dp per button.
            var okParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(Layout.Resources.Configuration.ScreenWidthDp / 2.7f), 0);
            okParams.BottomToBottom = Layout.Id;
            okParams.LeftToLeft = Layout.Id;
            okParams.SetMargins(ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(19));
            _okButton.LayoutParameters = okParams;
            Layout.AddView(_okButton);
            _okButton.Click += (s, e) =>
            {
                okAction.Invoke();
                Close();
            };

            // Cancel button
            _cancelButton = new AppCompatButton(Context);
            _cancelButton.SetBackgroundResource(Resource.Drawable.button_nofill_approve);
            _cancelButton.Text = "Annullér";
            _cancelButton.Gravity = GravityFlags.Center;
            _cancelButton.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.gentium_book_basic_bold), TypefaceStyle.Normal);
            _cancelButton.SetTextSize(Android.Util.ComplexUnitType.Px, Layout.Resources.GetDimension(Resource.Dimension.ButtonFontSize));
            _cancelButton.SetTextColor(Color.Black);
            _cancelButton.Elevation = 10;
            var cancelParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(Layout.Resources.Configuration.ScreenWidthDp / 2.7f), 0);
            cancelParams.BottomToBottom = Layout.Id;
            cancelParams.RightToRight = Layout.Id;
            cancelParams.SetMargins(ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(16), ScreenUtil.DpToPx(19));
            _cancelButton.LayoutParameters = cancelParams;
            Layout.AddView(_cancelButton);
            _cancelButton.Click += (s, e) =>
            {
                Close();
            };
        }

        /// <summary>
        /// Adds a single OK button centered at the bottom, because it is constrained to both the
        /// left and right edges, with wider 26 dp side margins. The click runs okAction before
        /// closing.
        /// </summary>
        public void SetOk(Action okAction)
        {
            // Okay button
            _okButton = new AppCompatButton(Context);
            _okButton.SetBackgroundResource(Resource.Drawable.button_nofill_approve);
            _okButton.Text = "OK";
            _okButton.Gravity = GravityFlags.Center;
            _okButton.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.gentium_book_basic_bold), TypefaceStyle.Normal);
            _okButton.SetTextSize(Android.Util.ComplexUnitType.Px, Layout.Resources.GetDimension(Resource.Dimension.ButtonFontSize));
            _okButton.SetTextColor(Color.Black);
            _okButton.Elevation = 10;
            var okParams = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(Layout.Resources.Configuration.ScreenWidthDp / 2.7f), 0);
            okParams.BottomToBottom = Layout.Id;
            okParams.LeftToLeft = Layout.Id;
            okParams.RightToRight = Layout.Id;
            okParams.SetMargins(ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(19));
            _okButton.LayoutParameters = okParams;
            Layout.AddView(_okButton);
            _okButton.Click += (s, e) =>
            {
                okAction.Invoke();
                Close();
            };
        }

        /// <summary>
        /// Only dismisses the window; no callback or hook runs here.
        /// </summary>
        public void Close()
        {
            Dismiss();
        }

        /// <summary>
        /// Centers the popup over ParentView with no offset. Unlike PopupBase.Show, this calls
        /// ShowAtLocation directly, so it must be called on the UI thread.
        /// </summary>
        public void Show()
        {
            ShowAtLocation(ParentView, GravityFlags.Center, 0, 0);
        }

        #region Properties

        protected Context Context { get; }
        protected View ParentView { get; }
        public TextView TitleView { get; private set; }
        public TextView TextView { get; private set; }
        public Button CloseButton { get; private set; }
        public ConstraintLayout Layout { get; private set; }
        /// <summary>
        /// Text and Title read and write the body and title views directly; no separate copy is
        /// kept.
        /// </summary>
        public string Text { get => TextView.Text; set => TextView.Text = value; }
        public string Title { get => TitleView.Text; set => TitleView.Text = value; }
        #endregion

        #region Event Handling

        /// <summary>
        /// Wired in the constructor, so the close icon works as soon as EnableCloseIcon makes it
        /// visible.
        /// </summary>
        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        #endregion
    }
}
