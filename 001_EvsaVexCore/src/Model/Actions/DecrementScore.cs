/*
 * Subtracts an expression from a score variable and returns a red bubble showing the score's
 * mapped display name (or its key) and the amount lost.
 */
using EvsaVex.Core.Model.Narratives;
using System;

namespace EvsaVex.Core.Model.Actions
{
    public class DecrementScore : VariableDelta
    {
        public string DecrementBy { get; set; }

        protected override ActionResult Execute (Game game)
        {
            // The "-(...)" wrapper negates the whole expression: "2+3" becomes "-(2+3)", which is
            // -5, not -2+3.
            this.DeltaExpression = "-(" + DecrementBy + ")";
            var res = this.ApplyDelta(game);
            var name = this.Key;

            Func<string> getName;
            if (game.Translations.ScoreNameMappings.TryGetValue(this.Key, out getName))
            {
                name = getName();
                
            }

            var b = new Bubble() { Id = this.Id + "-bubble", Type = BubbleType.Red, Text = string.Format("{0} -{1:###}", name, -res) };
            return new ActionResult(b);
        }
    }
}
