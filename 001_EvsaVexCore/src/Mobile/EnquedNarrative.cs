/*
 * Pairs a narrative object with a replay flag for SequentialRenderingQueue.
 */
using Newtonsoft.Json.Linq;

namespace EvsaVex.Core.Mobile
{
    public class EnquedNarrative
    {
        public object Narrative { get; set; }
        public bool IsReplay { get; set; }
    }
}
