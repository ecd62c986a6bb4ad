/*
 * Adds an expression to a score variable and returns a green bubble showing the gain and the
 * score's mapped display name, or its key when no name is mapped.
 */
using EvsaVex.Core.Model.Narratives;
using System;

namespace EvsaVex.Core.Model.Actions
{
    public class IncrementScore : VariableDelta
    {
        public string IncrementBy { get; set; }

        protected override ActionResult Execute (Game game)
        {
            this.DeltaExpression = IncrementBy;
            var res = this.ApplyDelta(game);
            var name = this.Key;

            Func<string> getName;
            if (game.Translations.ScoreNameMappings.TryGetValue(this.Key, out getName))
            {
                name = getName();

            }

            // The "##0" pattern always prints at least one digit, so a zero gain shows as "+0".
            var b = new Bubble() { Id = this.Id + "-bubble", Type = BubbleType.Green, Text = string.Format("{0} +{1:##0}", name, res) };
            return new ActionResult(b);
        }
    }
}
