/*
 * Clears the profile notification and the stage, stopping audio, then restores game state. With no
 * key it restores the last checkpoint and terminates; otherwise it restores the named save without
 * terminating.
 */
using EvsaVex.Core.Model.Narratives;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class RestoreCheckpoint : FableAction
    {
        public string RestoreKey { get; set; }

        protected override ActionResult Execute (Game game)
        {
            var ar = new ActionResult(new Narrative[] { new ClearProfileNotification(), new ClearStage() { StopAudio = true } });

            if (string.IsNullOrEmpty(RestoreKey))
            {
                return ar.Append(game.RestoreLastCheckpoint()).Terminate();
            }
            return ar.Append(game.Restore(this.RestoreKey));
        }
    }
}
