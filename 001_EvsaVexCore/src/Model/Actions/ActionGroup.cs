/*
 * Runs an ordered list of child actions that is assembled at run time from the group's own actions
 * plus actions borrowed from another ActionGroup or RoundRobin named by id. ResolveActions builds
 * that combined list without touching the stored Actions. ExecuteChildActions walks the list,
 * skipping entries before a start index or whose condition fails, and stops at the first
 * terminating result.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Actions
{
    public class ActionGroup : FableAction
    {
        public ActionGroup()
        {
            Actions = new List<FableAction>();
        }

        public ActionGroup(IEnumerable<FableAction> actions) : this()
        {
            Actions.AddRange(actions);
        }

        public List<FableAction> Actions { get; set; }

        public string InsertActionsFrom { get; set; }
        public string AppendActionsFrom { get; set; }

        protected override ActionResult Execute(Game game)
        {
            return ExecuteChildActions(game, 0);
        }

        /// <summary>
        /// Results of every executed child are merged into one ActionResult. The index counts every
        /// resolved entry, including ones whose condition failed, so startIndex 2 over four entries
        /// skips the first two and tries the third and fourth.
        /// </summary>
        public ActionResult ExecuteChildActions(Game game, int startIndex)
        {
            var actionResult = new ActionResult();
            int index = 0;
            foreach (FableAction action in ResolveActions(game))
            {
                // Parent is set even on children that end up skipped.
                action.Parent = this;
                // Because of short-circuiting, the condition is never evaluated for entries before
                // startIndex.
                bool executeAction = index >= startIndex && action.Condition.Evaluate(game, action.Id);
                if (executeAction)
                {
                    ActionResult r = action.ExecuteOuter(game);
                    actionResult.Append(r);
                    if (r.Terminating)
                        break;
                }
                index++;
            }
            return actionResult;
        }
        
        public override List<FableAction> GetChildActions()
        {
            return Actions;
        }
        
        /// <summary>
        /// Entries from InsertActionsFrom go in front of the own actions and entries from
        /// AppendActionsFrom go after them. Both ids pass through ReplaceTokens first, and a
        /// missing id or a target of another type adds nothing.
        /// </summary>
        public List<FableAction> ResolveActions(Game game)
        {
            var resolvedActions = new List<FableAction>(Actions); //No internal mutation of actions!
            if (!string.IsNullOrEmpty(InsertActionsFrom))
            {
                FableAction fa = game.Find(InsertActionsFrom.ReplaceTokens(game));
                if (fa != null)
                {
                    if (fa is ActionGroup ag)
                    {
                        // When the target points back at this group, its raw Actions are taken
                        // instead of resolving it, so two groups that borrow from each other do
                        // not resolve one another endlessly.
                        if (ag.InsertActionsFrom == Id || ag.AppendActionsFrom == Id)
                            resolvedActions.InsertRange(0, ag.Actions);
                        else
                            resolvedActions.InsertRange(0, ag.ResolveActions(game));
                    }
                    else if (fa is RoundRobin rr)
                    {
                        if (rr.InsertActionsFrom == Id || rr.AppendActionsFrom == Id)
                            resolvedActions.InsertRange(0, rr.Actions);
                        else
                            resolvedActions.InsertRange(0, rr.ResolveActions(game));
                    }
                }
            }
            if (!string.IsNullOrEmpty(AppendActionsFrom))
            {
                FableAction fa = game.Find(AppendActionsFrom.ReplaceTokens(game));
                if (fa != null)
                {
                    if (fa is ActionGroup ag)
                    {
                        if (ag.InsertActionsFrom == Id || ag.AppendActionsFrom == Id)
                            resolvedActions.AddRange(ag.Actions);
                        else
                            resolvedActions.AddRange(ag.ResolveActions(game));
                    }
                    else if (fa is RoundRobin rr)
                    {
                        if (rr.InsertActionsFrom == Id || rr.AppendActionsFrom == Id)
                            resolvedActions.AddRange(rr.Actions);
                        else
                            resolvedActions.AddRange(rr.ResolveActions(game));
                    }
                }
            }
            return resolvedActions;
        }
    }
}
