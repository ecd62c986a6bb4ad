/*
 * Three pause styles; Invisible is numbered zero, so it is the default.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum PauseType
    {
        Invisible = 0,
        Bar = 1,
        Short = 2,
    }
}
