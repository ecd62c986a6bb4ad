// Stand-in for the Android platform (Android.Animation): only the members the app calls.
// Animators apply their end values and raise AnimationEnd on the UI queue after their delay and
// duration, never inside Start().
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace Android.Animation
{
    public interface ITimeInterpolator
    {
    }

    public abstract class Animator : Java.Lang.Object
    {
        protected long? Duration { get; private set; }

        public long StartDelay { get; set; }

        public event EventHandler AnimationEnd;

        public virtual Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>
        /// The interpolator is ignored; the stub jumps to end values, while Android shapes each
        /// frame's progress with it.
        /// </summary>
        public void SetInterpolator(ITimeInterpolator value)
        {
        }

        /// <summary>
        /// Delay plus duration: how long after Start() the animation ends.
        /// </summary>
        internal virtual long TotalTime => StartDelay + (Duration ?? 300);

        public void Start() => Start(0);

        private int _runs;
        private bool _running;

        /// <summary>
        /// Starts after an extra delay; the end values and AnimationEnd come at the end.
        /// </summary>
        internal virtual void Start(long extraDelay)
        {
            var run = ++_runs;
            _running = true;
            Looper.MainLooper.Enqueue(() =>
            {
                // An end that belongs to a cancelled or restarted run does nothing.
                if (run != _runs || !_running)
                    return;
                _running = false;
                ApplyEndValue();
                AnimationEnd?.Invoke(this, EventArgs.Empty);
            }, extraDelay + TotalTime);
        }

        /// <summary>
        /// Stops where it is, without its end values; AnimationEnd comes at once.
        /// </summary>
        public void Cancel()
        {
            if (!_running)
                return;
            _running = false;
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void ApplyEndValue()
        {
        }
    }

    public class ValueAnimator : Animator
    {
        protected int[] IntValues { get; set; }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { IntValues = values };

        public Java.Lang.Object AnimatedValue { get; private set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        internal override void ApplyEndValue()
        {
            if (IntValues == null || IntValues.Length == 0)
                return;
            AnimatedValue = (Java.Lang.Object)IntValues[IntValues.Length - 1];
            // Update fires once, with only the last value, unlike Android, which fires it each
            // frame with the values in between.
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }

    public class ObjectAnimator : ValueAnimator
    {
        private View _target;
        private string _property;
        private float[] _floatValues;

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            // A target that is not a View is dropped, so its animation changes nothing.
            return new ObjectAnimator { _target = target as View, _property = propertyName, _floatValues = values };
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            return new ObjectAnimator { _target = target as View, _property = propertyName, IntValues = values };
        }

        internal override void ApplyEndValue()
        {
            if (_target == null)
                return;
            var end = _floatValues != null ? _floatValues.Last() : IntValues.Last();
            // Only these four property names are applied; any other leaves the target unchanged,
            // unlike Android, which calls the named property's setter.
            switch (_property)
            {
                case "alpha":
                    _target.Alpha = end;
                    break;
                case "y":
                    _target.SetY(end);
                    break;
                case "scrollX":
                    _target.ScrollX = (int)end;
                    break;
                case "scrollY":
                    _target.ScrollY = (int)end;
                    break;
            }
        }
    }

    public class AnimatorSet : Animator
    {
        private readonly List<(Animator animator, long offset)> _children = new List<(Animator, long)>();

        public void PlayTogether(params Animator[] items)
        {
            foreach (var item in items)
                _children.Add((item, 0));
        }

        public Builder Play(Animator anim)
        {
            _children.Add((anim, 0));
            return new Builder(this, anim);
        }

        public override Animator SetDuration(long duration)
        {
            base.SetDuration(duration);
            foreach (var child in _children)
                child.animator.SetDuration(duration);
            return this;
        }

        internal override long TotalTime => StartDelay + (_children.Count == 0 ? 0 : _children.Max(c => c.offset + c.animator.TotalTime));

        internal override void Start(long extraDelay)
        {
            foreach (var child in _children)
                child.animator.Start(extraDelay + StartDelay + child.offset);
            base.Start(extraDelay);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AnimatorSet _set;
            private readonly Animator _anchor;

            internal Builder(AnimatorSet set, Animator anchor)
            {
                _set = set;
                _anchor = anchor;
            }

            public Builder With(Animator anim)
            {
                _set._children.Add((anim, _set.OffsetOf(_anchor)));
                return this;
            }

            public Builder Before(Animator anim)
            {
                _set._children.Add((anim, _set.OffsetOf(_anchor) + _anchor.TotalTime));
                return this;
            }
        }

        private long OffsetOf(Animator anim) => _children.First(c => c.animator == anim).offset;
    }
}
