/*
 * Lets a combatant equip up to two hand items for a fight: one in the primary slot, and a second
 * only when the primary is a Single. Each offered item is itself a ChooseCombatItem carrying that
 * item, so picking it re-enters InnerExecute. InnerExecute equips the item, then either offers
 * another pick while a hand is free or hands control back to the combat action. Running it with no
 * item clears both slots and starts the selection over.
 */
using System.Linq;
using EvsaVex.Core.Model.Actions.Combat;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Conditions;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Actions
{
    public class ChooseCombatItem:FableAction
    {
        public Combatant Combatant { get; set; }
        public Item Item { get; set; }
     
        protected override ActionResult Execute(Game game)
        {
            // Every result is made terminating.
            return InnerExecute(game).Terminate();
        }

        private ActionResult InnerExecute(Game game)
        {
            // Outside combat nothing happens.
            if (game.CurrentCombat == null)
                return new ActionResult();
            // Without a given combatant, the player's combatant is used, by a fresh action, so this
            // one keeps no combatant from an earlier fight.
            if (Combatant == null && game.CurrentCombat.PlayerCombatant() != null)
                return new ChooseCombatItem { Combatant = game.CurrentCombat.PlayerCombatant(), Item = Item }.InnerExecute(game);
            if (Combatant == null)
                return new ActionResult();
            
            // A Double item goes into the primary slot, and since it is not Single the check below
            // sends control straight back to combat. A Single in the primary slot with an empty
            // secondary slot leads to another pick.
            if (Item != null)
            {
                if (Combatant.PrimaryItem == null)
                    Combatant.PrimaryItem = Item;
                else if (Combatant.SecondaryItem == null && Combatant.PrimaryItem.CombatItemType == CombatItemType.Single)
                    Combatant.SecondaryItem = Item;
                else
                {
                    //EquippingNewItems cancels equipping extra items.
                    return game.CurrentCombat.ExecuteOuter(game);
                }
                if (Combatant.SecondaryItem == null && Combatant.PrimaryItem.CombatItemType == CombatItemType.Single)
                    return SelectCombatItem(game);
                return game.CurrentCombat.ExecuteOuter(game);
            }
            // With no item given the selection restarts, so both slots are emptied before the list
            // is offered.
            Combatant.PrimaryItem = null;
            Combatant.SecondaryItem = null;
            return SelectCombatItem(game);
        }

        /// <summary>
        /// Returns a Choice whose sub-choices are the equippable items, or skips the prompt. With
        /// none available combat resumes, and with exactly one and an empty primary slot that item
        /// is equipped at once. With a Single already held, even a lone candidate is still offered
        /// as a choice.
        /// </summary>
        private ActionResult SelectCombatItem(Game game)
        {
            Item[] availableCombatItems = GetAvailablePlayerCombatItems(game, game.CurrentCombat, Combatant);
            if (availableCombatItems.Length == 0)
            {
                return game.CurrentCombat.ExecuteOuter(game);
            }
            if (availableCombatItems.Length == 1 && Combatant.PrimaryItem == null)
            {
                // A fresh action equips it, so this one keeps no item for a later run.
                return new ChooseCombatItem { Combatant = Combatant, Item = availableCombatItems[0] }.Execute(game);
            }
            var itemSelection = new Choice();
            // The prompt text differs between the first pick and an extra pick.
            if (Combatant.PrimaryItem == null)
                itemSelection.Text = game.Translations.ChooseCombatItemText;
            else
                itemSelection.Text = game.Translations.ChooseExtraCombatItemText;
            foreach (Item item in availableCombatItems)
            {
                var itemChoice = new Choice();
                itemChoice.Text = item.Definite.UpperStart();
                itemChoice.ChoiceSelectedText = game.Translations.AttackItemSelected.Replace("{subjectdefinite}",item.Definite);
                var innerExecute = new ChooseCombatItem();
                innerExecute.Combatant = Combatant;
                innerExecute.Item = item;
                itemChoice.Actions.Add(innerExecute);
                itemSelection.SubChoices.Add(itemChoice);
            }
            return new ActionResult(itemSelection);
        }

        
        private Item[] GetAvailablePlayerCombatItems(Game game, CombatAction combat, Combatant combatant)
        {
            return game.Items.Where(x => //Items that are not currently equipped
                                             combatant.PrimaryItem != x
                                             && combatant.SecondaryItem != x 
                                             &&
                                             //Items in the inventory
                                             x.Location == Constants.InventoryLocation 
                                             &&
                                             //Items that fit in our hands
                                             (
                                                 (x.CombatItemType == CombatItemType.Single && //single items fit in primary, or in secondy if primary is a single
                                                  ((combatant.PrimaryItem == null || (combatant.PrimaryItem.CombatItemType == CombatItemType.Single && combatant.SecondaryItem == null))))
                                                 || (x.CombatItemType == CombatItemType.Double && combatant.PrimaryItem == null && combatant.SecondaryItem == null) //Double needs both hands free
                                             )
                                             && //filter for combats with specific qualities
                                             (combat.AllowedWeapons == null || combat.AllowedWeapons.Length == 0 ||
                                              combat.AllowedWeapons.Any(aw => aw.StartsWith("#") && x.Tags.Any(t => t == aw.Substring(1))) ||
                                              combat.AllowedWeapons.Any(aw => aw.StartsWith("@") && aw.Substring(1) == x.Id)))
                            .ToArray();
        }
    }
}
