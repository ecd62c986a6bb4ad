/*
 * Adds the IncrementBy expression to a variable through the shared delta logic, with no visible
 * output.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class IncrementVariable : VariableDelta
    {
        public string IncrementBy { get; set; }

        protected override ActionResult Execute (Game game)
        {
            this.DeltaExpression = IncrementBy;
            this.ApplyDelta(game);
            return ActionResult.Empty();
        }
    }
}
