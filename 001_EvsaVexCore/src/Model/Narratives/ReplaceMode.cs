/*
 * Four replacement styles; Replace is numbered zero and thus the default value.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum ReplaceMode
    {
        Replace = 0,
        Fade = 1,
        CrossFade = 2,
        Queue = 3,
    }
}
