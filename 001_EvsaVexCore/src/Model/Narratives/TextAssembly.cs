/*
 * Runs the child actions in order and joins the processed text of their SimpleText narratives into
 * one textbox. Other narratives and all choices pass through in the order they arrive, and the
 * combined textbox is appended last. The textbox's text, processed text and image URL are filled
 * in only after every child has run.
 */
using System.Collections.Generic;
using System.Text;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Choices;

namespace EvsaVex.Core.Model.Narratives
{
    public class TextAssembly : NarrativeAction
    {
        public Textbox Narrative { get; set; }

        public TextAssembly()
        {
            Actions = new List<FableAction>();
            Narrative = new Textbox();
        }
        public List<FableAction> Actions { get; set; }

        protected override ActionResult Execute(Game game)
        {
            // Text is set on a clone, not on the configured Narrative.
            var textbox = Narrative.Clone();
            var sb = new StringBuilder();
            var aggregated = new ActionResult();

            foreach (var action in Actions)
            {
                // Each child's condition is evaluated with this assembly's Id, not the child's
                // own.
                if (!action.Condition.Evaluate(game, Id)) continue;

                var childResult = action.ExecuteOuter(game);
                aggregated.Append(childResult.Choices);
                foreach (var narrative in childResult.Narratives)
                {
                    if (narrative is SimpleText childText)
                    {
                        // Text is taken from ProcessedText, and text that is only whitespace is
                        // dropped.
                        var text = childText.ProcessedText;
                        if (!string.IsNullOrEmpty(text.Trim()))
                        {
                            // With AutoSpace, "door" then "opens" gives "door opens", while ",
                            // slowly" or text following a trailing space is joined without a
                            // space.
                            if (AutoSpace && sb.Length > 0 && !text.StartsWith(" ") && !text.StartsWith(",") &&
                                !text.StartsWith(".") &&
                                !sb.ToString().EndsWith(" "))
                            {
                                sb.Append(" ");
                            }

                            sb.Append(text);
                        }
                    }
                    else
                    {
                        aggregated.Append(narrative);
                    }
                }
            }

            // For convenience's sake, we uppercase the first char
            textbox.Text = sb.ToString().UpperStart();

            // Processed text is rendered from the combined Text after the first letter is
            // uppercased.
            textbox.ProcessedText = textbox.GetText(game);
            textbox.ProcessedImageUrl = textbox.ImageUrl?.ReplaceTokens(game);
            aggregated.Append(textbox);

            return aggregated;
        }

        public bool AutoSpace { get; set; } = true;
    }
}
