/*
 * Registers itematlocation(itemId, location), which returns whether any game item with that id, or
 * with that tag when the id starts with #, is at the location. Both arguments must be strings. The
 * location is lowercased, passed through AsId and mapped from keywords. Inventory, player and
 * carried mean the inventory location; void means no location; worn means the worn location; here
 * means the scene id. HandleSmartKeys is then applied. Matching ignores case.
 */
using System.Linq;
using EvsaVex.Core.Expressive;
using EvsaVex.Core.Expressive.Exceptions;
using EvsaVex.Core.Expressive.Expressions;
using EvsaVex.Core.Model;

namespace EvsaVex.Core.Calculation.Functions
{
    public class ItemAtLocationFunction : GameFunctionBase
    {
        public ItemAtLocationFunction(Game game) : base(game)
        {
        }

        public override object Evaluate(IExpression[] parameters, ExpressiveOptions options)
        {
            if (parameters.Length != 2)
                throw new ExpressiveException("ItemAtLocation function needs 2 parameters: ItemId and LocationId.");

            var itemIdObj = parameters[0].Evaluate(Variables);
            if (!(itemIdObj is string itemId))
                throw new ExpressiveException("ItemAtLocation function parameter 1 should be of type string.");

            var locationObj = parameters[1].Evaluate(Variables);
            if (!(locationObj is string location))
                throw new ExpressiveException("ItemAtLocation function parameter 2 should be of type string.");
            // AsId is applied to the item id only when comparing, after the # check, so a leading
            // # is still there to be detected.
            itemId = itemId.ToLowerInvariant();
            location = location.ToLowerInvariant().AsId();
            
            // Handle some smart keywords
            if (LocationKeywords.Contains(location))
            {
                if (location == "inventory" || location == "player")
                    location = Constants.InventoryLocation;
                else
                    if (location == "void")
                        location = Constants.NoLocation;
                    else
                        if (location == "worn")
                            location = Constants.WornLocation;
            }
            // carried is mapped outside the keyword list, to the same inventory location.
            if (location == "carried") location = Constants.InventoryLocation;
            // 'here' becomes the 'sceneid' evaluation variable, the location of an item in the scene.
            if (location == "here") location = $"{Variables["sceneid"]}";

            // Runs after the keyword mapping, so the mapped values also pass through it.
            location = HandleSmartKeys(location);

            // If itemId starts with #, do tag search
            if (itemId.StartsWith("#"))
                return Game.Items.Any(i => i.Tags.Contains(itemId.Substring(1), System.StringComparer.OrdinalIgnoreCase) && i.Location.Equals(location, System.StringComparison.OrdinalIgnoreCase));

            return Game.Items.Any(i => i.Id.Equals(itemId.AsId(), System.StringComparison.OrdinalIgnoreCase) && i.Location.Equals(location, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only these four are mapped by the chained checks; carried and here are handled after
        /// them.
        /// </summary>
        private static readonly string[] LocationKeywords = new string[] { "inventory", "player", "void", "worn" };

        public override string Name => "itematlocation";
    }
}
