/*
 * Builds a message popup from the popup_generic layout. It fills in the heading and message and
 * adds, in code, an OK button that dismisses the popup. After layout it moves a short message
 * downward so it doesn't sit at the top of a mostly empty box.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Draravik.AndroidApp.Shared;
using Android.Util;

namespace Draravik.AndroidApp.Views
{
    public class GenericPopup : PopupBase
    {

        public GenericPopup(Context context, View parentview, string heading, string message, int width = 0, int height = 0) 
            : base(context, parentview, Resource.Layout.popup_generic, width, height)
        {
            var close = ContentView.FindViewById<AppCompatImageButton>(Resource.Id.closeButton);
            close.ContentDescription = Lang.Close;
            var textbtn = new AppCompatButton(Context);
            textbtn.Id = View.GenerateViewId();
            textbtn.SetBackgroundResource(Resource.Drawable.box10);
            textbtn.Text = Lang.Ok;
            textbtn.Gravity = GravityFlags.Center;
            textbtn.SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.fonty), TypefaceStyle.Normal);
            textbtn.SetTextSize(ComplexUnitType.Px, ParentView.Resources.GetDimension(Resource.Dimension.text_size_overall));
            textbtn.SetTextColor(Color.Black);
            textbtn.Elevation = 10;
            // Width is the screen width in dp divided by 2.7, converted to pixels; a 400 dp screen
            // gives about 148 dp.
            var textBtnLayout = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(ParentView.Resources.Configuration.ScreenWidthDp / 2.7f), 0);
            // Constrained to the bottom and to both sides of the content view, which centres it
            // horizontally between those sides.
            textBtnLayout.BottomToBottom = ContentView.Id;
            textBtnLayout.LeftToLeft = ContentView.Id;
            textBtnLayout.RightToRight = ContentView.Id;
            textBtnLayout.SetMargins(ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(13), ScreenUtil.DpToPx(26), ScreenUtil.DpToPx(19));
            textbtn.LayoutParameters = textBtnLayout;
            var cl = ContentView.FindViewById<ConstraintLayout>(Resource.Id.popup_generic_constraint_layout);
            cl.AddView(textbtn);
            textbtn.Click += (object s, EventArgs e) =>
            {
                Dismiss();
            };
            ContentView.FindViewById<TextView>(Resource.Id.popup_generic_tv_heading).Text = heading;
            var descr = ContentView.FindViewById<TextView>(Resource.Id.popup_generic_tv_descr);
            // Wrap content makes descr.Height follow the text, which the posted check below relies
            // on.
            descr.LayoutParameters.Height = ConstraintLayout.LayoutParams.WrapContent;
            descr.SetTextSize(ComplexUnitType.Px, Constants.TextSizePx);
            descr.Text = message;
            // Posted so both heights are measured. With content at 1000 px and the message at 200
            // px the ratio is 0.2, under 0.3, so the top margin grows by round(800 / 5.5) = 145
            // px.
            ContentView.Post(() => {
                var availableSpace = ContentView.Height - descr.Height;
                var textToBoxDiff = descr.Height / (float)ContentView.Height;
                if (textToBoxDiff < 0.30f)
                {
                    var marginShift = (int)Math.Round(availableSpace / 5.5f);
                    // A new params object is assigned so the margin change takes effect on the
                    // next layout.
                    var descrLayout = new ConstraintLayout.LayoutParams((ConstraintLayout.LayoutParams)descr.LayoutParameters);
                    descrLayout.TopMargin += marginShift;
                    descr.LayoutParameters = descrLayout;
                }
            });
        }
    }
}
