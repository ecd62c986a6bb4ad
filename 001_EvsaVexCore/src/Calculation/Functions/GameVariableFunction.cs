/*
 * Provides the expression function gamevariable, which reads one game variable by its string key
 * and yields zero when that variable has no value.
 */
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;
using EvsaVex.Core.Model;
using System.Collections.Generic;

namespace EvsaVex.Core.Calculation.Functions
{
    public class GameVariableFunction : IFunction
    {
        private readonly Model.Game _game;
        public IDictionary<string, object> Variables {
            get;
            set;
        }
        public string Name => "gamevariable";

        public GameVariableFunction(Model.Game game)
        {
            _game = game;
        }

        public object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length == 0)
            {
                throw new ExpressiveException($"GameVariable function needs one string parameter (key of game variable)..");
            }
            if (!(parameters[0].Evaluate(Variables) is string key))
            {
                throw new ExpressiveException($"GameVariable function parameter 1 should be a string.");
            }
            // Keys are lowercased before lookup, so GameVariable("HP") reads the entry stored
            // under "hp". Any parameters after the first are ignored.
            key = key.ToLowerInvariant();
            // A missing value becomes the decimal 0m rather than null, so arithmetic on an unset
            // variable still evaluates.
            return _game.Variables.Get(key) ?? 0m;
        }
    }
}
