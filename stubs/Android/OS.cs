// Stand-in for the Android platform (Android.OS, Android.Runtime): only the members the app calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        public static string Model => "Host Phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class Handler
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Enqueue(action, 0);
            return true;
        }
    }

    /// <summary>
    /// The one UI message queue. Post never runs inline; PostDelayed waits; anything may post from
    /// any thread. The host's thread runs the queue with a SynchronizationContext that posts here.
    /// </summary>
    public class Looper
    {
        private readonly object _lock = new object();
        private readonly List<(long due, long order, Action action)> _queue = new List<(long, long, Action)>();
        private long _order;
        private Thread _thread;
        private int _asyncOperations;

        public static Looper MainLooper { get; } = new Looper();

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal static long Now => Environment.TickCount64;

        internal void Enqueue(Action action, long delayMs)
        {
            lock (_lock)
            {
                _queue.Add((Now + Math.Max(0, delayMs), _order++, action));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Makes the calling thread the UI thread, with an empty queue.
        /// </summary>
        internal void Prepare()
        {
            lock (_lock)
                _queue.Clear();
            _asyncOperations = 0;
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
        }

        /// <summary>
        /// Runs messages until none has run for quietMs and no delayed message falls due within
        /// that time, or until maxMs has passed.
        /// </summary>
        internal void RunUntilIdle(int quietMs, int maxMs)
        {
            var start = Now;
            var lastWork = Now;
            while (Now - start < maxMs)
            {
                Action next = null;
                long wait;
                lock (_lock)
                {
                    var now = Now;
                    var index = -1;
                    for (var i = 0; i < _queue.Count; i++)
                    {
                        if (_queue[i].due <= now && (index < 0 || _queue[i].order < _queue[index].order))
                            index = i;
                    }

                    if (index >= 0)
                    {
                        next = _queue[index].action;
                        _queue.RemoveAt(index);
                        wait = 0;
                    }
                    else
                    {
                        var firstDue = long.MaxValue;
                        foreach (var item in _queue)
                            firstDue = Math.Min(firstDue, item.due);
                        // Idle: nothing due soon and no async handler (e.g. an awaited download) still running.
                        if (firstDue - now > quietMs && now - lastWork >= quietMs && Volatile.Read(ref _asyncOperations) == 0)
                            return;
                        wait = Math.Max(1, Math.Min(firstDue - now, 20));
                        Monitor.Wait(_lock, (int)wait);
                    }
                }

                if (next != null)
                {
                    next();
                    lastWork = Now;
                }
            }
        }

        private class UiSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public UiSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref _looper._asyncOperations);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _looper._asyncOperations);
                _looper.Enqueue(() => { }, 0);
            }
        }
    }
}
