/*
 * A box lays out a textbox's processed text, optionally split around an image placed by a
 * "$image$" marker, and styles and indents it by box type. Run fades the box in and then either
 * shows everything at once or starts a typewriter reveal. The reveal is driven by a one-shot timer
 * whose Elapsed handler reveals the top text one character at a time, then fades in the image,
 * then reveals the bottom text, restarting the timer with per-character delays taken from user
 * settings. A tap, a replay or active touch exploration jumps straight to Finish. Finish runs
 * once, shows all content, removes the reserved pause-bar space and raises Finished with the
 * textbox id on the UI thread.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Narratives;
using Java.Interop;
using Draravik.AndroidApp.Shared;
using System;
using System.Timers;
using Action = System.Action;
using Orientation = Android.Widget.Orientation;

namespace Draravik.AndroidApp
{
    public class ContentBox : LinearLayout, INarrativeRenderer
    {
        private Textbox _textbox;
        private TextView labelTop;
        private TextView labelBottom;
        private ImageView image;
        private string _topText;
        private string _bottomText;
        private int _indexTop;
        private int _indexBottom;
        /// <summary>
        /// The timer does not repeat; each step sets a new interval and restarts it, so at most one
        /// reveal step is pending at a time.
        /// </summary>
        private global::System.Timers.Timer timer;
        /// <summary>
        /// Set by a tap and checked on the next timer tick, which then stops the reveal and
        /// finishes.
        /// </summary>
        private bool _shouldFinish;
        /// <summary>
        /// Becomes true when the image fade ends, so the loop moves on to the bottom text; Run
        /// resets it to false.
        /// </summary>
        private bool _imageFinished;
        private TextBoxEffect _effect;

        public event EventHandler<string> Finished;

        /// <summary>
        /// Guards Finish so the box finishes and raises Finished at most once.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// Tracks whether ContentBox_Click is attached, so the handler is detached only once,
        /// whether by the click itself or by Finish.
        /// </summary>
        private bool _subscribedToClick = false;

        /// <summary>
        /// A width of -1 is passed unchanged to the layout parameters, where it means match parent;
        /// any other width has the side margins subtracted from it. With animated false the box is
        /// shown at full alpha at once and the label heights are not locked.
        /// </summary>
        public ContentBox(Context context, Textbox t, int width = -1, bool animated = true) : base(context)
        {
            Id = GenerateViewId();
            _textbox = t;

            Alpha = 0f;

            Orientation = Orientation.Vertical;
            SetGravity(GravityFlags.Top);
            Elevation = Constants.BoxShadowElevation;

            ImportantForAccessibility = ImportantForAccessibility.Yes;
            Focusable = true;

            labelTop = new TextView(context);
            labelTop.ImportantForAccessibility = ImportantForAccessibility.No;

            Typeface face = ResourcesCompat.GetFont(Context, Resource.Font.Nunito_Sans);
            labelTop.SetTypeface(face, TypefaceStyle.Normal);
            labelTop.SetTextSize(ComplexUnitType.Px, Constants.TextSizePx);
            labelTop.Gravity = GravityFlags.Left | GravityFlags.Top;
            labelTop.SetTextColor(new Color(0, 0, 0));

            labelBottom = new TextView(context);
            labelBottom.ImportantForAccessibility = ImportantForAccessibility.No;
            labelBottom.SetTypeface(face, TypefaceStyle.Normal);
            labelBottom.SetTextSize(ComplexUnitType.Px, Constants.TextSizePx);
            labelBottom.Gravity = GravityFlags.Left | GravityFlags.Top;
            labelBottom.Text = t.ProcessedText;
            labelBottom.SetTextColor(new Color(0, 0, 0));

            if (!string.IsNullOrEmpty(_textbox.ProcessedImageUrl))
            {
                string url = _textbox.ProcessedImageUrl;
                // If the bitmap does not load, image stays null and the box falls back to text
                // only.
                Bitmap source = ((Global)context.ApplicationContext).Storage.LoadImage(url);

                if (source is not null)
                {
                    image = new ImageView(context);
                    image.ImportantForAccessibility = ImportantForAccessibility.No;
                    image.SetImageBitmap(source);
                    image.Alpha = 0;

                    // The image width is the content width left after margins, padding and indent,
                    // scaled by the textbox's percentage, e.g. 1080 - 40 - 60 - 40 = 940 px at 50%
                    // gives 470 px.
                    int imageWidth = ScreenUtil.WidthPixels - Constants.Margin * 2 - 2 * Constants.BoxPadding - Constants.BoxIndent;

                    imageWidth = (int)Math.Round(imageWidth * t.ImageWidthPercentage);
                    image.LayoutParameters = new MarginLayoutParams(imageWidth, ViewGroup.LayoutParams.WrapContent);
                    // Together with WrapContent height, this lets the image height follow the
                    // bitmap's aspect ratio at the chosen width.
                    image.SetAdjustViewBounds(true);

                    image.ViewTreeObserver.AddOnGlobalLayoutListener(new ScaleFixerGlobalLayoutListener(image, _textbox));
                    int imgIndex = _textbox.ProcessedText.IndexOf("$image$");

                    // When the text is only the marker, both labels stay empty and only the image
                    // is shown.
                    if (_textbox.ProcessedText == "$image$")
                    {
                        _topText = null;
                        _bottomText = null;
                    }
                    else if (imgIndex > -1)
                    {
                        _topText = _textbox.ProcessedText.Substring(0, imgIndex);

                        if (_topText.EndsWith("\n", StringComparison.InvariantCulture))
                        {
                            // Removes the line break (\n or \r\n) that ends the text before the
                            // marker.
                            _topText = _topText.Substring(0, _topText.Length - (_topText.EndsWith("\r\n", StringComparison.InvariantCulture) ? 2 : 1));
                        }

                        // The bottom text skips the 7-character marker plus one more character,
                        // taken to be the line break after it, unless the text ends with the
                        // marker. For example, "Hi\n$image$\nBye" has the marker at index 3,
                        // giving top "Hi" and bottom Substring(11) = "Bye".
                        if (_textbox.ProcessedText.Length > 7 && !_textbox.ProcessedText.EndsWith("$image$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _bottomText = _textbox.ProcessedText.Substring(imgIndex + 8);
                        }
                        else
                        {
                            _bottomText = _textbox.ProcessedText.Substring(imgIndex + 7);
                        }

                        // A margin above the image is added only when text precedes it, and a
                        // margin below only when text follows it.
                        if (_topText.Length > 0)
                        {
                            ((MarginLayoutParams)image.LayoutParameters).TopMargin = Constants.ImageMargin;
                        }

                        if (_bottomText.Length > 0)
                        {
                            ((MarginLayoutParams)image.LayoutParameters).BottomMargin = Constants.ImageMargin;
                        }
                    }
                    else
                    {
                        // no top text
                        _topText = null;
                        // With an image loaded but no marker in the text, the whole text is placed
                        // below the image.
                        _bottomText = _textbox.ProcessedText;
                    }
                }
            }

            // With no image (no URL or a failed load), all text goes in the top label and the
            // bottom label stays unused.
            if (image is null)
            {
                _topText = _textbox.ProcessedText;
                _bottomText = null;
            }

            labelTop.Text = _topText;
            labelBottom.Text = _bottomText;

            // The labels are hidden from accessibility, so the box is read as a whole through this
            // joined description.
            ContentDescription = _topText + " " + _bottomText;

            int leftMargin = Constants.Margin;
            int rightMargin = Constants.Margin;
            int topMargin = Constants.BoxSpacing;
            int bottomMargin = 0;

            // Each listed type picks its own background and adds half the indent to both side
            // margins; Sweetheart and Dim use mirrored left and right padding. Any other type
            // keeps the default margins and gets no background or padding here.
            switch (t.Type)
            {
                case TextBoxType.Mirth:
                    SetBackgroundResource(Resource.Drawable.translucent_white_box_line_mirth);
                    leftMargin += Constants.BoxIndent / 2;
                    rightMargin += Constants.BoxIndent / 2;
                    SetPadding(Constants.BoxPadding, Constants.BoxPadding, Constants.BoxPadding, Constants.BoxPadding);
                    break;
                case TextBoxType.Asura:
                    SetBackgroundResource(Resource.Drawable.translucent_white_box_line_asura);
                    leftMargin += Constants.BoxIndent / 2;
                    rightMargin += Constants.BoxIndent / 2;
                    SetPadding(Constants.BoxPadding, Constants.BoxPadding, Constants.BoxPadding, Constants.BoxPadding);
                    break;
                case TextBoxType.Sweetheart:
                    SetBackgroundResource(Resource.Drawable.translucent_white_box_line_sweetheart);
                    leftMargin += Constants.BoxIndent / 2;
                    rightMargin += Constants.BoxIndent / 2;
                    SetPadding(
                        Constants.BoxPadding + ScreenUtil.DpToPx(3f),
                        Constants.BoxPadding,
                        Constants.BoxPadding + Constants.BoxPaddingExtra,
                        Constants.BoxPadding);
                    break;
                case TextBoxType.Yokai:
                    SetBackgroundResource(Resource.Drawable.translucent_white_box_line_yokai);
                    leftMargin += Constants.BoxIndent / 2;
                    rightMargin += Constants.BoxIndent / 2;
                    SetPadding(Constants.BoxPadding, Constants.BoxPadding, Constants.BoxPadding, Constants.BoxPadding);
                    break;
                case TextBoxType.Dim:
                    SetBackgroundResource(Resource.Drawable.translucent_white_box_line_dim);
                    leftMargin += Constants.BoxIndent / 2;
                    rightMargin += Constants.BoxIndent / 2;
                    SetPadding(
                        Constants.BoxPadding + Constants.BoxPaddingExtra,
                        Constants.BoxPadding,
                        Constants.BoxPadding + ScreenUtil.DpToPx(3f),
                        Constants.BoxPadding);
                    break;
            }

            // An explicit width has the margins subtracted, so the box plus its margins fills
            // exactly the given width.
            if (width != -1)
            {
                width -= leftMargin + rightMargin;
            }

            // Space for the pause bar is reserved below the box while it plays; Finish subtracts
            // exactly this amount again.
            if (_textbox.AppendPauseBarSpace)
            {
                bottomMargin += Constants.BoxSpacing + Constants.PauseButtonHeight + Constants.BoxSpacing;
            }

            LayoutParams lp = new LinearLayout.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);
            lp.SetMargins(leftMargin, topMargin, rightMargin, bottomMargin);

            LayoutParameters = lp;

            // One parameters object is shared by both labels: full width, height from content and
            // no margins.
            MarginLayoutParams marginLayoutParams = new MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            marginLayoutParams.SetMargins(0, 0, 0, 0);

            labelTop.LayoutParameters = marginLayoutParams;
            labelTop.SetPadding(0, 0, 0, 0);

            labelBottom.LayoutParameters = marginLayoutParams;
            labelBottom.SetPadding(0, 0, 0, 0);

            // Only non-empty parts are added, always in the order top text, image, bottom text.
            if (!string.IsNullOrEmpty(_topText))
            {
                AddView(labelTop);
            }

            if (image is not null)
            {
                AddView(image);
            }

            if (!string.IsNullOrEmpty(_bottomText))
            {
                AddView(labelBottom);
            }

            // When animated, each label's height is locked after its first layout and its text
            // then cleared, so later reveals fill a box that is already full size.
            if (animated)
            {
                labelTop.ViewTreeObserver.AddOnGlobalLayoutListener(new HeightFixerGlobalLayoutListener(labelTop));
                labelBottom.ViewTreeObserver.AddOnGlobalLayoutListener(new HeightFixerGlobalLayoutListener(labelBottom));
            }
            else
            {
                Alpha = 1;
            }

            // Sanity checks
            _effect = _textbox.Effect;

            // When the user's speed setting equals 4, the typewriter effect is replaced by no
            // effect, so the text appears at once.
            if (((Global)Context.ApplicationContext).UserSettings.Speed == 4 && _effect == TextBoxEffect.Typewriter)
            {
                _effect = TextBoxEffect.None;
            }

            timer = new global::System.Timers.Timer();
            timer.AutoReset = false;
            timer.Interval = 8;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so every view change in
            // the loop goes through Post.
            timer.Elapsed += (object sender, ElapsedEventArgs e) => Animation_Loop(sender, e);
        }

        /// <summary>
        /// Advances index by one and returns 0 once it passes the end. Otherwise it posts a span
        /// update in which characters before index are black, the character at index keeps the
        /// label's own colour and the rest are transparent, so the text keeps its full layout. The
        /// returned delay depends on the character just revealed. For example, with "Hi." and index
        /// starting at -1, the calls reveal H and i with the letter delay, then "." with the dot
        /// delay, and the fourth call returns 0.
        /// </summary>
        private long AnimateTextLoop(TextView label, string text, ref int index)
        {
            index++;

            if (index >= text.Length)
            {
                return 0;
            }

            // A ref parameter cannot be captured by a lambda, and index keeps moving, so the
            // posted update works on a copy.
            int localIndex = index;

            label.Post(() =>
            {
                if (localIndex < text.Length - 1)
                {
                    SpannableString ss = new SpannableString(text);
                    ss.SetSpan(new ForegroundColorSpan(Color.Black), 0, localIndex, SpanTypes.ExclusiveExclusive);
                    ss.SetSpan(new ForegroundColorSpan(Color.Transparent), localIndex + 1, text.Length, SpanTypes.ExclusiveExclusive);
                    label.SetText(ss, TextView.BufferType.Spannable);
                }
                else
                {
                    // At the last character the plain text is set with no spans.
                    label.Text = text;
                }
            });

            if (text[index] == '.')
            {
                return ((Global)Context.ApplicationContext).UserSettings.GetTextDotDelay();
            }
            else if (text[index] == '\n')
            {
                return ((Global)Context.ApplicationContext).UserSettings.GetTextNewlineDelay();
            }
            return ((Global)Context.ApplicationContext).UserSettings.GetTextLetterDelay();
        }

        /// <summary>
        /// One step runs per tick: top text, then image, then bottom text, then Finish. Each branch
        /// restarts the timer itself and returns, so the next step waits for the delay set by the
        /// current one.
        /// </summary>
        private void Animation_Loop(object sender, ElapsedEventArgs e)
        {
            if (_shouldFinish)
            {
                timer.Stop();
                Finish();
                return;
            }

            if (!string.IsNullOrEmpty(_topText))
            {
                long delay = AnimateTextLoop(labelTop, _topText, ref _indexTop);
                // A delay of 0 means the top text is fully shown. Clearing _topText moves the loop
                // on and leaves the label untouched in Finish, because it already holds the full
                // text.
                if (delay == 0)
                {
                    _topText = null;
                    timer.Interval = ((Global)Context.ApplicationContext).UserSettings.GetTextLetterDelay();
                }
                else
                {
                    timer.Interval = delay;
                }

                timer.Start();
                return;
            }
            else if (image is not null && !_imageFinished)
            {
                // The fade runs on the UI thread, and the timer restarts only when the fade ends,
                // so the bottom text waits for the image to appear.
                image.Post(() =>
                {
                    ValueAnimator valueAnimator = ObjectAnimator.OfFloat(image, "alpha", 0, 1);
                    valueAnimator.SetDuration(300);
                    valueAnimator.AnimationEnd += (object s2, EventArgs e2) =>
                    {
                        _imageFinished = true;
                        timer.Interval = ((Global)Context.ApplicationContext).UserSettings.GetTextNewlineDelay();
                        timer.Start();
                    };
                    valueAnimator.Start();
                });
                return;
            }
            else if (!string.IsNullOrEmpty(_bottomText))
            {
                long delay = AnimateTextLoop(labelBottom, _bottomText, ref _indexBottom);
                if (delay == 0)
                {
                    _bottomText = null;
                    timer.Interval = ((Global)Context.ApplicationContext).UserSettings.GetTextLetterDelay();
                }
                else
                {
                    timer.Interval = delay;
                }

                timer.Start();
                return;
            }

            // Reached when no part remains to reveal.
            Finish();
        }

        /// <summary>
        /// The work is posted to the UI thread. A replay, or active touch exploration, skips the
        /// animation and finishes at once with all content shown.
        /// </summary>
        public void Run(bool isReplay)
        {
            Post(() =>
            {
                if (isReplay)
                {
                    Finish(isReplay);
                    return;
                }

                AccessibilityManager am = (AccessibilityManager)Context.GetSystemService(Android.Content.Context.AccessibilityService);
                if (am.IsTouchExplorationEnabled)
                {
                    Finish(isReplay);
                    return;
                }

                // Tapping to continue is wired up only when the textbox allows it.
                if (_textbox.AllowTapToContinue)
                {
                    Click += ContentBox_Click;
                    _subscribedToClick = true;
                }

                // Without the typewriter effect, the texts cleared by the height fixers are
                // restored before the fade, so the box fades in fully filled.
                if (_effect != TextBoxEffect.Typewriter)
                {
                    if (!string.IsNullOrEmpty(_topText))
                    {
                        labelTop.Text = _topText;
                    }

                    if (image is not null)
                    {
                        image.Alpha = 1f;
                    }

                    if (!string.IsNullOrEmpty(_bottomText))
                    {
                        labelBottom.Text = _bottomText;
                    }
                }

                // The box fades to BoxAlpha, not to 1. When the fade ends, the indices are set to
                // -1, so the first reveal step shows character 0.
                ValueAnimator valueAnimator = ObjectAnimator.OfFloat(this, "alpha", 0, Constants.BoxAlpha);
                valueAnimator.SetDuration(300);
                valueAnimator.AnimationEnd += (object s, EventArgs e) =>
                {
                    _indexTop = -1;
                    _indexBottom = -1;
                    _imageFinished = false;

                    if (_effect == TextBoxEffect.Typewriter)
                    {
                        timer.Interval = ((Global)Context.ApplicationContext).UserSettings.GetTextLetterDelay();

                        timer.Start();
                    }
                    else
                    {
                        Finish();
                    }
                };
                valueAnimator.Start();
            });
        }

        /// <summary>
        /// The click handler detaches itself and restarts the timer at 10 ms, so the next tick sees
        /// _shouldFinish and calls Finish.
        /// </summary>
        private void ContentBox_Click(object sender, EventArgs e)
        {
            _shouldFinish = true;
            if (_subscribedToClick)
            {
                _subscribedToClick = false;
                Click -= ContentBox_Click;
            }
            timer.Interval = 10;
            timer.Start();
            
        }

        /// <summary>
        /// _finished is set before the UI work is posted, so calls from both the timer and the
        /// click end up raising Finished only once.
        /// </summary>
        private void Finish(bool isReplay = false)
        {
            if (_finished) return;
            timer.Stop();
            if (_subscribedToClick)
            {
                _subscribedToClick = false;
                Click -= ContentBox_Click;
            }
            _finished = true;

            Post(() =>
            {
                ClearAnimation();

                Alpha = Constants.BoxAlpha;

                // Parts that the loop has already revealed are null by now and keep the text they
                // show.
                if (!string.IsNullOrEmpty(_topText))
                {
                    labelTop.Text = _topText;
                }

                if (image is not null)
                {
                    image.Alpha = 1f;
                }

                if (!string.IsNullOrEmpty(_bottomText))
                {
                    labelBottom.Text = _bottomText;
                }

                // This subtracts exactly the space the constructor added for the pause bar.
                if (_textbox.AppendPauseBarSpace)
                {
                    ((LinearLayout.LayoutParams)LayoutParameters).
                        BottomMargin -= Constants.BoxSpacing + Constants.PauseButtonHeight + Constants.BoxSpacing;
                }

                Finished?.Invoke(this, _textbox.Id);
            });
        }

        /// <summary>
        /// Moves accessibility focus onto the box and sends focus events, so a screen reader
        /// announces its content description.
        /// </summary>
        public void PutAccessibilityFocus(bool isReplay)
        {
            PerformAccessibilityAction(Android.Views.Accessibility.Action.AccessibilityFocus, null);
            SendAccessibilityEvent(EventTypes.ViewAccessibilityFocused);
            SendAccessibilityEvent(EventTypes.ViewFocused);
        }

        /// <summary>
        /// Runs once, after the label's first layout.
        /// </summary>
        class HeightFixerGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private readonly TextView box;

            public HeightFixerGlobalLayoutListener(TextView box)
            {
                this.box = box;
            }

            public void OnGlobalLayout()
            {
                // prevent the bounce effect here by always matching the measured size using getHeight
                int height = box.Height;
                // The text is cleared just below, so this minimum height keeps the label at the
                // height of its full text.
                box.SetMinimumHeight(height);

                box.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);

                box.Text = "";
            }
        }

        /// <summary>
        /// Runs once, after the image's first layout, and sets the image's horizontal gravity
        /// within the box from the textbox's alignment.
        /// </summary>
        class ScaleFixerGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private readonly ImageView img;
            private readonly Textbox box;

            public ScaleFixerGlobalLayoutListener(ImageView img, Textbox box)
            {
                this.img = img;
                this.box = box;
            }

            public void OnGlobalLayout()
            {
                img.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                // Gravity is set only when the image's parameters are LinearLayout parameters;
                // otherwise the alignment is left unchanged.
                if (img.LayoutParameters is LinearLayout.LayoutParams lp)
                {
                    switch (box.ImageHorizontalAlignment)
                    {
                        case AlignmentPosition.Center:
                            lp.Gravity = GravityFlags.Center;
                            break;
                        case AlignmentPosition.Right:
                            lp.Gravity = GravityFlags.Right;
                            break;
                        default:    // captures Left and Unset
                            lp.Gravity = GravityFlags.Left;
                            break;
                    }
                }
            }
        }
    }
}
