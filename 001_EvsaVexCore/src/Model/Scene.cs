/*
 * A scene holds an id, a name, an action tree and item-action choices. It answers which actions,
 * items and choices are active by evaluating each element's condition with that element's id. Find
 * looks an action up by id, first in the scene tree and then in the scene's choices plus the
 * choices of every item in the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Choices;

namespace EvsaVex.Core.Model
{
    public class Scene
    {
        public Scene()
        {
            ItemActionChoices = new List<ItemActionChoice>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public List<ItemActionChoice> ItemActionChoices { get; private set; }
        public ActionGroup Actions { get; set; }

        public List<FableAction> GetActiveActions(Game game)
        {
            return Actions.Actions.Where(a => a.Condition.Evaluate(game, a.Id)).ToList();
        }

        public List<Item> GetActiveItems(Game game)
        {
            // The location must equal the scene Id exactly, including case.
            return game.Items.Where(i => i.Location == Id && i.Condition.Evaluate(game, i.Id)).ToList();
        }

        public ItemActionChoice[] GetItemChoices(Item item, Game game)
        {
            // ItemRef is compared with the bare id ignoring case, so a ref with a prefix such as
            // "@" or "#" does not match here.
            return ItemActionChoices
                .Where(c => item.Id.Equals(c.ItemRef, StringComparison.OrdinalIgnoreCase) && c.Condition.Evaluate(game, c.Id))
                .ToArray();
        }

        public ItemActionChoice[] GetItemChoices(Game game)
        {
            return ItemActionChoices
                .Where(c => c.Condition.Evaluate(game, c.Id))
                .ToArray();
        }

        public FableAction Find(string id, Game game)
        {
            var result = SearchRecursive(Actions, id);
            if (result == null)
            {
                // The choices are wrapped in a temporary group so that the same recursive search
                // covers them. The group uses every game item's choices, not just those of items
                // in this scene.
                result = SearchRecursive(
                    new ActionGroup
                    {
                        Id = "___---",
                        Actions = new List<FableAction>(
                            ItemActionChoices.Concat(
                                game.Items.SelectMany(i => i.Choices)
                            )
                        ),
                    },
                    id
                );
            }

            return result;
        }

        /// <summary>
        /// A depth-first search that returns the first action whose Id equals id.AsId(), ignoring
        /// case. Null actions and null children are skipped.
        /// </summary>
        private FableAction SearchRecursive(FableAction action, string id)
        {
            if (action == null) return null;
            if (action.Id != null && action.Id.Equals(id.AsId(), StringComparison.InvariantCultureIgnoreCase))
                return action;
            foreach (var childAction in action.GetChildActions().Where(a => a != null))
            {
                if (childAction.Id != null && childAction.Id.Equals(id.AsId(), StringComparison.InvariantCultureIgnoreCase))
                    return childAction;
                var resultAction = SearchRecursive(childAction, id);
                if (resultAction != null)
                    return resultAction;
            }
            return null;
        }
    }
}
