/*
 * Ends the current combatant's turn without counting it as idle, then re-runs the combat to pass
 * the turn on.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class EndTurn : FableAction
    {
        protected override ActionResult Execute (Game game)
        {
            game.CurrentCombat?.EndCurrentTurn(game);
            return game.CurrentCombat?.ExecuteOuter(game).Terminate();
        }
    }
}
