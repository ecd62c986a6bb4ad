/*
 * A narrative with no data that asks for a rating prompt.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class RatingPrompt : Narrative
    {
    }
}
