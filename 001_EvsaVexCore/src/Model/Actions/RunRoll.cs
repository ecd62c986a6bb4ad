/*
 * Finds the predefined calculation whose id equals RollId after AsId, evaluates it as a decimal
 * and stores it under "roll." plus that normalized id. An unknown id changes nothing.
 */
using EvsaVex.Core.Calculation;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class RunRoll : FableAction
    {
        public string RollId { get; set; }

        protected override ActionResult Execute (Game game)
        {
            var roll = game.Calculations.FirstOrDefault(x => x.Id == RollId.AsId());
            if (roll == null)
            {
                return ActionResult.Empty();
            }
            var ce = new CalculationExpression(roll.Expression);
            var res = ce.EvaluateAsDecimal(game);
            game.Variables.Set("roll." + RollId.AsId(), res);

            return ActionResult.Empty();
        }
    }
}
