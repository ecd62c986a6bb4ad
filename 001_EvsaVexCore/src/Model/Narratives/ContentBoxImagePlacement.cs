/*
 * Top, center or bottom image placement, explicitly numbered zero through two.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public enum ContentBoxImagePlacement
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }
}
