/*
 * Serves as a shared base for game-aware expression functions. Derived classes supply Name and
 * Evaluate and get the game passed to the constructor. They can also resolve keyword keys through
 * HandleSmartKeys before looking them up.
 */
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;
using EvsaVex.Core.Model;
using System.Collections.Generic;

namespace EvsaVex.Core.Calculation.Functions
{
    public abstract class GameFunctionBase : IFunction
    {
        public abstract string Name { get; }
        protected Model.Game Game {
            get;
            private set;
        }
        public IDictionary<string, object> Variables {
            get;
            set;
        }

        protected GameFunctionBase(Model.Game game)
        {
            Game = game;
        }

        /// <summary>
        /// The comparisons ignore case, and a null key throws here. "opponent" and "my" are
        /// resolved only while both a scene and a combat are active; otherwise they come back
        /// unchanged. "my" yields null when no combatant holds the current turn.
        /// </summary>
        protected string HandleSmartKeys(string key)
        {
            if (key.ToLowerInvariant() == "player")
            {
                key = Constants.PlayerCharacterId;
            }
            if (Game.CurrentScene != null && Game.CurrentCombat != null)
            {
                if (key.ToLowerInvariant() == "opponent")
                {
                    key = Game.Variables.GetAsString("opponent") ?? "xxnaxx";
                }
                if (key.ToLowerInvariant() == "my")
                {
                    key = Game.CurrentCombat.CurrentTurnCombatant?.CharacterId;
                }
            }
            return key;
        }

        public abstract object Evaluate(IExpression[] parameters, ExpressiveOptions options);
    }
}
