/*
 * A sound narrative with a file path, a volume, loop and replace modes, a tag, and a
 * background-music flag.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class Sound : Narrative
    {
        public string SoundFilePath { get; set; }
        public float Volume { get; set; }
        public LoopMode Loop { get; set; }
        public ReplaceMode Replace { get; set; }
        public string Tag { get; set; }

        public bool IsBackgroundMusic { get; set; }

    }
}
