/*
 * Builds the inventory menu on each call: for every item the user holds it offers examine, drop,
 * wear and unwear actions, plus authored ItemActions and the current scene's item choices.
 * Condition-passing candidates go to each item's ResolveItemActions, which yields item/action
 * matches. ItemActionMatch.CreateChoiceStructure then turns those into an item, verb, subject
 * tree. Nothing is cached, so HasSubChoices rebuilds the whole tree just to test it for emptiness.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core.Model.Choices
{
    public class InventoryList : Choice
    {
        /// <summary>
        /// Authored actions, filtered by their own conditions and offered ahead of the scene's item
        /// choices.
        /// </summary>
        public List<ItemActionChoice> ItemActions { get; set; }
        /// <summary>
        /// When false, CreateDropActions is bypassed and no drop entries are built.
        /// </summary>
        public bool AllowDrop { get; set; } = true;

        public InventoryList()
        {
            ItemActions = new List<ItemActionChoice>();
        }

        public override IEnumerable<Choice> GetSubChoices(Game game)
        {
            var examActs = CreateExamineActions(game);
            var dropActs = CreateDropActions(game, !AllowDrop);
            var wearActs = CreateWearActions(game);
            var unwearActs = CreateUnwearActions(game);

            var systemChoices = examActs
                .Concat(dropActs)
                .Concat(wearActs)
                .Concat(unwearActs)
                .ToArray();

            // A null ItemActions is treated as an empty list.
            IEnumerable<ItemActionChoice> preItemChoices = (ItemActions ?? new List<ItemActionChoice>())
                .Where(ec => ec.Condition.Evaluate(game, ec.Id))
                .Concat(game.CurrentScene.GetItemChoices(game));

            // The built-in actions are passed separately from the authored and scene ones, as the
            // post-item set.
            var postItemChoices = systemChoices
                .Where(ec => ec.Condition.Evaluate(game, ec.Id));

            var itemChoices = game
                .GetUserItems()
                .SelectMany(x => x.ResolveItemActions(game, preItemChoices, postItemChoices));

            var choices = ItemActionMatch.CreateChoiceStructure(itemChoices);

            // Stamps Parent, Root and a position-based InternalTag as the base class does. This
            // list is not filtered by condition here, though; conditions are copied onto the nodes
            // instead.
            choices.ForEach(x =>
            {
                x.Parent = this;
                x.Root = Root;
                x.InternalTag = $"{InternalTag}-{choices.IndexOf(x)}";
            });

            return choices;
        }

        public override bool HasSubChoices(Game game)
        {
            return GetSubChoices(game).Any();
        }

        public override List<FableAction> GetChildActions()
        {
            // Authored ItemActions come first, then the base actions and declared sub-choices.
            return ItemActions.Concat(base.GetChildActions()).ToList();
        }

        /// <summary>
        /// One drop entry per held item. It shows the drop message with {subjectdefinite} replaced
        /// case-insensitively, then moves the item to the current scene. Order 1000 loses to any
        /// authored action with the same item, verb and subject and a lower Order, because
        /// CreateChoiceStructure keeps the lowest.
        /// </summary>
        private static IEnumerable<ItemActionChoice> CreateDropActions(Game game, bool bypass)
        {
            if (bypass) return new ItemActionChoice[] { };

            return game.GetUserItems()
                .Select(i =>
                {
                    var choice = new ItemActionChoice
                    {
                        ItemRef = $"@{i.Id}",
                        Verb = game.Translations.Drop,
                        SubjectRef = "",
                        Text = $"{game.Translations.Drop} {i.GetDefiniteText()}",
                        Order = 1000,
                        Actions =
                        {
                            new NarrativeAction
                            {
                                Narrative = new Textbox
                                {
                                    Text = game.Translations.DropMessage.ReplaceCaseInsensitive("{subjectdefinite}", i.GetDefiniteText())
                                }
                            },
                            new SetItemLocation
                            {
                                ItemReference = $"@{i.Id}",
                                Location = game.CurrentScene.Id
                            }
                        }
                    };

                    // Dropping a worn item with a positive armour stat also subtracts that stat
                    // from the player's armour variable. For example, an armour stat of 3 gives
                    // the expression "<player>.armour - 3".
                    if (i.GetStatAsDecimal("armour") > 0 && i.Location == Constants.WornLocation) {
                        choice.Actions.Add(
                            new SetVariable { Id = "__armourSetVarFor_" + i.Id
                            , Key = Constants.PlayerCharacterId + ".armour"
                            , Value = Constants.PlayerCharacterId + ".armour - " + i.GetStatAsString("armour") });
                    }

                    return choice;
                });
        }

        /// <summary>
        /// Only items tagged "wearable" that are not already worn get a wear entry. Its text is
        /// just the verb, and the message placeholder is replaced by plain, case-sensitive
        /// string.Replace.
        /// </summary>
        private static IEnumerable<ItemActionChoice> CreateWearActions(Game game)
        {
            return game.GetUserItems().Where(x => x.Tags.Contains("wearable") && x.Location != Constants.WornLocation)
                .Select(i =>
                {
                    var choice = new ItemActionChoice
                    {
                        ItemRef = $"@{i.Id}",
                        Verb = game.Translations.Wear,
                        SubjectRef = "",
                        Text = game.Translations.Wear ?? "",
                        Order = 1000,
                        Actions =
                        {
                            new NarrativeAction { Narrative = new Textbox { Text = game.Translations.WearMessage.Replace("{subjectdefinite}", i.Definite) } },
                            new SetItemLocation {ItemReference = $"@{i.Id}", Location = Constants.WornLocation}
                        }
                    };

                    // Wearing adds the item's armour stat to the player's armour variable, undoing
                    // the subtraction done by unwear or drop.
                    if (i.GetStatAsDecimal("armour") > 0) {
                        choice.Actions.Add(
                            new SetVariable { Id = "__armourSetVarFor_" + i.Id
                            , Key = Constants.PlayerCharacterId + ".armour"
                            , Value = Constants.PlayerCharacterId + ".armour + " + i.GetStatAsString("armour") });
                    }

                    return choice;
                });
        }

        private static IEnumerable<ItemActionChoice> CreateUnwearActions(Game game)
        {
            // Every worn item gets an unwear entry that moves it back to the inventory location
            // and subtracts its armour stat.
            return game.GetUserItems().Where(x => x.Location == Constants.WornLocation)
                .Select(i =>
                {
                    var choice = new ItemActionChoice
                    {
                        ItemRef = $"@{i.Id}",
                        Verb = game.Translations.Unwear,
                        SubjectRef = "",
                        Text = game.Translations.Unwear ?? "",
                        Order = 1000,
                        Actions =
                        {
                            new NarrativeAction { Narrative = new Textbox { Text = game.Translations.UnwearMessage.Replace("{subjectdefinite}", i.Definite) } },
                            new SetItemLocation {ItemReference = $"@{i.Id}", Location = Constants.InventoryLocation}
                        }
                    };

                    if (i.GetStatAsDecimal("armour") > 0) {
                        choice.Actions.Add(
                            new SetVariable { Id = "__armourSetVarFor_" + i.Id
                            , Key = Constants.PlayerCharacterId + ".armour"
                            , Value = Constants.PlayerCharacterId + ".armour - " + i.GetStatAsString("armour") });
                    }

                    return choice;
                });
        }

        private static IEnumerable<ItemActionChoice> CreateExamineActions(Game game)
        {
            // The examine entry runs the item's Description actions. Its SubjectRef is null, where
            // the other built-in actions use "".
            return game.GetUserItems()
                .Select(i =>
                {
                    var choice = new ItemActionChoice
                    {
                        ItemRef = $"@{i.Id}",
                        Verb = game.Translations.Examine,
                        SubjectRef = null,
                        Text = $"{game.Translations.Examine} {i.GetDefiniteText()}",
                        Order = 1000
                    };

                    choice.Actions.AddRange(i.Description);

                    return choice;
                });
        }
    }
}
