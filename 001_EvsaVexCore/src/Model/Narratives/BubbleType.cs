/*
 * Two bubble colors; Green is numbered zero and so is the default.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum BubbleType
    {
        Green = 0,
        Red = 1,
    }
}
