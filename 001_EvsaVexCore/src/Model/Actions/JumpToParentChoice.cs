/*
 * Re-runs the choices action recorded as the bound choice's Root and returns its result marked
 * terminating. Without a root, it returns an empty result that is still terminating.
 */
using EvsaVex.Core.Model.Choices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class JumpToParentChoice : FableAction
    {
        public Choice Choice { get; set; }

        protected override ActionResult Execute (Game game)
        {
            // Choice must be set; only its Root decides where control goes.
            if (this.Choice.Root != null)
            {
                return this.Choice.Root.ExecuteOuter(game).Terminate();
            }
            return new ActionResult() { Terminating = true };
        }

        ChoicesAction FindChoiceRoot (IEnumerable<ChoicesAction> choiceRoots)
        {
            foreach (var root in choiceRoots)
            {
                if (root.Choices.Contains(Choice))
                {
                    return root;
                }
                var childRoot = FindChoiceRoot(root.Choices.SelectMany(c => c.Actions).OfType<ChoicesAction>());
                if (childRoot != null)
                {
                    return childRoot;
                }
            }

            return null;
        }
    }
}
