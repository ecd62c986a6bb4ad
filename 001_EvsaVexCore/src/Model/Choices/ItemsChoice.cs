/*
 * Builds the sub-choices for acting on items in the current scene. Examine and pickup options are
 * generated for the active items and combined with the choice's own ItemActions and the scene's
 * item choices, each filtered by condition. They are matched per active item through
 * ResolveItemActions and shaped into a tree by ItemActionMatch.CreateChoiceStructure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Narratives;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Choices
{
	public class ItemsChoice : Choice
	{
		public ItemsChoice()
		{
			ItemActions = new List<ItemActionChoice>();
		}

		public List<ItemActionChoice> ItemActions { get; set; }

		public override IEnumerable<Choice> GetSubChoices(Game game)
		{
			ItemActionChoice[] examineActions = CreateExamineActions(game).Concat(CreatePickupActions(game)).ToArray();
			// The own ItemActions (an empty list when null) and the scene's item choices form the
			// pre set, and the generated examine and pickup options form the post set.
			IEnumerable<ItemActionChoice> preItemChoices = (ItemActions ?? new List<ItemActionChoice>()).Where(ec => ec.Condition.Evaluate(game, ec.Id)).Concat(game.CurrentScene.GetItemChoices(game));
			IEnumerable<ItemActionChoice> postItemChoices = examineActions.Where(ec => ec.Condition.Evaluate(game, ec.Id));
			IEnumerable<ItemActionMatch> matches = game.CurrentScene.GetActiveItems(game).SelectMany(x => x.ResolveItemActions(game, preItemChoices, postItemChoices));
			List<Choice> choices = ItemActionMatch.CreateChoiceStructure(matches);
			choices.ForEach(x =>
		    {
		        x.Parent = this;
		        x.Root = this.Root;
		        // Tags nest under this choice's tag, so with InternalTag "2" the children become
		        // "2-0", "2-1" and so on.
		        x.InternalTag = $"{InternalTag}-{choices.IndexOf(x)}";
		    });
			return choices;
		}

		/// <summary>
		/// Builds the whole sub-choice structure just to see whether it is empty.
		/// </summary>
		public override bool HasSubChoices(Game game)
		{
			return this.GetSubChoices(game).Any();
		}

		public override List<FableAction> GetChildActions()
		{
			return this.ItemActions.Concat(base.GetChildActions()).ToList();
		}

		/// <summary>
		/// Items tagged nopickup get no option. A pickup shows the message and then moves the item
		/// into the inventory. An item with an AddsTo stat is instead removed from play, and its
		/// Count is added to the item named by AddsTo.
		/// </summary>
		private static IEnumerable<ItemActionChoice> CreatePickupActions(Game game)
		{
			return game.CurrentScene.GetActiveItems(game).Where(x => !x.Tags.Contains("nopickup")).Select(i =>
			{
				var pickup = new ItemActionChoice
				{
					ItemRef = "@" + i.Id,
					Verb = game.Translations.PickUp,
					SubjectRef = "",
					Text = $"{game.Translations.PickUp} {i.GetDefiniteText()}",
					Order = 1000
				};
				pickup.Actions.Add(new NarrativeAction
				{
					Narrative = new Textbox
					{
						Text = game.Translations.PickupMessage.Replace("{subjectdefinite}", i.GetDefiniteText())
					}
				});
				string addsTo = i.GetStatAsString("AddsTo").AsId();
				if (!string.IsNullOrEmpty(addsTo))
				{
					pickup.Actions.Add(new SetItemLocation
					{
						ItemReference = "@" + i.Id,
						Location = Constants.NoLocation
					});
					pickup.Actions.Add(new SetItemLocation
					{
						ItemReference = "@" + addsTo,
						Location = Constants.InventoryLocation,
						AddAmount = i.Count
					});
				}
				else
				{
					pickup.Actions.Add(new SetItemLocation
					{
						ItemReference = "@" + i.Id,
						Location = Constants.InventoryLocation
					});
				}
				return pickup;
			});
		}

		private static IEnumerable<ItemActionChoice> CreateExamineActions(Game game)
		{
			return game.CurrentScene.GetActiveItems(game).Select(i =>
			{
				var examine = new ItemActionChoice
				{
					ItemRef = "@" + i.Id,
					Verb = game.Translations.Examine,
					SubjectRef = null,
					Text = $"{game.Translations.Examine} {i.GetDefiniteText()}",
					Order = 1000
				};
				// Examining runs the item's Description actions.
				examine.Actions.AddRange(i.Description);
				return examine;
			});
		}
	}
}
