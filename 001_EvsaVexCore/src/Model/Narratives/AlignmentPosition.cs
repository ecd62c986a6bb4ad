/*
 * Left, center or right alignment, explicitly numbered zero through two.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum AlignmentPosition
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }
}
