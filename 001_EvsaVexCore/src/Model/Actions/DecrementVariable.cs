/*
 * Subtracts the DecrementBy expression from a variable through the shared delta logic and shows
 * nothing.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class DecrementVariable : VariableDelta
    {
        public string DecrementBy { get; set; }

        protected override ActionResult Execute (Game game)
        {
            this.DeltaExpression = "-(" + DecrementBy + ")";
            this.ApplyDelta(game);
            return ActionResult.Empty();
        }
    }
}
