/*
 * Picks one action from a pool each time it runs, then runs it. Iterate goes in order, Random goes
 * in shuffled rounds without repeats, and TrueRandom draws freely at random. The pool is this
 * action's own list plus actions pulled in before and after it from other groups or round robins,
 * and it is resolved again on every call. Progress lives in game variables keyed by this action's
 * Id.
 */
using EvsaVex.Core.Calculation;
using EvsaVex.Core.Model.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class RoundRobin : FableAction
    {
        public RoundRobinType Type { get; set; }
        public RoundRobinRepeat Repeat { get; set; }
        public List<FableAction> Actions { get; set; }

        public string InsertActionsFrom { get; set; }
        public string AppendActionsFrom { get; set; }

        public RoundRobin()
        {
            Actions = new List<FableAction>();
        }

        /// <summary>
        /// Returns null when no action is possible. Iterate gets the full pool, so its stored
        /// position matches list indices; the random modes draw only from actions whose condition
        /// holds.
        /// </summary>
        public FableAction GetNext (Game game)
        {
            var allActions = ResolveActions(game);
            var possibleActions = allActions.Where(x => x.Condition.Evaluate(game, x.Id)).ToList();
            if (allActions.Count == 0 || possibleActions.Count() == 0)
            {
                return null;
            }

            switch (Type)
            {
                case RoundRobinType.Iterate:
                    return Iterate(game, allActions);
                case RoundRobinType.Random:
                    return RandomOrder(game, allActions, possibleActions);
                case RoundRobinType.TrueRandom:
                    return Random(possibleActions);
            }
            return null;
        }

        FableAction Iterate (Game game, List<FableAction> allActions)
        {
            for (int i = 0; i <= allActions.Count; i++)
            {
                // The stored value is a position, so a pool that grows or shrinks between calls
                // shifts which action it points at.
                var key = "__rr_" + Id + "_idx";

                if (game.Variables.Get(key) == null)
                {
                    game.Variables.Set(key, -1);
                }
                // The index starts at -1 and advances once per attempt. Up to Count + 1 attempts
                // skip actions whose condition fails, and each skipped index is saved as well.
                // E.g. with three actions, a stored 0 and action 1 failing, the index moves to 1
                // and then to 2, and action 2 is returned.
                int idx = game.Variables.GetAsInt(key);
                idx++;
                // Past the end, Cycle wraps to 0, while StopAtEnd stays on the last index, giving
                // 0, 1, 2, 2, 2 for three actions. If that last action's condition fails, every
                // attempt lands on it and null comes back.
                if (idx >= allActions.Count)
                {
                    if (Repeat == RoundRobinRepeat.Cycle)
                    {
                        idx = 0;
                    }
                    else
                    {
                        idx--;
                    }
                }

                game.Variables.Set(key, idx);

                if (allActions[idx].Condition.Evaluate(game, allActions[idx].Id))
                {
                    return allActions[idx];
                }
            }

            return null;
        }

        /// <summary>
        /// A picked action is marked in "__rr_&lt;Id&gt;_used_&lt;pool index&gt;". Once every
        /// possible action is marked, those marks are cleared and a fresh round starts. E.g. with
        /// A, B and C possible, three picks cover all three before any repeat. Marks on actions
        /// whose condition currently fails are kept.
        /// </summary>
        FableAction RandomOrder (Game game, List<FableAction> allActions, List<FableAction> possibleActions)
        {
            var unused = GetUnused(game, allActions, possibleActions);
            if (unused.Count == 0)
            {
                possibleActions.ForEach(x => game.Variables.Delete($"__rr_{Id}_used_{allActions.IndexOf(x)}"));
                unused = GetUnused(game, allActions, possibleActions);
            }

            int idx = Rnd.WholeNumber(unused.Count);
            game.Variables.Set($"__rr_{Id}_used_{allActions.IndexOf(unused[idx])}", true);
            return unused[idx];
        }

        FableAction Random (List<FableAction> possibleActions)
        {
            var idx = Rnd.WholeNumber(possibleActions.Count);
            return possibleActions[idx];
        }

        List<FableAction> GetUnused (Game game, List<FableAction> allActions, List<FableAction> possibleActions)
        {
            // IndexOf returns the first position, so an action that appears twice in the pool
            // shares one used mark.
            return possibleActions.Where(x => game.Variables.Get($"__rr_{Id}_used_{allActions.IndexOf(x)}") == null).ToList();
        }

        protected override ActionResult Execute (Game game)
        {
            // When nothing is picked the result is null, not an empty result.
            return this.GetNext(game)?.ExecuteOuter(game);
        }

        /// <summary>
        /// Lists only the declared actions; inserted and appended ones stay with their own sources.
        /// </summary>
        public override List<FableAction> GetChildActions()
        {
            return this.Actions;
        }

        public List<FableAction> ResolveActions (Game game)
        {
            // Working on a copy leaves the declared list unchanged.
            List<FableAction> possibleActions = new List<FableAction>(this.Actions);
            if (!string.IsNullOrEmpty(InsertActionsFrom))
            {
                var parent = game.Find(InsertActionsFrom.ReplaceTokens(game));
                if (parent != null)
                {
                    if (parent is ActionGroup)
                    {
                        var group = parent as ActionGroup;
                        // A source that points back at this action through its own insert or
                        // append contributes only its declared actions, since resolving it in turn
                        // would lead back here without end.
                        if (group.InsertActionsFrom == Id || group.AppendActionsFrom == Id)
                        {
                            possibleActions.InsertRange(0, group.Actions);
                        }
                        else
                        {
                            possibleActions.InsertRange(0, group.ResolveActions(game));
                        }
                    }
                    else if (parent is RoundRobin)
                    {
                        var group = parent as RoundRobin;
                        if (group.InsertActionsFrom == Id || group.AppendActionsFrom == Id)
                        {
                            possibleActions.InsertRange(0, group.Actions);
                        }
                        else
                        {
                            possibleActions.InsertRange(0, group.ResolveActions(game));
                        }
                    }
                }
            }
            // Appended actions go after the declared ones, giving the order inserted, own,
            // appended. A source that is missing or is neither kind adds nothing.
            if (!string.IsNullOrEmpty(AppendActionsFrom))
            {
                var parent = game.Find(AppendActionsFrom.ReplaceTokens(game));
                if (parent != null)
                {
                    if (parent is ActionGroup)
                    {
                        var group = parent as ActionGroup;
                        if (group.InsertActionsFrom == Id || group.AppendActionsFrom == Id)
                        {
                            possibleActions.AddRange(group.Actions);
                        }
                        else
                        {
                            possibleActions.AddRange(group.ResolveActions(game));
                        }
                    }
                    else if (parent is RoundRobin)
                    {
                        var group = parent as RoundRobin;
                        if (group.InsertActionsFrom == Id || group.AppendActionsFrom == Id)
                        {
                            possibleActions.AddRange(group.Actions);
                        }
                        else
                        {
                            possibleActions.AddRange(group.ResolveActions(game));
                        }
                    }
                }
            }
            return possibleActions;
        }
    }

    public enum RoundRobinType
    {
        /// <summary>
        /// Iterate is 0, so it is the default Type.
        /// </summary>
        Iterate = 0,
        Random = 1,
        TrueRandom = 2
    }

    public enum RoundRobinRepeat
    {
        StopAtEnd = 1,
        /// <summary>
        /// Cycle is 0, the enum default, so a new RoundRobin wraps around unless StopAtEnd is set.
        /// </summary>
        Cycle = 0
    }
}
