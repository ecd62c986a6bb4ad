/*
 * Evaluates an inline calculation as a decimal and stores it under "roll." plus RollId exactly as
 * given. An empty expression does nothing and leaves any earlier value in place.
 */
using EvsaVex.Core.Calculation;

namespace EvsaVex.Core.Model.Actions
{
    public class RunInlineRoll : FableAction
    {
        public string RollId { get; set; }
        public string Expression { get; set; }

        protected override ActionResult Execute (Game game)
        {
            if (string.IsNullOrEmpty(Expression))
            {
                return ActionResult.Empty();
            }
            var ce = new CalculationExpression(Expression);
            var res = ce.EvaluateAsDecimal(game);
            game.Variables.Set("roll." + RollId, res);

            return ActionResult.Empty();
        }
    }
}
