/*
 * Draws a round profile icon at the top centre of the screen that can flash green or red and widen
 * into a pill showing a short alert text. Setup builds the child views. ShowAlert and Clear both
 * read and update CurrentState and CurrentAlertText, and they change the layout width of the outer
 * view and of both images together. A fading flash image stacked over the front image hides the
 * swap of drawables and widths while these changes animate. Setup must run before ShowAlert or
 * Clear, because the child views stay null until then.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
	public class ProfileButton : RelativeLayout
	{

		/// <summary>
		/// The front image shows the current resting icon. The flash image is added after it, so it
		/// draws on top, and it is only visible while its alpha is above zero during transitions.
		/// </summary>
		ImageView _frontImage;
		ImageView _flashImage;

		/// <summary>
		/// Sizes are in dp and are converted with ScreenUtil.DpToPx at each use. The wide width is
		/// the pill's starting width before it grows to fit the text.
		/// </summary>
		const float _iconWidth = 62f;
		const float _iconHeight = 62f;
		const float _wideIconWidth = 89f;

		/// <summary>
		/// ShowAlert and Clear read these to choose drawables and decide whether to expand. Normal
		/// means the narrow icon with no text.
		/// </summary>
		public UserIconState CurrentState { get; set; }
		public string CurrentAlertText { get; set; }

		public ProfileButton(Context context) : base(context)
		{
		}

		public ProfileButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ProfileButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public ProfileButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}

		public void Setup()
		{
			// Clipping is turned off so the flash image can draw past the view's bounds when it
			// scales to 1.2 during ShowAlert.
			SetPadding(0, 0, 0, 0);
			SetClipChildren(false);
			SetClipToPadding(false);

			// The parameters are ConstraintLayout ones, so the parent is expected to be a
			// ConstraintLayout. The view is pinned to the parent's top, 4dp below the top safe
			// inset.
			LayoutParameters = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(_iconWidth), ScreenUtil.DpToPx(_iconHeight)) { TopToTop = 0, TopMargin = ScreenUtil.DpToPx(4f) + ScreenUtil.SafeInsetTopPx };
			// Centres the view horizontally. For example, if 31dp converts to 93px on a
			// 1080px-wide screen, X is 540 - 93 = 447.
			SetX(ScreenUtil.WidthPixels / 2f - ScreenUtil.DpToPx(_iconWidth / 2f));

			_frontImage = new ImageView(Context);
			_frontImage.SetImageResource(Resource.Drawable.icon_user_normal);
			_frontImage.LayoutParameters = new ViewGroup.LayoutParams(ScreenUtil.DpToPx(_iconWidth), ScreenUtil.DpToPx(_iconHeight));
			_frontImage.SetScaleType(ImageView.ScaleType.FitXy);
			AddView(_frontImage);

			_flashImage = new ImageView(Context);
			_flashImage.SetImageResource(Resource.Drawable.icon_user_green);
			_flashImage.LayoutParameters = new ViewGroup.LayoutParams(ScreenUtil.DpToPx(_iconWidth), ScreenUtil.DpToPx(_iconHeight));
			_flashImage.SetScaleType(ImageView.ScaleType.FitXy);
			// Starts fully transparent so only the normal front icon shows until an alert fades
			// the flash in.
			_flashImage.Alpha = 0f;
			AddView(_flashImage);

			CurrentState = UserIconState.Normal;

			_notifyText = new TextView(Context);
			var textSize = Resources.GetDimension(Resource.Dimension.large_text);
			var tf = ResourcesCompat.GetFont(Context, Resource.Font.pt_sans_web_bold);
			_notifyText.SetTypeface(tf, TypefaceStyle.Normal);
			_notifyText.SetTextSize(ComplexUnitType.Px, textSize);
			// The left padding of 56dp places the text to the right of the icon inside the widened
			// pill, and the top padding lowers it to sit beside the icon.
			_notifyText.SetPadding(ScreenUtil.DpToPx(56), ScreenUtil.DpToPx(19), 0, 0);
			AddView(_notifyText);

		}

		TextView _notifyText;

		/// <summary>
		/// When text is null, only the flash plays and the state stays the same. Empty text clears
		/// the button. Any other text widens the pill to fit it and sets CurrentState to match
		/// type. The delay only holds back the start of the animated path.
		/// </summary>
		public void ShowAlert(UserIconAlert type, string text = null, bool animate = false, long delay = 0)
		{
			// Show flash icon depending on state
			if (type == UserIconAlert.Green)
			{
				// From the Normal state the plain coloured icon is flashed. From an
				// already-alerted state the wide flash drawable is used instead, so the flash
				// matches the pill shape.
				_flashImage.SetImageResource(CurrentState == UserIconState.Normal ? Resource.Drawable.icon_user_green : Resource.Drawable.icon_user_flash_green);
			}
			else
			{
				_flashImage.SetImageResource(CurrentState == UserIconState.Normal ? Resource.Drawable.icon_user_red : Resource.Drawable.icon_user_flash_red);
			}

			// All six animators start together, and their StartDelay values build the timeline:
			// 0–100ms the front image fades out while the flash fades in, 100–600ms the flash
			// scales to 1.2, and 600–1100ms it scales back to 1.
			if (animate)
			{
				// Construct new animation set

				// 0-100ms fade front out, flash in
				var icon_0 = ObjectAnimator.OfFloat(_frontImage, "alpha", 0f).SetDuration(100);
				icon_0.SetInterpolator(new Android.Views.Animations.LinearInterpolator());
				var flash_0 = ObjectAnimator.OfFloat(_flashImage, "alpha", 1f).SetDuration(100);
				flash_0.SetInterpolator(new Android.Views.Animations.LinearInterpolator());

				// .1-.6 animate flash image outwards
				var flash_1_x = ObjectAnimator.OfFloat(_flashImage, "scaleX", 1.2f).SetDuration(500);
				flash_1_x.StartDelay = 100;
				var flash_1_y = ObjectAnimator.OfFloat(_flashImage, "scaleY", 1.2f).SetDuration(500);
				flash_1_y.StartDelay = 100;

				// .6-1.1 animate flash image back in
				var flash_2_x = ObjectAnimator.OfFloat(_flashImage, "scaleX", 1f).SetDuration(500);
				flash_2_x.StartDelay = 600;
				var flash_2_y = ObjectAnimator.OfFloat(_flashImage, "scaleY", 1f).SetDuration(500);
				flash_2_y.StartDelay = 600;

				// Play animation
				AnimatorSet animatorSet = new AnimatorSet();
				animatorSet.StartDelay = delay;
				animatorSet.PlayTogether(icon_0, flash_0, flash_1_x, flash_1_y, flash_2_x, flash_2_y);
				// Runs after the flash ends and decides between three outcomes. If there is no
				// text, or the same text and colour are already showing, both images fade back
				// over 5s. If the text is empty, the button is cleared. Otherwise the pill
				// expands.
				animatorSet.AnimationEnd += delegate
				{

					// Only update based on the last item
					if (text == null || (CurrentAlertText == text && ((type == UserIconAlert.Green && CurrentState == UserIconState.Green)
						|| (type == UserIconAlert.Red && CurrentState == UserIconState.Red))))
					{
						var icon_f_0 = ObjectAnimator.OfFloat(_frontImage, "alpha", 1f).SetDuration(5000);
						icon_f_0.SetInterpolator(new Android.Views.Animations.DecelerateInterpolator());
						var flash_f_0 = ObjectAnimator.OfFloat(_flashImage, "alpha", 0f).SetDuration(5000);
						flash_f_0.SetInterpolator(new Android.Views.Animations.DecelerateInterpolator());
						var f_icon_set = new AnimatorSet();
						f_icon_set.PlayTogether(icon_f_0, flash_f_0);

						f_icon_set.Start();
					}
					else if (text.Length == 0)
					{
						// If we have no text, clear
						Clear(animate);
					}
					else
					{
						// Calculate length of text
						Rect bounds = new Rect();
						_notifyText.Paint.GetTextBounds(text, 0, text.Length, bounds);
						// The target width is 77.43dp of icon space plus the measured pixel width
						// of the text in the notify text's paint.
						var newWidth = ScreenUtil.DpToPx(_iconWidth + 15.43f) + bounds.Width();

						// The outer view and the front image are first set to the wide 89dp width,
						// which is where the width animation below starts.
						LayoutParameters = new ConstraintLayout.LayoutParams(ScreenUtil.DpToPx(_wideIconWidth), ScreenUtil.DpToPx(_iconHeight)) { TopToTop = 0, TopMargin = ScreenUtil.DpToPx(4f) + ScreenUtil.SafeInsetTopPx };
						_frontImage.LayoutParameters = new RelativeLayout.LayoutParams(ScreenUtil.DpToPx(_wideIconWidth), ScreenUtil.DpToPx(_iconHeight));
						if (type == UserIconAlert.Green)
						{
							_frontImage.SetImageResource(Resource.Drawable.icon_user_flash_green);
							CurrentState = UserIconState.Green;
						}
						else
						{
							_frontImage.SetImageResource(Resource.Drawable.icon_user_flash_red);
							CurrentState = UserIconState.Red;
						}

						CurrentAlertText = text;

						// The widened pill is moved 50dp left of the centred X so the extra width
						// spreads toward both sides.
						var endpx = ScreenUtil.WidthPixels / 2f - ScreenUtil.DpToPx(_iconWidth / 2f) - ScreenUtil.DpToPx(50f);

						// Icon fades in, flash fades out
						var icon_1 = ObjectAnimator.OfFloat(_frontImage, "alpha", 1f).SetDuration(800);
						icon_1.SetInterpolator(new Android.Views.Animations.LinearInterpolator());
						var flash_1 = ObjectAnimator.OfFloat(_flashImage, "alpha", 0f).SetDuration(800);
						flash_1.SetInterpolator(new Android.Views.Animations.LinearInterpolator());

						AnimatorSet animatorSetInner = new AnimatorSet();
						animatorSetInner.PlayTogether(icon_1, flash_1);

						// Animate width change
						var valueAnimator = ValueAnimator.OfInt(ScreenUtil.DpToPx(_wideIconWidth), newWidth);
						// Each frame writes the animated width into both the front image and the
						// outer view. Reassigning LayoutParameters is what makes the new width get
						// laid out.
						valueAnimator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
						{
							// Change front width
							var layoutParamsFlash = _frontImage.LayoutParameters;
							layoutParamsFlash.Width = (int)e.Animation.AnimatedValue;
							_frontImage.LayoutParameters = layoutParamsFlash;

							// Change outer width
							var newLayoutParams = LayoutParameters;
							newLayoutParams.Width = (int)e.Animation.AnimatedValue;
							LayoutParameters = newLayoutParams;
						};

						valueAnimator.SetDuration(800);
						// The flash width and the text are only applied after the growth finishes,
						// so the text does not show in a pill that is still too narrow.
						valueAnimator.AnimationEnd += delegate
						{ // Set content only at the end to avoid visual bugs
							var layoutParamsFront = _flashImage.LayoutParameters;
							layoutParamsFront.Width = newWidth;
							_flashImage.LayoutParameters = layoutParamsFront;

							// Set text
							if (type == UserIconAlert.Red)
							{
								// Red alerts use a pink-red text colour and green alerts a dark
								// green, in both the animated and the immediate path.
								_notifyText.SetTextColor(Color.Rgb(255, 89, 112));
							}
							else
							{
								_notifyText.SetTextColor(Color.Rgb(27, 148, 66));
							}
							_notifyText.Text = text;
						};

						// Animate offset
						Animate().X(endpx).SetDuration(800).Start();
						valueAnimator.Start();
						animatorSetInner.Start();
					}
				};
				animatorSet.Start();

			}
			else // Just set it
			{
				// Without animation a null text does nothing further. Only the flash image's
				// drawable was changed above, and its alpha is left as it was.
				if (text != null)
				{
					if (text.Length == 0)
					{
						Clear(animate);
					}
					else
					{
						Rect bounds = new Rect();
						_notifyText.Paint.GetTextBounds(text, 0, text.Length, bounds);
						var newWidth = ScreenUtil.DpToPx(_iconWidth + 15.43f) + bounds.Width();

						// Applies the final width at once, with no wide intermediate step, and
						// re-applies the same top constraint and margin as Setup.
						LayoutParameters = new ConstraintLayout.LayoutParams(newWidth, ScreenUtil.DpToPx(_iconHeight)) { TopToTop = 0, TopMargin = ScreenUtil.DpToPx(4f) + ScreenUtil.SafeInsetTopPx };
						_frontImage.LayoutParameters = new RelativeLayout.LayoutParams(newWidth, ScreenUtil.DpToPx(_iconHeight));

						if (type == UserIconAlert.Green)
						{
							_frontImage.SetImageResource(Resource.Drawable.icon_user_flash_green);
							CurrentState = UserIconState.Green;
						}
						else
						{
							_frontImage.SetImageResource(Resource.Drawable.icon_user_flash_red);
							CurrentState = UserIconState.Red;
						}

						CurrentAlertText = text;

						var f = ScreenUtil.WidthPixels / 2f - ScreenUtil.DpToPx(_iconWidth / 2f) - ScreenUtil.DpToPx(50f);
						SetX(f);
						var layoutParamsFront = _flashImage.LayoutParameters;
						layoutParamsFront.Width = newWidth;
						_flashImage.LayoutParameters = layoutParamsFront;

						// Set text
						if (type == UserIconAlert.Red)
						{
							_notifyText.SetTextColor(Color.Rgb(255, 89, 112));
						}
						else
						{
							_notifyText.SetTextColor(Color.Rgb(27, 148, 66));
						}
						_notifyText.Text = text;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when already Normal. Otherwise it resets the state and text first, then
		/// restores the narrow centred icon, either at once or through a shrink and cross-fade.
		/// </summary>
		public void Clear(bool animate)
		{
			// If no change, ignore
			if (CurrentState == UserIconState.Normal)
				return;

			// The previous state is kept so the animated path can pick the matching flash colour
			// after CurrentState has already been reset.
			var previousState = CurrentState;
			CurrentState = UserIconState.Normal;
			CurrentAlertText = null;
			_notifyText.Text = null;

			if (animate)
			{
				// Show flash image with green or red icon, hide front image
				if (_flashImage.Alpha == 0)
				{
					// Don't update these after animation has begun
					if (previousState == UserIconState.Green)
					{
						_flashImage.SetImageResource(Resource.Drawable.icon_user_flash_green);
					}
					else
					{
						_flashImage.SetImageResource(Resource.Drawable.icon_user_flash_red);
					}
					_flashImage.Alpha = 1f;
				}
				_frontImage.Alpha = 0;

				// Shrinks the flash image and the outer view from their current measured width
				// back to the wide 89dp width over 500ms.
				var valueAnimator = ValueAnimator.OfInt(Width, ScreenUtil.DpToPx(_wideIconWidth));
				valueAnimator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
				{
					var layoutParamsFlash = _flashImage.LayoutParameters;
					layoutParamsFlash.Width = (int)e.Animation.AnimatedValue;
					_flashImage.LayoutParameters = layoutParamsFlash;
					var newLayoutParams = LayoutParameters;
					newLayoutParams.Width = (int)e.Animation.AnimatedValue;
					LayoutParameters = newLayoutParams;
				};

				valueAnimator.SetDuration(500);
				// After the shrink, the front image becomes the normal icon at 62dp and fades in
				// over 600ms while the flash fades out. Only then are the flash and outer view
				// narrowed to 62dp.
				valueAnimator.AnimationEnd += delegate {
					_frontImage.SetImageResource(Resource.Drawable.icon_user_normal);

					var fLayoutParams = _frontImage.LayoutParameters;
					fLayoutParams.Width = ScreenUtil.DpToPx(_iconWidth);
					_frontImage.LayoutParameters = fLayoutParams;

					// Fade in normal, back to wide width, fade out flash
					var anim_1 = ObjectAnimator.OfFloat(_frontImage, "alpha", 1f).SetDuration(600);
					anim_1.SetInterpolator(new Android.Views.Animations.LinearInterpolator());
					var anim_1F = ObjectAnimator.OfFloat(_flashImage, "alpha", 0f).SetDuration(600);
					anim_1F.SetInterpolator(new Android.Views.Animations.LinearInterpolator());

					AnimatorSet anim1 = new AnimatorSet();
					anim1.PlayTogether(anim_1, anim_1F);

					anim1.AnimationEnd += delegate (object fbs, System.EventArgs fbe)
					{
						var lParamsFlash = _flashImage.LayoutParameters;
						lParamsFlash.Width = ScreenUtil.DpToPx(_iconWidth);
						_flashImage.LayoutParameters = lParamsFlash;
						var finalLayoutParams = LayoutParameters;
						finalLayoutParams.Width = ScreenUtil.DpToPx(_iconWidth);
						LayoutParameters = finalLayoutParams;
					};

					anim1.Start();

				};

				// Animate offset
				Animate().X(ScreenUtil.WidthPixels / 2f - ScreenUtil.DpToPx(_iconWidth / 2)).SetDuration(1100).Start();
				valueAnimator.Start();
			}
			else
			{
				// Without animation the two images and the outer view all return to 62dp and the
				// view is centred at once.
				var lParamsIconF = _frontImage.LayoutParameters;
				lParamsIconF.Width = ScreenUtil.DpToPx(_iconWidth);
				_frontImage.LayoutParameters = lParamsIconF;

				var lParamsIconFlash = _flashImage.LayoutParameters;
				lParamsIconFlash.Width = ScreenUtil.DpToPx(_iconWidth);
				_flashImage.LayoutParameters = lParamsIconFlash;

				var lParamsProfileButton = LayoutParameters;
				lParamsProfileButton.Width = ScreenUtil.DpToPx(_iconWidth);
				LayoutParameters = lParamsProfileButton;

				SetX(ScreenUtil.WidthPixels / 2f - ScreenUtil.DpToPx(_iconWidth / 2));
				_frontImage.SetImageResource(Resource.Drawable.icon_user_normal);

			}
		}
	}
}
