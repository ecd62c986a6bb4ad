/*
 * A narrative that opens content purchasing for the named content packs.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class ShowContentPurchasing : Narrative
    {
        public string[] ContentPackNames { get; set; }
    }
}
