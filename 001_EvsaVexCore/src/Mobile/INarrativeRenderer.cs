/*
 * Runs a narrative, as replay or not, and raises Finished with a string.
 */
using System;

namespace EvsaVex.Core.Mobile
{
    public interface INarrativeRenderer
    {
        void Run(bool isReplay);
        event EventHandler<string> Finished;
    }
}
