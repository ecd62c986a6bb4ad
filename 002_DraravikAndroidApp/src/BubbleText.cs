/*
 * A text label shows a bubble's text as white, shadowed, centred text near the bottom of the
 * screen and starts fully transparent. When Run is called it fades in, pops by scaling up and
 * back, drifts upward and fades out, then detaches itself from its parent when the whole animation
 * set ends. Finished is raised with the bubble id 1000 ms after the animation starts, or at once
 * on replay, where no animation runs. In both paths the profile button may be given a green or red
 * alert.
 */
using Android.Animation;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;
using Draravik.AndroidApp.Views;
using System;

namespace Draravik.AndroidApp
{
    public class BubbleText : TextView, INarrativeRenderer
    {
        private Bubble _bubble;
        private ProfileButton _profileButton;

        public BubbleText(global::Android.Content.Context context, Bubble bubble, ProfileButton profileButton) : base(context)
        {
            _bubble = bubble;
            _profileButton = profileButton;

            Gravity = GravityFlags.Center;
            TextAlignment = TextAlignment.Center;
            _profileButton = profileButton;

            // Green bubbles use the left-weighted box drawable; every other type uses the
            // right-weighted one.
            SetBackgroundResource(_bubble.Type == BubbleType.Green ? Resource.Drawable.translucent_black_box_leftweight_line : Resource.Drawable.translucent_black_box_rightweight_line);

            Typeface face = ResourcesCompat.GetFont(Context, Resource.Font.Nunito_Sans_Bold);
            SetShadowLayer(0f, 0f, Resources.GetFloat(Resource.Dimension.shadow_bubble), Color.Argb(128, 0, 0, 0));
            SetTypeface(face, TypefaceStyle.Normal);
            SetTextSize(ComplexUnitType.Px, Constants.BubbleSizePx);
            SetTextColor(Color.White);

            // The label stays invisible until Run fades it in; on replay it is never faded in.
            Alpha = 0f;
            // The label starts three pause-button heights above the bottom edge of the screen.
            SetY(ScreenUtil.HeightPixels - Constants.PauseButtonHeight * 3);

            // The label is 85% of the screen width and centred, e.g. a 1000 px screen gives width
            // 850 and X = 500 - 425 = 75.
            int width = (int)Math.Round(ScreenUtil.WidthPixels * 0.85f);
            SetX((int)Math.Round(ScreenUtil.WidthPixels / 2f - width / 2f));

            SetWidth((int)Math.Round(ScreenUtil.WidthPixels * 0.85f));

            SetPadding(Constants.BoxPadding + Constants.BoxPaddingExtra, 0, Constants.BoxPadding + Constants.BoxPaddingExtra, 0);


            SetShadowLayer(ScreenUtil.DpToPx(4f), ScreenUtil.DpToPx(0.5f), ScreenUtil.DpToPx(1.1f), Color.Gray);

            Text = _bubble.Text;
        }

        /// <summary>
        /// Raised with the bubble's Id once the next narrative item may proceed.
        /// </summary>
        public event EventHandler<string> Finished;

        public void Run(bool isReplay)
        {
            // A replay skips every animation and only updates the profile icon before reporting
            // completion.
            if (isReplay)
            {
                ProfileIconUpdate(isReplay);
                Finished?.Invoke(this, _bubble.Id);
                return;
            }

            // All animators start together and their start delays stagger them: fade-in 0–300 ms,
            // scale up 280–430, scale back 430–580, rise 400–5200 and fade-out 2000–6400, so the
            // set ends after 6400 ms.
            AnimatorSet animatorSet = new AnimatorSet();

            ValueAnimator alpha = ObjectAnimator.OfFloat(this, "alpha", 0f, 1f);
            alpha.SetDuration(300);

            ValueAnimator popX = ObjectAnimator.OfFloat(this, "scaleX", 1f, 1.1f);
            popX.SetDuration(150);
            popX.StartDelay = 280;
            popX.SetInterpolator(new DecelerateInterpolator());

            ValueAnimator popY = ObjectAnimator.OfFloat(this, "scaleY", 1f, 1.1f);
            popY.SetDuration(150);
            popY.StartDelay = 280;
            popY.SetInterpolator(new DecelerateInterpolator());

            ValueAnimator unpopX = ObjectAnimator.OfFloat(this, "scaleX", 1.1f, 1f);
            unpopX.SetDuration(150);
            unpopX.StartDelay = 430;
            unpopX.SetInterpolator(new AccelerateInterpolator());

            ValueAnimator unpopY = ObjectAnimator.OfFloat(this, "scaleY", 1.1f, 1f);
            unpopY.SetDuration(150);
            unpopY.StartDelay = 430;
            unpopY.SetInterpolator(new AccelerateInterpolator());

            // The label rises from its current Y to a tenth of the screen height above the top
            // edge, e.g. to -200 on a 2000 px screen.
            ValueAnimator movey = ObjectAnimator.OfFloat(this, "y", GetY(), (-ScreenUtil.HeightPixels) / 10f);
            movey.SetDuration(4800);
            movey.StartDelay = 400;
            movey.SetInterpolator(new DecelerateInterpolator());

            ValueAnimator hide = ObjectAnimator.OfFloat(this, "alpha", 1f, 0f);
            hide.SetDuration(4400);
            hide.StartDelay = 2000;
            hide.SetInterpolator(new DecelerateInterpolator());

            animatorSet.PlayTogether(alpha, popX, popY, unpopX, unpopY, movey, hide);
            // The bubble is detached from the layout it was added to only when the whole set ends.
            animatorSet.AnimationEnd += Animation_AnimationEnd;

            animatorSet.Start();

            ProfileIconUpdate(isReplay);

            // Completion is reported after one second, long before the set ends, so the next item
            // can start while the bubble is still rising and fading.
            PostDelayed(() => Finished?.Invoke(this, _bubble.Id), 1000);
        }

        /// <summary>
        /// Green bubbles set a green alert and all other types a red one; the alert is animated
        /// only when this is not a replay.
        /// </summary>
        private void ProfileIconUpdate(bool isReplay)
        {
            if (_bubble.AffectProfileIcon && _profileButton is not null)
            {
                if (_bubble.Type == BubbleType.Green)
                {
                    _profileButton.ShowAlert(UserIconAlert.Green, _bubble.ProfileIconText, !isReplay);
                }
                else
                {
                    _profileButton.ShowAlert(UserIconAlert.Red, _bubble.ProfileIconText, !isReplay);
                }
            }
        }

        /// <summary>
        /// Runs when the whole set ends; a label with no parent is left as it is.
        /// </summary>
        private void Animation_AnimationEnd(object sender, EventArgs e)
        {
            (Parent as ViewGroup)?.RemoveView(this);
        }
    }
}
