/*
 * Combines conditions with AND, and Inverted negates the whole result rather than each member.
 */
using System.Linq;

namespace EvsaVex.Core.Model.Conditions
{
    public class ConditionGroup : Condition
    {
        public Condition[] Conditions { get; set; }
        public bool Inverted { get; set; }

        public ConditionGroup() { }

        public ConditionGroup(Condition[] conditions, bool invert = false)
        {
            Conditions = conditions;
            Inverted = invert;
        }

        public override bool Evaluate(Game game)
        {
            // With an empty array, All is true, so the group passes, and fails when Inverted.
            return Inverted 
                ? !Conditions.All(c => c.Evaluate(game)) 
                : Conditions.All(c => c.Evaluate(game));
        }
    }
}
