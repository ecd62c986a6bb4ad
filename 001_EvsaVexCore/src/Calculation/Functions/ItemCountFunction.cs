/*
 * Provides the expression function itemcount, which counts items with a given id at one location,
 * or items with a given tag when the id starts with "#". The location defaults to the player's
 * inventory. An optional second argument can name another location, either as a keyword mapped to
 * a built-in location or as a literal location such as a scene id.
 */
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Expressive.Functions;
using EvsaVex.Core.Model;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Calculation.Functions
{
    public class ItemCountFunction : IFunction
    {
        private readonly Model.Game _game;

        public IDictionary<string, object> Variables {
            get;
            set;
        }
        public string Name => "itemcount";

        public ItemCountFunction(Model.Game game)
        {
            _game = game;
        }

        public object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length == 0)
            {
                throw new ExpressiveException($"ItemCount function needs one parameter (id of item).");
            }
            var result = parameters[0].Evaluate(Variables);
            if (!(result is string itemId))
            {
                throw new ExpressiveException($"ItemCount function parameter 1 should be of type string.");
            }
            itemId = itemId.ToLowerInvariant();
            var location = Constants.InventoryLocation;
            if (parameters.Length > 1)
            {
                // Keyword matching is case-sensitive: "worn" maps to the worn location, but "Worn"
                // is left as it is and then compared literally against item locations.
                location = parameters[1].Evaluate(Variables).ToString();
                if (LocationKeywords.Contains(location))
                {
                    if (location == "inventory" || location == "player")
                        location = Constants.InventoryLocation;
                    else if (location == "void")
                        location = Constants.NoLocation;
                    else if (location == "worn")
                        location = Constants.WornLocation;
                }

                // "carried" is not in LocationKeywords, so it is mapped to the inventory
                // separately.
                if (location == "carried")
                    location = Constants.InventoryLocation;

                // The current scene's location is the sceneid variable; the indexer throws if
                // Variables lacks "sceneid".
                if (location == "here")
                    location = $"{Variables["sceneid"]}";
            }

            // In the tag form, "#weapon" sums Count over every item at the location tagged weapon,
            // ignoring case, so two matching stacks of 3 and 2 give 5.
            if (itemId.StartsWith("#"))
            {
                var items = _game.Items.Where(i => i.Tags.Contains(itemId.Substring(1), System.StringComparer.OrdinalIgnoreCase) && i.Location.Equals(location, System.StringComparison.OrdinalIgnoreCase));
                return items.Sum(x => x.Count);
            }
            else
            {
                // SingleOrDefault throws if more than one item has this id at the location, and a
                // missing item counts as 0.
                var item = _game.Items.SingleOrDefault(i => i.Id.Equals(itemId.AsId(), System.StringComparison.OrdinalIgnoreCase) && i.Location.Equals(location, System.StringComparison.OrdinalIgnoreCase));
                return item?.Count ?? 0;
            }
        }

        private static readonly string[] LocationKeywords = { "inventory", "player", "void", "worn" };
    }
}
