/*
 * A narrative with no data that asks to show the about box.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class ShowAboutBox : Narrative
    {
    }
}
