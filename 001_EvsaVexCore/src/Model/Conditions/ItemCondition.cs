/*
 * Tests whether any game item matching a tag or id reference has a location that compares to
 * Location under Operator. When Amount is non-zero, the item also needs at least that count.
 */
using System;
using System.Linq;

namespace EvsaVex.Core.Model.Conditions
{
    public class ItemCondition : Condition
    {
        public string ItemReference { get; set; }
        public string Location { get; set; }
        public ConditionOperator Operator { get; set; }
        public int Amount { get; set; }

        public override bool Evaluate(Game game)
        {
            // A '#' prefix matches items by tag, case-insensitively. Any other first character is
            // dropped and the rest is matched as an id, so "@lamp" checks id "lamp".
            if (ItemReference.StartsWith("#"))
            {
                var tag = ItemReference.Substring(1);
                return game.Items.Any(i => 
                    i.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase) &&
                    ConditionExtensions.Compare(i.Location, Location, Operator) &&
                    (Amount == 0 || i.Count >= Amount)
                );
            }
            else
            {
                var id = ItemReference.Substring(1);
                return game.Items.Any(i => 
                    i.Id.Equals(id, StringComparison.OrdinalIgnoreCase) &&
                    ConditionExtensions.Compare(i.Location, Location, Operator) &&
                    (Amount == 0 || i.Count >= Amount)
                );
            }
        }
    }
}
