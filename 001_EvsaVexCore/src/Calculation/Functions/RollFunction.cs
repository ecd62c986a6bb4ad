/*
 * Provides the expression function roll, which looks up a game calculation by id, evaluates its
 * expression against the game, stores the result in a game variable and returns it. The variable
 * is named "roll." followed by the optional second argument, or by the calculation id when that
 * argument is absent.
 */
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;
using EvsaVex.Core.Model;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Calculation.Functions
{
    public class RollFunction : IFunction
    {
        private readonly Model.Game _game;
        public IDictionary<string, object> Variables {
            get;
            set;
        }
        public string Name => "roll";

        public RollFunction(Model.Game game)
        {
            _game = game;
        }

        public object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length == 0)
            {
                throw new ExpressiveException($"Roll function needs at least one parameter.");
            }
            if (parameters.Length > 2)
            {
                throw new ExpressiveException($"Roll function takes one or two parameters.");
            }
            if (!(parameters[0].Evaluate(Variables) is string id))
            {
                throw new ExpressiveException($"Roll function parameter 1 should be id of calculation.");
            }
            id = id.AsId();
            // Lookup ignores case and takes the first calculation whose id matches. An unknown id
            // throws rather than returning zero.
            var gameCalculation = _game.Calculations.FirstOrDefault(c => c.Id.ToLowerInvariant() == id.ToLowerInvariant());
            if (gameCalculation == null)
            {
                throw new ExpressiveException($"Roll function could not find game calculation with id '{id}'.");
            }
            string variable;
            if (parameters.Length == 2)
            {
                if (!(parameters[1].Evaluate(Variables) is string resultVarName))
                {
                    throw new ExpressiveException($"Roll function parameter 2 should be a valid variable name.");
                }
                // The name is used exactly as given, without lowercasing or AsId, so
                // roll("attack", "hit") stores its result under "roll.hit".
                variable = resultVarName;
            }
            else
            {
                variable = id;
            }
            var exp = new CalculationExpression(gameCalculation.Expression);
            // Each call builds a new CalculationExpression from the calculation's Expression and
            // evaluates it, so repeated rolls are computed separately rather than reused.
            var result = exp.Evaluate(_game, null, null);
            _game.Variables.Set($"roll.{variable}", result);

            return result;
        }
    }
}
