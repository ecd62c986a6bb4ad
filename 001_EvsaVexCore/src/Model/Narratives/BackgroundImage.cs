/*
 * A background picture narrative with a file name, a pan mode, and fade-in and pan durations.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class BackgroundImage : Narrative
    {
        public string Filename { get; set; }

        public int FadeInDuration { get; set; } = 800;
        public int PanDuration { get; set; } = 3000;
        public PanMode Pan { get; set; }
    }
}
