/*
 * Adapts an Action into an object whose Report forwards a value, a name and a verbose progress
 * type unchanged.
 */
using System;

namespace EvsaVex.Core.Mobile
{
    public class VerboseProgressCallback
    {
        private readonly Action<double, string, VerboseProgressType> _callback;

        public VerboseProgressCallback(Action<double, string, VerboseProgressType> callback)
        {
            _callback = callback;
        }

        public void Report(double value, string name, VerboseProgressType progressType)
        {
            // A null callback passed to the constructor only fails here.
            _callback(value, name, progressType);
        }
    }
}
