/*
 * Removes one modifier by id. The id is token-expanded and normalized with AsId, and may be a
 * keyword naming the player, the opponent or the acting combatant.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class RemoveModifier : FableAction
    {
        public string ModifierId { get; set; }

        protected override ActionResult Execute (Game game)
        {
            var resolvedId = HandleSmartKeys(this.ModifierId.ReplaceTokens(game).AsId(), game);

            // An id with no matching modifier leaves the list unchanged.
            var existing = game.Modifiers.FirstOrDefault(x => x.Id == resolvedId);
            if (existing != null)
            {
                game.Modifiers.Remove(existing);
            }
            return ActionResult.Empty();
        }

        private string HandleSmartKeys (string key, Game game)
        {
            if (key.ToLowerInvariant() == "player")
            {
                key = Constants.PlayerCharacterId;
            }

            // "opponent" and "my" resolve only while both a scene and a combat are active;
            // "player" resolves at any time. "opponent" reads the opponent variable and falls back
            // to a fixed literal when it is unset; "my" becomes null when no turn is set.
            if (game.CurrentScene != null && game.CurrentCombat != null)
            {
                if (key.ToLowerInvariant() == "opponent")
                {
                    key = game.Variables.GetAsString("opponent") ?? "xxnaxx";
                }
                if (key.ToLowerInvariant() == "my")
                {
                    key = game.CurrentCombat.CurrentTurnCombatant?.CharacterId;
                }
            }

            return key;
        }
    }
}
