/*
 * Registers itemhastag(itemId, tag), which returns whether an item with that id carries the tag,
 * ignoring case. Both arguments must be strings.
 */
using System.Linq;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Model;

namespace EvsaVex.Core.Calculation.Functions
{
    public class ItemHasTagFunction : GameFunctionBase
    {
        public ItemHasTagFunction(Game game) : base(game)
        {
        }

        public override object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length != 2)
                throw new ExpressiveException("ItemHasTag function needs 2 parameters: ItemId and Tag.");

            var itemIdObj = parameters[0].Evaluate(Variables);
            if (!(itemIdObj is string itemId))
                throw new ExpressiveException("ItemHasTag function parameter 1 should be of type string.");

            var tagObj = parameters[1].Evaluate(Variables);
            if (!(tagObj is string tag))
                throw new ExpressiveException("ItemHasTag function parameter 2 should be of type string.");

            itemId = itemId.ToLowerInvariant().AsId();
            tag = tag.ToLowerInvariant();

            // The tag's first character is dropped before matching, so the tag is expected with a
            // one-character prefix: "#rusty" looks for the tag "rusty".
            return Game.Items.Any(i => i.Id.Equals(itemId.AsId(), System.StringComparison.OrdinalIgnoreCase) && i.Tags.Contains(tag.Substring(1), System.StringComparer.OrdinalIgnoreCase));
        }

        public override string Name => "itemhastag";
    }
}
