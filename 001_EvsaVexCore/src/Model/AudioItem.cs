/*
 * Plain data holder describing how one audio file should be played; it carries no behaviour.
 */
using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core.Model
{
    public class AudioItem
    {
        public string Filename { get; set; }
        public float Volume { get; set; }
        public LoopMode LoopMode { get; set; }
        public ReplaceMode ReplaceMode { get; set; }
        public int FadeTime { get; set; }
    }
}
