/*
 * Base class for scene actions. Subclasses implement Execute, and callers run them through
 * ExecuteOuter, which always returns a non-null ActionResult and records a first-time flag after
 * execution. The condition defaults to an empty expression, and Parent is excluded from JSON.
 */
using System.Collections.Generic;

using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Conditions;

using Newtonsoft.Json;

namespace EvsaVex.Core.Model
{
    public abstract class FableAction : ISceneNode
    {
        protected FableAction()
        {
            this.Condition = new ExpressionCondition(string.Empty);
        }

        public string Id { get; set; }
        public ExpressionCondition Condition { get; set; }

        [JsonIgnore]
        public FableAction Parent { get; set; }

        protected abstract ActionResult Execute(Game game);

        public virtual List<FableAction> GetChildActions()
        {
            return new List<FableAction>();
        }

        public ActionResult ExecuteOuter(Game game)
        {
            ActionResult res = this.Execute(game);

            if (res == null)
                res = new ActionResult();

            // The flag is set when the action's own condition, or an IfElse's IfCondition,
            // contains "firsttime" in any letter case, as a plain substring match. It is set after
            // Execute, so Execute still sees it unset on the first run. For scene "s1" and action
            // "a2" the key ends in "s1.a2".
            if (!string.IsNullOrEmpty(this.Condition.Expression.Expression) && this.Condition.Expression.Expression.ToLowerInvariant().Contains("firsttime")
                || this is IfElse @if && @if.IfCondition.Expression.Expression.ToLowerInvariant().Contains("firsttime"))
            {
                game.Variables.Set(Constants.FirstTimeFlagPrefix + game.CurrentScene.Id + "." + this.Id, true);
            }

            return res;
        }
    }
}
