/*
 * Restarts the current scene by changing to its own id, and marks the result terminating.
 */
namespace EvsaVex.Core.Model.Actions
{
    public class JumpToSceneStart : FableAction
    {
        protected override ActionResult Execute (Game game)
        {
            return game.ChangeScene(game.CurrentScene.Id, false, false).Terminate();
        }
    }
}
