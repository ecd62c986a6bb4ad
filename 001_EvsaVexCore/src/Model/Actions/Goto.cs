/*
 * Looks up an action by its token-expanded reference and runs it, marking the result terminating;
 * a missing target yields an empty terminating result.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class Goto : FableAction
    {
        public string ChoiceReference { get; set; }

        protected override ActionResult Execute (Game game)
        {
            var action = game.Find(this.ChoiceReference.ReplaceTokens(game));
            if (action == null)
            {
                return new ActionResult().Terminate();
            }
            return action.ExecuteOuter(game).Terminate();
        }
    }
}
