/*
 * Runs a turn-based fight as an action that is executed again and again. The first Execute
 * registers this object as game.CurrentCombat, prepares every combatant and orders them by
 * dexterity. Each later Execute reloads combatant state from game variables, passes the turn on
 * once the current combatant has no action points left, and runs that combatant's Choices. EndTurn
 * and EndCombat actions reach back into this object through game.CurrentCombat. Turn-, next-turn-
 * and round-scoped modifiers are pruned as turns pass, and EndCombat clears combat modifiers and
 * runs the outcome groups.
 */
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Actions.Combat;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Model.Actions
{
    public class CombatAction : FableAction
    {
        /// <summary>
        /// Raised by EndCurrentTurn only when noActions is set; only ResetNoActionsCount sets it
        /// back to zero.
        /// </summary>
        private int _turnsWithoutActions;
        
        public List<Combatant> Combatants { get; private set; }
        public ActionGroup CombatEnd { get; set; }
        public ActionGroup PlayerWin { get; set; }
        public ActionGroup PlayerKilled { get; set; }
        public string[] AllowedWeapons { get; set; }

        public Combatant CurrentTurnCombatant { get; set; }
        public bool Initialized { get; internal set; }

        public CombatAction()
        {
            Combatants = new List<Combatant>();
            CombatEnd = new ActionGroup();
            PlayerKilled = new ActionGroup();
            PlayerWin = new ActionGroup();
        }

        /// <summary>
        /// Lets the current combatant's Choices and EndTurn, plus the three outcome groups, be
        /// found as children; before any turn is set the list is empty.
        /// </summary>
        public override List<FableAction> GetChildActions()
        {
            if (CurrentTurnCombatant == null)
            {
                return new List<FableAction>();
            }
            
            return new List<FableAction>() {
                CurrentTurnCombatant.Choices,
                CurrentTurnCombatant.EndTurn,
                CombatEnd,
                PlayerWin,
                PlayerKilled
            };
        }

        /// <summary>
        /// Every path through InnerExecute, including the weapon prompt and the end of combat,
        /// comes back marked as terminating.
        /// </summary>
        protected override ActionResult Execute (Game game)
        {
            return InnerExecute(game).Terminate();
        }

        private ActionResult InnerExecute (Game game)
        {
            // Initialized is set before the loop, so an early return for weapon choice still sends
            // the next Execute into the refresh branch below.
            if (!Initialized)
            {
                game.CurrentCombat = this;
                game.Variables.Set("in_combat", true);
                Initialized = true;
                foreach (var c in this.Combatants)
                {
                    if (c.Character == null)
                    {
                        // A combatant declared only by CharacterId is bound to the game character
                        // with that id; one that already carries a Character is pointed at the
                        // game's variable store instead.
                        c.Character = game.Characters.FirstOrDefault(x => x.Id == c.CharacterId);
                    }
                    else
                    {
                        c.Character.Vars = game.Variables;
                    }

                    // Passive items are those whose condition holds and that sit with this
                    // character, or, for the player, in the inventory. An item tagged wearable (in
                    // any letter case) must also be worn. E.g. an unworn wearable ring in the
                    // player's inventory is left out, but a non-wearable charm there is kept.
                    c.PassiveItems = game.Items.Where(i => i.Condition.Evaluate(game, i.Id) && (i.Location == c.CharacterId || (c.Character.IsPlayer && i.Location == Constants.InventoryLocation)) &&
                        (!i.Tags.Contains("wearable", StringComparer.InvariantCultureIgnoreCase) || i.Location == Constants.WornLocation) && i.CombatItemType == CombatItemType.Passive).ToArray();

                    // Every fighter starts with 6 action points and full stamina; only non-players
                    // are healed to full life, so the player carries wounds into the fight.
                    c.ActionPoints = 6;
                    c.Character.Stamina.Current = c.Character.Stamina.CurrentMax;
                    if (!c.Character.IsPlayer)
                    {
                        c.Character.Life.Current = c.Character.Life.CurrentMax;
                    }

                    c.Character.SyncFromGameVariables(game, c.CharacterId);
                    c.Character.SyncToGameVariables(game, c.CharacterId);
                    c.SyncToGameVariables(game, c.CharacterId);
                }

                // Higher current dexterity acts first; OrderByDescending is stable, so equal
                // values keep their declared order.
                Combatants = Combatants.OrderByDescending(c => c.Character.Dexterity.Current).ToList();
                var playerCombatant = this.PlayerCombatant();
                // A player holding neither a primary nor a secondary item must pick one before any
                // turn starts; turns begin on the next Execute.
                if (playerCombatant != null && playerCombatant.PrimaryItem == null && playerCombatant.SecondaryItem == null)
                {
                    return new ChooseCombatItem() { Combatant = playerCombatant }.ExecuteOuter(game);
                }
            }
            else
            {
                // Later passes refresh every combatant from the game variables before deciding
                // anything, so values written there between passes are picked up.
                foreach (var c in Combatants)
                {
                    c.Character.Vars = game.Variables;
                    c.Character.SyncFromGameVariables(game, c.CharacterId);
                    c.SyncFromGameVariables(game, c.CharacterId);
                }
            }

            // The end check runs before any turn logic, so a killing blow ends the fight on the
            // very next pass.
            if (this.CombatIsOver())
            {
                return this.EndCombat(game);
            }

            var ar = new ActionResult();
            // The turn passes only once the current combatant has spent all its points; with
            // points left, the same combatant's Choices run again at the end.
            if (CurrentTurnCombatant != null && CurrentTurnCombatant.ActionPoints <= 0)
            {
                ar.Append(CurrentTurnCombatant.EndTurn?.ExecuteOuter(game));
                
                //remove modifiers
                game.Modifiers.Where(x => x.Scope == ModifierScope.Turn && x.TargetOwner == CurrentTurnCombatant.CharacterId).ToList().ForEach(m => game.Modifiers.Remove(m));

                // The next combatant is the following list entry; when the current one is last,
                // next stays null and the round wraps below.
                int pos = Combatants.IndexOf(CurrentTurnCombatant);
                Combatant next = null;
                if (pos < Combatants.Count - 1)
                {
                    next = Combatants[pos + 1];
                    // NextTurn modifiers aimed at the combatant about to act are dropped before
                    // its turn begins.
                    game.Modifiers.Where(x => x.Scope == ModifierScope.NextTurn && x.TargetOwner == next.CharacterId).ToList().ForEach(m => game.Modifiers.Remove(m));
                }
                this.SetCurrentTurnCombatant(next, game);
            }

            // Null here means either that no turn has been set yet or that the last combatant has
            // just finished, so a new round starts.
            if (CurrentTurnCombatant == null)
            {
                //remove modifiers
                game.Modifiers.Where(x => x.Scope == ModifierScope.Round).ToList().ForEach(m => game.Modifiers.Remove(m));

                // The fight ends after 3 idle turns in a row per combatant. With 2 combatants that
                // is 6 EndCurrentTurn(noActions) calls, checked when a round wraps; a turn with a
                // choice clears the count.
                if (_turnsWithoutActions >= Combatants.Count * 3)
                {
                    return ar.Append(EndCombat(game));
                }
                // A new round always opens with the first, most dexterous combatant.
                SetCurrentTurnCombatant(Combatants.First(), game);
            }

            return ar.Append(CurrentTurnCombatant.Choices.ExecuteOuter(game));
        }

        public Combatant PlayerCombatant()
        {
            return this.Combatants.FirstOrDefault(x => x.Character.IsPlayer);
        }

        /// <summary>
        /// A team counts as alive if at least one member has life above zero. The fight is over
        /// when one team or none is alive, or when the player exists and is dead. With no player,
        /// the lifted comparison gives false, so only the team count decides. E.g. teams A {player
        /// at 10} and B {two fighters at 0} leave one living team, so the fight is over.
        /// </summary>
        public bool CombatIsOver()
        {
            var teams = this.Combatants.GroupBy(x => x.Team);
            var numberOfTeamsWithCharactersAlive = teams.Count(g => Combatants.Count(c => c.Team == g.Key && c.Character.Life.Current > 0) > 0);
            var playerLost = PlayerCombatant()?.Character.Life.Current <= 0;

            return numberOfTeamsWithCharactersAlive <= 1 || playerLost;
        }

        /// <summary>
        /// Needs a current turn combatant. Its points are zeroed both on the object and in the
        /// "&lt;id&gt;.actionpoints" variable, so the two agree; the next Execute then passes the
        /// turn on.
        /// </summary>
        public void EndCurrentTurn(Game game, bool noActions = false)
        {
            if (noActions)
            {
                _turnsWithoutActions++;
            }

            CurrentTurnCombatant.ActionPoints = 0;
            game.Variables.Set(CurrentTurnCombatant.CharacterId + ".actionpoints", 0);
        }

        /// <summary>
        /// Modifiers outside Game and Scene scope are removed first. Then any modifier whose id is
        /// named by a combat item's modifier action is removed, whatever its scope.
        /// </summary>
        public ActionResult EndCombat (Game game)
        {
            game.CurrentCombat = null;
            game.Variables.Set("in_combat", false);
            game.Modifiers.Where(x => x.Scope != ModifierScope.Game && x.Scope != ModifierScope.Scene).ToList().ForEach(m => game.Modifiers.Remove(m));
            this.Combatants.SelectMany(x => x.GetAllCombatItems()).SelectMany(x => x.Modifiers).ToList().ForEach(a =>
            {
                var existing = game.Modifiers.FirstOrDefault(x => x.Id == a.ModifierId);
                if (existing != null)
                {
                    game.Modifiers.Remove(existing);
                }
            });

            foreach (var c in Combatants)
            {
                c.Character.Stamina.Current = c.Character.Stamina.CurrentMax;
            }

            var ar = new ActionResult();
            // The player counts as winning when alive or when no combatant is the player;
            // PlayerWin or PlayerKilled runs first, then CombatEnd runs in either case.
            if (Combatants.Any(c => c.IsPlayer() && c.Character.Life.Current > 0) || !Combatants.Any(c => c.IsPlayer()))
            {
                ar.Append(PlayerWin?.ExecuteOuter(game));
            }
            else
            {
                ar.Append(PlayerKilled?.ExecuteOuter(game));
            }
            
            return ar.Append(CombatEnd?.ExecuteOuter(game));
        }

        /// <summary>
        /// Passing null only clears the current combatant.
        /// </summary>
        void SetCurrentTurnCombatant (Combatant combatant, Game game)
        {
            this.CurrentTurnCombatant = combatant;
            if (combatant == null)
            {
                return;
            }

            // Each item modifier action first removes the modifier with its id and then re-runs if
            // its condition holds, so the turn starts with modifiers rebuilt from the current
            // conditions.
            combatant.GetAllCombatItems().SelectMany(x => x.Modifiers).ToList().ForEach(a =>
            {
                var existing = game.Modifiers.FirstOrDefault(x => x.Id == a.ModifierId);
                if (existing != null)
                {
                    game.Modifiers.Remove(existing);
                }

                if (a.Condition.Evaluate(game, a.Id))
                {
                    a.ExecuteOuter(game);
                }
            });

            CurrentTurnCombatant.Character.SyncFromGameVariables(game, CurrentTurnCombatant.CharacterId);
            CurrentTurnCombatant.SyncFromGameVariables(game, CurrentTurnCombatant.CharacterId);
            // A combatant with life at or below 0.0001 gets no points, so the next pass moves the
            // turn past it.
            CurrentTurnCombatant.ActionPoints = CurrentTurnCombatant.Character.Life.Current > 0.0001 ? 6 : 0;
            this.CurrentTurnCombatant.SyncToGameVariables(game, CurrentTurnCombatant.CharacterId);
        }

        /// <summary>
        /// Until this is called, idle turns keep adding up across rounds.
        /// </summary>
        public void ResetNoActionsCount()
        {
            _turnsWithoutActions = 0;
        }
    }
}
