/*
 * Sets the token-expanded, lower-cased flag variable to false, so names that differ only in case
 * reach the same variable.
 */
using System;

namespace EvsaVex.Core.Model.Actions
{
    public class ResetFlag : FableAction
    {
        public string Key { get; set; }

        protected override ActionResult Execute (Game game)
        {
            game.Variables.Set(this.Key.ReplaceTokens(game).ToLowerInvariant(), false);
            return ActionResult.Empty();
        }
    }
}
