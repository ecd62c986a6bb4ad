/*
 * Registers modifiers(targetId, characterId). It sums the decimal results of all game modifiers
 * whose TargetId and TargetOwner match the target and character; the character first passes
 * through HandleSmartKeys. Each modifier's Expression is evaluated as a new CalculationExpression
 * with the default variable table, so none of the caller's variables reach it. No match gives 0.
 */
using System.Linq;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Model;

namespace EvsaVex.Core.Calculation.Functions
{
    public class ModifiersFunction : GameFunctionBase
    {
        public override string Name => "modifiers";

        public ModifiersFunction(Game game) : base(game)
        {
        }

        public override object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length != 2)
                throw new ExpressiveException("Modifier function expects 2 parameters: TargetId of calculation(s) to affect, and CharacterId.");

            var targetObj = parameters[0].Evaluate(Variables);
            if (!(targetObj is string targetId))
                throw new ExpressiveException("TargetId not valid.");
            
            var ownerObj = parameters[1].Evaluate(Variables);
            if (!(ownerObj is string ownerId))
                throw new ExpressiveException("CharacterId not valid.");

            ownerId = HandleSmartKeys(ownerId);

            var result = 0m;
            // The stored TargetId and TargetOwner are compared exactly with the AsId forms of the
            // arguments, so only stored values already in that form match.
            foreach (var mod in Game.Modifiers.Where(x => x.TargetId == targetId.AsId() && x.TargetOwner == ownerId.AsId()))
            {
                // A new expression for each modifier means it is prepared again on every call; a
                // failing modifier adds 0.
                var exp = new Calculation.CalculationExpression(mod.Expression);
                result += exp.EvaluateAsDecimal(Game);
            }

            return result;
        }
    }
}
