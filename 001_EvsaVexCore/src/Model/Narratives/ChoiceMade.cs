/*
 * Records the text of a chosen option and its box type.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class ChoiceMade : Narrative
    {
        public string Text { get; set; }
        public TextBoxType BoxType { get; set; }
    }
}
