/*
 * Runs a referenced action as Goto does, but clears the terminating flag so the caller keeps
 * going.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class Include : Goto
    {
        protected override ActionResult Execute (Game game)
        {
            var ar = base.Execute(game);
            ar.Terminating = false;
            return ar;
        }
    }
}
