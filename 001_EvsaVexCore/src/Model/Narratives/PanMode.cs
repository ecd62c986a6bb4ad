/*
 * Pan direction choices; default(PanMode) is None, numbered zero.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum PanMode
    {
        None = 0,
        FromLeft = 1,
        FromRight = 2,
    }
}
