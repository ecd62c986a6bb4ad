/*
 * Ends the running fight through game.CurrentCombat; with no fight active it returns null.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class EndCombat : FableAction
    {
        protected override ActionResult Execute (Game game)
        {
            return game.CurrentCombat?.EndCombat(game).Terminate();
        }
    }
}
