/*
 * Adapts an Action into an object with a Report method that forwards the value and progress type
 * unchanged.
 */
using System;

namespace EvsaVex.Core.Mobile
{
    public class ProgressCallback
    {
        private readonly Action<double, ProgressType> _callback;

        public ProgressCallback(Action<double, ProgressType> callback)
        {
            _callback = callback;
        }

        public void Report(double value, ProgressType progressType)
        {
            // The constructor accepts null, so a null callback only fails here.
            _callback(value, progressType);
        }
    }
}
