/*
 * Gathers the choices that can be offered at this point and either hands them back for a player to
 * pick or, for the Npc type, picks one by weight and runs it. ResolveChoices merges the own
 * choices with those borrowed from another ChoicesAction or Choice. InnerExecute filters them by
 * condition and content, and during combat it also decides whether the current turn must end.
 * Every path through Execute returns a terminating result.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Calculation;
using EvsaVex.Core.Model.Choices;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Actions
{
    public class ChoicesAction : FableAction
    {
        public List<Choice> Choices { get; private set; }

        public ActionGroup DefaultActions { get; set; } //Runs if no options available

        public ChoicesType Type { get; set; }

        public string InsertChoicesFrom { get; set; }
        public string AppendChoicesFrom { get; set; }

        public ChoicesAction()
        {
            Choices = new List<Choice>();
        }

        protected override ActionResult Execute(Game game)
        {
            // InnerExecute yields null when outside combat nothing is left and there are no
            // DefaultActions, so an empty result is used before terminating.
            var result = InnerExecute(game) ?? new ActionResult();
            return result.Terminate();
        }

        private ActionResult InnerExecute(Game game)
        {
            List<Choice> allChoices = ResolveChoices(game);
            // Each choice gets this action as Root and its position in the merged list as
            // InternalTag, e.g. the third choice gets "2".
            allChoices.ForEach(x =>
        	{
	            x.Root = this;
	            x.InternalTag = allChoices.IndexOf(x).ToString();
	        });

            // The current turn's character and combatant state are refreshed from game variables
            // before any condition runs, so the end-of-turn checks below read current life and
            // action points.
            if (game.CurrentCombat != null)
            {
                //Check if combat should end
                game.CurrentCombat.CurrentTurnCombatant.Character.SyncFromGameVariables(game, game.CurrentCombat.CurrentTurnCombatant.CharacterId);
                game.CurrentCombat.CurrentTurnCombatant.SyncFromGameVariables(game, game.CurrentCombat.CurrentTurnCombatant.CharacterId);
            }

            // A choice survives only if its condition holds and it has actions or sub-choices to
            // show.
            Choice[] resolvedChoices = allChoices.Where(c => c.Condition.Evaluate(game, c.Id) && (c.ResolveActions(game).Any() || c.HasSubChoices(game))).ToArray();

            if (game.CurrentCombat != null)
            {
                    // The turn ends and combat resumes when the combatant has no action points or
                    // no life, the combat is over, or nothing is left to choose; otherwise the
                    // no-actions counter is reset. Outside combat an empty set runs DefaultActions
                    // instead.
                    if (game.CurrentCombat.CurrentTurnCombatant.ActionPoints <= 0 || game.CurrentCombat.CurrentTurnCombatant.Character.Life.Current <= 0
                        || game.CurrentCombat.CombatIsOver() || !resolvedChoices.Any())
                    {
                        game.CurrentCombat.EndCurrentTurn(game, true);
                        return game.CurrentCombat.ExecuteOuter(game);
                    }
                    game.CurrentCombat.ResetNoActionsCount();
            }
            else if (resolvedChoices.Length == 0)
                return DefaultActions?.ExecuteOuter(game);

            if (Type == ChoicesType.Npc)
            {
                return NpcChoiceSelectAndExecute(resolvedChoices, game);
            }
            // Types other than Npc return the filtered choices for the caller to present.
            return new ActionResult(resolvedChoices);
        }

        public override List<FableAction> GetChildActions()
        {
            return new List<FableAction>(Choices);
        }

        /// <summary>
        /// Weights from WeightExpression are evaluated and written onto each choice, then a value
        /// drawn by Rnd.Decimal over the total is matched against cumulative bands in ascending
        /// weight order. With weights 1 and 3 (total 4), a draw of 2.5 misses the band (0,1] and
        /// lands in (1,4], selecting the weight-3 choice. A zero-weight choice has an empty band
        /// and is never picked by this loop.
        /// </summary>
        private ActionResult NpcChoiceSelectAndExecute(Choice[] choices, Game game)
        {
            foreach (Choice c in choices)
            {
                if (!string.IsNullOrEmpty(c.WeightExpression))
                {
                    c.Weight = new CalculationExpression(c.WeightExpression).EvaluateAsDecimal(game, c.Id);
                }
            }

            decimal totalWeight = choices.Sum(x => x.Weight);

            Choice selectedChoice = null;

            if (totalWeight > 0)
            {
                decimal selection = Rnd.Decimal(totalWeight);
                //cast off zero weight options, ensure low to high weight sequence.
                Choice[] orderedChoices = choices.OrderBy(x => x.Weight).ToArray();
                decimal weightStep = 0;
                foreach (Choice oc in orderedChoices)
                {
                    if (selection > weightStep && selection <= oc.Weight + weightStep)
                    {
                        selectedChoice = oc;
                        break;
                    }
                    weightStep += oc.Weight;
                }
            }

            // When the total weight is not positive or the draw matched no band, a choice is taken
            // by Rnd.WholeNumber over the count.
            if (selectedChoice == null)
                selectedChoice = choices[Rnd.WholeNumber(choices.Length)];

            // A choice with no actions of its own is descended into, and the same weighted pick
            // repeats over its sub-choices.
            if (selectedChoice.Actions.Count > 0)
                return selectedChoice.ExecuteOuter(game);
            return NpcChoiceSelectAndExecute(selectedChoice.GetSubChoices(game).ToArray(), game);
        }

        /// <summary>
        /// Works like ActionGroup.ResolveActions but for choices: inserted choices go first and
        /// appended ones last. A Choice target contributes its sub-choices, and a target pointing
        /// back at this id gives its raw list instead of being resolved again.
        /// </summary>
        public List<Choice> ResolveChoices(Game game)
        {
            var resolvedChoices = new List<Choice>(Choices);  //No internal mutation of choices!
            if (!string.IsNullOrEmpty(InsertChoicesFrom))
            {
                FableAction fa = game.Find(InsertChoicesFrom.ReplaceTokens(game));
                if (fa != null)
                {
                    if (fa is ChoicesAction ca)
                    {
                        if (ca.InsertChoicesFrom == Id || ca.AppendChoicesFrom == Id)
                            resolvedChoices.InsertRange(0, ca.Choices);
                        else
                            resolvedChoices.InsertRange(0, ca.ResolveChoices(game));
                    }
                    else if (fa is Choice c)
                    {
                        if (c.InsertChoicesFrom == Id || c.AppendChoicesFrom == Id)
                            resolvedChoices.InsertRange(0, c.SubChoices);
                        else
                            resolvedChoices.InsertRange(0, c.ResolveSubChoices(game));
                    }
                }
            }
            if (!string.IsNullOrEmpty(AppendChoicesFrom))
            {
                FableAction fa = game.Find(AppendChoicesFrom.ReplaceTokens(game));
                if (fa != null)
                {
                    if (fa is ChoicesAction ca)
                    {
                        if (ca.InsertChoicesFrom == Id || ca.AppendChoicesFrom == Id)
                            resolvedChoices.AddRange(ca.Choices);
                        else
                            resolvedChoices.AddRange(ca.ResolveChoices(game));
                    }
                    else if (fa is Choice c)
                    {
                        if (c.InsertChoicesFrom == Id || c.AppendChoicesFrom == Id)
                            resolvedChoices.AddRange(c.SubChoices);
                        else
                            resolvedChoices.AddRange(c.ResolveSubChoices(game));
                    }
                }
            }
            return resolvedChoices;
        }
    }
}
