/*
 * Wraps combat choices so they act against one chosen opponent. OpponentChoices finds the living
 * combatants on teams other than the current turn's, merges its own sub-choices with those offered
 * by the held items, and wraps them in an OpponentChoice per opponent. OpponentChoice sets the
 * shared "opponent" game variable to its combatant's character id while its inner choices are
 * listed and when one is run, so their conditions and actions see that opponent.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions.Combat;
using EvsaVex.Core.Model.Conditions;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Choices
{
    public class OpponentChoice : Choice
    {
        /// <summary>
        /// Copies the inner choice's sub-choices, condition, actions and display fields, so the
        /// wrapper shows and filters like the inner choice.
        /// </summary>
        public OpponentChoice(Combatant opponent, Choice innerChoice) :
            base(innerChoice.SubChoices, innerChoice.Condition, innerChoice.Actions)
        {
            Opponent = opponent;
            InnerChoice = innerChoice;
            BoxType = innerChoice.BoxType;
            Id = innerChoice.Id;
            Text = innerChoice.Text;
            WeightExpression = innerChoice.WeightExpression;
        }

        public Combatant Opponent { get; set; }
        public Choice InnerChoice { get; set; }

        public override IEnumerable<Choice> GetSubChoices(Game game)
        {
            // The previous value is restored afterwards. ToList forces the conditions to be
            // evaluated while the variable still names this opponent; a lazy query would run after
            // the restore.
            string previousOpponent = game.Variables.GetAsString("opponent");
            game.Variables.Set("opponent", Opponent.Character.Id);
            // Each surviving sub-choice is wrapped again with the same opponent, so the opponent
            // carries down through nested levels. In the initializer the right-hand Parent and
            // Root refer to this instance, so each inner choice gets this wrapper's parent and
            // root.
            List<OpponentChoice> subChoices = InnerChoice.GetSubChoices(game)
                                                         .Where(c => c.Condition.Evaluate(game, c.Id))
                                                         .Select(c => new OpponentChoice(Opponent, c)
                                                                      {
                                                                          Parent = this,
                                                                          Root = Root,
                                                                          InnerChoice = {Parent = Parent, Root = Root}
                                                                      })
                                                         .ToList();
            game.Variables.Set("opponent", previousOpponent);
            return subChoices;
        }

        public override bool HasSubChoices(Game game)
        {
            return GetSubChoices(game).Any();
        }

        protected override ActionResult Execute(Game game)
        {
            // The variable is not restored here, so the inner choice's actions read this opponent.
            game.Variables.Set("opponent", Opponent.Character.Id);
            return InnerChoice.ExecuteOuter(game);
        }
    }

    public class OpponentChoices : Choice
    {
        public OpponentChoices() {}

        public OpponentChoices(IEnumerable<Choice> subChoices = null, ExpressionCondition condition = null, IEnumerable<FableAction> actions = null) :
            base(subChoices, condition, actions) {}

        public override IEnumerable<Choice> GetSubChoices(Game game)
        {
            if (game.CurrentCombat == null)
                return new Choice[0];

            var me = game.CurrentCombat.CurrentTurnCombatant;
            Combatant[] opponents = game.CurrentCombat.Combatants.Where(c => c.Character.Life.Current > 0 && c.Team != me.Team)
                                        .ToArray();
            if (opponents.Length == 0)
                return new Choice[0];
            // With one opponent there is no opponent step, and that opponent's choices are
            // returned directly.
            if (opponents.Length == 1)
                return new OpponentChoice(opponents[0], new Choice(GetSubChoices(me, game)))
                       {
                           Parent = this,
                           Root = Root,
                           InnerChoice = {Parent = Parent, Root = Root}
                       }.GetSubChoices(game);

            // With several opponents, each becomes a choice labelled with its name and given the
            // id "opselect-" plus the character id. It is kept only if it has something to offer.
            return opponents.Select(o => new OpponentChoice(o, new Choice(GetSubChoices(me, game)))
                                         {
                                             Id = "opselect-" + o.Character.Id,
                                             Text = o.Character.NameDefinite,
                                             Parent = this,
                                             Root = Root,
                                             InnerChoice = {Parent = Parent, Root = Root}
                                         })
                            .Where(c => c.HasSubChoices(game))
                            .ToList();
        }

        public override bool HasSubChoices(Game game)
        {
            return GetSubChoices(game).Any();
        }

        /// <summary>
        /// Own resolved sub-choices come first, followed by item choices whose text matches none of
        /// the stored SubChoices. The second item's choices also drop texts already taken from the
        /// first, so two items offering the same text yield it once.
        /// </summary>
        private Choice[] GetSubChoices(Combatant me, Game game)
        {
            var itemChoices = new List<Choice>();
            if (me.PrimaryItem != null)
                itemChoices.AddRange(me.PrimaryItem.CombatOpponentChoices.ResolveChoices(game)
                                       .Where(c => SubChoices.All(sc => sc.Text != c.Text)));
            if (me.SecondaryItem != null)
                itemChoices.AddRange(me.SecondaryItem.CombatOpponentChoices.ResolveChoices(game)
                                       .Where(c => SubChoices.All(sc => sc.Text != c.Text) && itemChoices.All(ic => ic.Text != c.Text)));
            return ResolveSubChoices(game).Concat(itemChoices).ToArray();
        }
    }
}
