/*
 * Runs one of two action groups, depending on an expression condition evaluated with this action's
 * id. The constructor creates both groups empty, so they are never null, but IfCondition must be
 * set before Execute.
 */
using EvsaVex.Core.Model.Conditions;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class IfElse : FableAction
    {
        public IfElse()
        {
            this.IfActions = new ActionGroup();
            this.ElseActions = new ActionGroup();
        }

        public ExpressionCondition IfCondition { get; set; }
        public ActionGroup IfActions { get; private set; }
        public ActionGroup ElseActions { get; private set; }

        protected override ActionResult Execute(Game game)
        {
            var ar = new ActionResult();
            if (this.IfCondition.Evaluate(game, this.Id))
            {
                ar.Append(IfActions.ExecuteOuter(game));
            }
            else
            {
                ar.Append(ElseActions.ExecuteOuter(game));
            }
            return ar;
        }

        /// <summary>
        /// Returns the groups' own children rather than the two groups, with the if-branch children
        /// first.
        /// </summary>
        public override List<FableAction> GetChildActions()
        {
            return IfActions.GetChildActions().Concat(ElseActions.GetChildActions()).ToList();
        }
    }
}
