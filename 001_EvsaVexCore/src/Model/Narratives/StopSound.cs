/*
 * Stops the sound carrying Tag, fading out over FadeTime.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class StopSound : Narrative
    {
        public string Tag { get; set; }
        public int FadeTime { get; set; }
    }
}
