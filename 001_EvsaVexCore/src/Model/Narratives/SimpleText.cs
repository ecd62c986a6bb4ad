/*
 * Plain text narrative. GetText runs token replacement over Text for the game, and ProcessedText
 * holds a result stored by callers.
 */
namespace EvsaVex.Core.Model.Narratives
{
    public class SimpleText : Narrative
    {
        public string Text { get; set; }
        public string ProcessedText { get; set; }

        public virtual string GetText(Game game)
        {
            return Text.ReplaceTokens(game);
        }
    }
}
