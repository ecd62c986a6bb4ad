/*
 * Wraps one narrative element and emits it when its condition holds. Before emitting, it resolves
 * SimpleText text and a Textbox image URL against the current game state.
 */
using EvsaVex.Core.Model.Narratives;
using System;

namespace EvsaVex.Core.Model.Actions
{
    public class NarrativeAction : FableAction
    {
        public Narrative Narrative { get; set; }

        /// <summary>
        /// This constructor gives a fresh 32-character hex id; the narrative constructor leaves Id
        /// unset.
        /// </summary>
        public NarrativeAction()
        {
            Id = Guid.NewGuid().ToString("N");
        }

        public NarrativeAction(Narrative narrative)
        {
            Narrative = narrative;
        }
        
        protected override ActionResult Execute (Game game)
        {
            // A null narrative makes the comparison null rather than true, so it yields an empty
            // result.
            if (Narrative?.Condition.Evaluate(game, Narrative?.Id) == true)
            {
                var text = Narrative as SimpleText;
                if (text != null)
                {
                    text.ProcessedText = text.GetText(game);
                }

                var tb = Narrative as Textbox;
                if (tb != null)
                {
                    tb.ProcessedImageUrl = tb.ImageUrl?.ReplaceTokens(game);
                }

                return new ActionResult(Narrative);
            }
            return ActionResult.Empty();
        }
    }
}
