using System;

namespace EvsaVex.Core.Mobile
{
    /// <summary>
    /// A dumm implementation of <see cref="INarrativeRenderer"/>,
    /// that directly calls its Finished event.
    /// </summary>
    /// <seealso cref="EvsaVex.Core.Mobile.INarrativeRenderer" />
    public class DummNarrativeRenderer : INarrativeRenderer
    {
        public event EventHandler<string> Finished;

        /// <summary>
        /// Raises Finished synchronously inside Run, so a queue driving this renderer moves on
        /// before Run returns.
        /// </summary>
        public void Run(bool isReplay)
        {
            // The id is a fresh GUID, so the queue's MarkNarrativeDisplayed call never matches a
            // real narrative id.
            this.Finished?.Invoke(this, Guid.NewGuid().ToString());
        }
    }
}
