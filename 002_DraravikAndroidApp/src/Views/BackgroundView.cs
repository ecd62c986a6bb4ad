/*
 * A background picture view that scales a stored image to cover the view and can pan horizontally
 * across the part wider than the view. AnimateImage fades out any shown picture over 500 ms.
 * FadeIn then loads the new one through SetImage, sets the starting scroll and fades in while Pan
 * animates ScrollX. DisplayImage shows an image at once at its end position, and Refresh reloads
 * the current file with the last pan mode. The current bitmap and its scale feed the pan offsets,
 * and ClearImage releases the bitmap and stops any pan before each new image.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using EvsaVex.Core.Model.Narratives;
using Draravik.AndroidApp.Shared;

namespace Draravik.AndroidApp.Views
{
    public class BackgroundView : ImageView
    {
        private Bitmap? _currentBitmap;
        private float _currentScale;
        private PanMode _currentPan;
        private ObjectAnimator? _panAnimator;
        public string? Filename { get; set; }

        public BackgroundView(Context context) : base(context)
        {
            Init();
        }

        public BackgroundView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public BackgroundView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public BackgroundView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected BackgroundView(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            // Matrix scaling lets the ImageMatrix built in SetImage decide the size instead of the
            // view's own fitting.
            SetScaleType(ScaleType.Matrix);
        }

        public void AnimateImage(string filename, int fadeInDuration, PanMode pan, int panDuration, Action whenFinished)
        {
            // A fade-out runs only when a live bitmap is showing; otherwise the new image fades in
            // straight away.
            if (_currentBitmap != null && !_currentBitmap.IsRecycled)
            {
                var fadeOut = ObjectAnimator.OfFloat(this, "alpha", 1, 0);
                fadeOut.SetDuration(500);
                fadeOut.AnimationEnd += (s, e) =>
                {
                    ClearImage();
                    FadeIn(filename, fadeInDuration, pan, panDuration, whenFinished);
                };
                fadeOut.Start();
            }
            else
            {
                ClearImage();
                FadeIn(filename, fadeInDuration, pan, panDuration, whenFinished);
            }
        }

        private void FadeIn(string filename, int fadeInDuration, PanMode pan, int panDuration, Action whenFinished)
        {
            // An empty filename leaves the view cleared but still reports completion, so callers
            // waiting on whenFinished continue.
            if (string.IsNullOrEmpty(filename))
            {
                whenFinished?.Invoke();
                return;
            }

            Alpha = 0;
            SetImage(filename);
            // SetImage leaves _currentBitmap null when loading fails, and completion is still
            // reported.
            if (_currentBitmap is null)
            {
                whenFinished?.Invoke();
                return;
            }

            // Without panning the picture sits at its final offset; with panning it starts at the
            // initial offset and Pan moves it from there.
            if (panDuration == 0)
            {
                ScrollX = GetEndPan(pan);
            }
            else
            {
                ScrollX = GetInitialPan(pan);
            }
            _currentPan = pan;

            var fadeIn = ObjectAnimator.OfFloat(this, "alpha", 0, 1);
            fadeIn.SetDuration(fadeInDuration);
            // whenFinished fires when the fade ends, not the pan: with a 1000 ms fade and a 5000
            // ms pan, it fires at 1000 ms while the pan goes on.
            fadeIn.AnimationEnd += (s, e) =>
            {
                whenFinished?.Invoke();
            };
            if (panDuration > 0)
            {
                Pan(pan, panDuration);
            }

            fadeIn.Start();
        }

        private void Pan(PanMode pan, int panDuration)
        {
            if (pan == PanMode.None)
            {
                return;
            }

            int initialPan = GetInitialPan(pan);
            int finalPan = GetEndPan(pan);
            
            if (panDuration > 0)
            {
                // The animator is kept so that ClearImage can cancel it when another image
                // replaces this one.
                var fadeIn = ObjectAnimator.OfInt(this, "scrollX", initialPan, finalPan);
                fadeIn.SetDuration(panDuration);
                fadeIn.SetInterpolator(new DecelerateInterpolator());
                fadeIn.Start();
                _panAnimator = fadeIn;
            }
            else
            {
                ScrollX = GetEndPan(pan);
            }
        }

        private int GetInitialPan(PanMode pan)
        {
            int initialPan = 0;
            if (pan == PanMode.FromRight && _currentBitmap != null)
            {
                // Right starts at the full overflow and moves to 0.
                initialPan = GetOverflow();
            }
            return initialPan;
        }

        /// <summary>
        /// Overflow past the view width, or the screen width before the first layout. For example,
        /// a 1500 px wide scaled picture at scale 1.2 in a 1080 px view gives 1800 - 1080 = 720.
        /// </summary>
        private int GetOverflow()
        {
            return (int)Math.Round(_currentBitmap!.GetScaledWidth(Android.Content.Res.Resources.System!.DisplayMetrics!) * _currentScale - (Width == 0 ? ScreenUtil.WidthPixels : Width));
        }

        private int GetEndPan(PanMode pan)
        {
            // None and FromRight end at 0. Any other mode starts at 0 and ends at the full
            // overflow, so with the 720 px example it pans from 0 to 720.
            switch (pan)
            {
                case PanMode.None:
                case PanMode.FromRight:
                    return 0;
                default:
                    if (_currentBitmap is null)
                    {
                        return 0;
                    }
                    return GetOverflow();
            }
        }

        public void ClearImage()
        {
            // Clears the view before disposing the bitmap so the view never draws a disposed
            // bitmap; a pan still running for the old picture stops.
            _panAnimator?.Cancel();
            SetImageBitmap(null);
            Filename = null;
            _currentBitmap?.Dispose();
            _currentBitmap = null;
        }

        private void SetImage(string filename)
        {
            var global = (Global)global::Android.App.Application.Context;
            
            Bitmap? bmp = global.Storage.LoadImage(filename);
            
            if (bmp is null)
            {
                ClearImage();
                return;
            }
            // A density of 0 marks the bitmap as having no density, so GetScaledWidth and
            // GetScaledHeight return its pixel size.
            bmp.Density = 0;

            // Before the first layout Width and Height are 0, so the screen size is used instead.
            int screenWidth = Width;
            int screenHeight = Height;

            if (screenWidth == 0)
            {
                screenWidth = ScreenUtil.WidthPixels;
            }
            if (screenHeight == 0)
            {
                screenHeight = ScreenUtil.HeightPixels;
            }

            float widthScale = (float)screenWidth / bmp.GetScaledWidth(Android.Content.Res.Resources.System!.DisplayMetrics!);
            float heightScale = (float)screenHeight / bmp.GetScaledHeight(Android.Content.Res.Resources.System!.DisplayMetrics!);

            Matrix matrix = new Matrix();
            // The larger factor is used so the picture covers both dimensions. For example, a
            // 1500x1000 picture in a 1080x1920 view gives 0.72 against 1.92, so the scale is 1.92
            // and the width is 2880, leaving 1800 px to pan.
            if (widthScale > heightScale)
            {
                matrix.SetScale(widthScale, widthScale);
                _currentScale = widthScale;
            }
            else
            {
                matrix.SetScale(heightScale, heightScale);
                _currentScale = heightScale;
            }
            ImageMatrix = matrix;

            _currentBitmap = bmp;
            SetImageBitmap(_currentBitmap);
            Filename = filename;
        }

        public void DisplayImage(string filename, PanMode pan)
        {
            ClearImage();
            // Full alpha is restored because an interrupted fade could have left the view
            // transparent.
            Alpha = 1;
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            SetImage(filename);
            // With no animation, the picture goes straight to where a pan would end.
            ScrollX = GetEndPan(pan);
            _currentPan = pan;
        }

        public void Refresh()
        {
            if (string.IsNullOrEmpty(Filename))
            {
                return;
            }
            // Reloading recomputes the scale and offsets from the view's current size while
            // keeping the last pan mode.
            DisplayImage(Filename!, _currentPan);
        }
    }
}
