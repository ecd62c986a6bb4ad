/*
 * Pops the top call-stack frame and, when that frame names an action group, resumes the group from
 * the child after the recorded index; e.g. a frame at index 2 continues with child 3. An empty
 * stack, a null frame or a target that is not a group gives only the terminating result.
 */
using System;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class Return : FableAction
    {
        protected override ActionResult Execute (Game game)
        {
            var ar = new ActionResult().Terminate();
            
            if (game.CallStack.Count == 0)
            {
                return ar;
            }
            var popped = game.CallStack.Pop();
            if (popped != null)
            {
                var act = game.Find(popped.Id);
                if (act != null)
                {
                    if (act is ActionGroup group)
                    {
                        ar.Append(group.ExecuteChildActions(game, popped.Index + 1));
                    }
                }
            }
            return ar;
        }
    }
}
