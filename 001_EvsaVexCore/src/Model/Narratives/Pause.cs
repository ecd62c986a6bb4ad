/*
 * A pause narrative with a type, a wait time and an optional tap-to-end.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class Pause : Narrative
    {
        public PauseType Type { get; set; }
        public int WaitTime { get; set; }
        public bool AllowTapToEnd { get; set; }
    }
}
