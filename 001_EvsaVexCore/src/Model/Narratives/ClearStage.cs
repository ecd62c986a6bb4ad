/*
 * A narrative that clears the stage and can also stop audio.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class ClearStage : Narrative
    {
        public bool StopAudio { get; set; }
    }
}
