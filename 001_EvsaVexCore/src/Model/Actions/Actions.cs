/*
 * Story actions each override Execute to change game state and return an ActionResult holding
 * choices, narrative bubbles or nothing. SceneChange either switches scene at once or offers a
 * single Continue choice that carries a second SceneChange to do it later. Score relies on
 * VariableDelta.ApplyDelta, which adds an evaluated amount to a variable, clamps it against its
 * ".currentmax" entry and may roll over into a level-up, then reports the applied change as a
 * coloured bubble. The Set* actions write flags, variables, item locations and modifiers, and
 * Visit runs another action of the current scene while a return pointer sits on game.CallStack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Calculation;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Actions
{
    public class SceneChange : FableAction
    {
        public bool ClearStage { get; set; } = true;
        public string SceneId { get; set; }
        public bool UserContinueButton { get; set; }
        public bool StopAudio { get; set; }

        protected override ActionResult Execute(Game game)
        {
            // With the button requested no scene changes yet: the player gets one Continue choice
            // whose action is a copy with the button turned off, so picking it performs the real
            // change; ClearStage is not copied, so that copy runs with its default of true.
            if (this.UserContinueButton)
            {
                Choice continueChoice = new Choice()
                {
                    Text = game.Translations.Continue
                };

                continueChoice.Actions.Add(new SceneChange()
                {
                    UserContinueButton = false,
                    SceneId = this.SceneId.ReplaceTokens(game),
                    StopAudio = this.StopAudio
                });

                return new ActionResult(new Choice[] { continueChoice }).Terminate();
            }

            // Substring(1) drops the first character of the resolved scene id before it is handed
            // to ChangeScene, so the resolved id must have at least one character.
            return game.ChangeScene(this.SceneId.ReplaceTokens(game).Substring(1),
                this.ClearStage, this.StopAudio)
                .Terminate();
        }
    }

    public class Score : VariableDelta
    {
        protected override ActionResult Execute(Game game)
        {
            // The level-up counter is read before and after ApplyDelta; a rise means this change
            // rolled the score over its maximum.
            int originalLevelup = game.Variables.GetAsInt($"{this.Key}.levelup");
            decimal original = game.Variables.GetAsDecimal(this.Key.ToLowerInvariant());

            decimal actual = this.ApplyDelta(game);

            int newLevelup = game.Variables.GetAsInt($"{this.Key}.levelup");

            // Changes that round to 0.00 produce no bubble, although ApplyDelta has already stored
            // the new value.
            if (Math.Round(actual, 2) == 0.00m)
            {
                return ActionResult.Empty();
            }

            string nameToDisplay = this.Key;
            if (game.Translations.ScoreNameMappings.TryGetValue(this.Key, out Func<string> nameGetter))
            {
                nameToDisplay = nameGetter();
            }

            // For example Key "player.life" with no name mapping and actual -3 gives "player.life
            // -3"; the "##0" format rounds to whole numbers.
            string text = $"{nameToDisplay} {(actual >= 0 ? "+" : "")}{actual:##0}";

            decimal newValue = game.Variables.GetAsDecimal(this.Key.ToLowerInvariant());
            decimal max = game.Variables.GetAsDecimal($"{this.Key.ToLowerInvariant()}.currentmax");

            // With a max of 20 and a new value of 12 this appends " (12/20)".
            if (max > 0)
            {
                text += $" ({newValue:##0}/{max})";
            }

            List<Narrative> narratives = new List<Narrative>();

            string profileIconText = null;
            if (newLevelup > originalLevelup)
            {
                profileIconText = game.Translations.LevelUp;
            }
            // Life crossing 35% of its max decides the icon text, overriding a level-up. With max
            // 20, going from 8 (0.40) to 6 (0.30) by a loss sets LifeDanger; going back from 6
            // (0.30) to 8 (0.40) sets an empty string rather than null.
            if (this.Key == "player.life" && max > 0)
            {
                decimal ratioOfLife = newValue / max;
                decimal ratioOfLifeOriginal = original / max;

                if (ratioOfLife < 0.35m && actual < 0)
                {
                    profileIconText = game.Translations.LifeDanger;
                }
                if (ratioOfLife >= 0.35m && actual > 0 && ratioOfLifeOriginal < 0.35m)
                {
                    profileIconText = "";
                }
            }

            // A fresh Guid keeps bubble ids distinct when the same action runs more than once.
            narratives.Add(new Bubble()
            {
                Id = $"{this.Id}-bubble-{Guid.NewGuid()}",
                Type = actual >= 0 ? BubbleType.Green : BubbleType.Red,
                Text = text,
                AffectProfileIcon = this.Key.StartsWith("player"),
                ProfileIconText = profileIconText
            });
            return new ActionResult(narratives);
        }
    }

    public class SetCheckpoint : FableAction
    {
        public string Key { get; set; }
        public string Name { get; set; }

        protected override ActionResult Execute(Game game)
        {
            // Saving is deferred until the next choice is made; this call only records key and
            // name.
            game.SaveOnNextChoose(this.Key, this.Name);
            game.LogEvent("Checkpoint reached", new Dictionary<string, string>
            {
                {"Key", this.Key},
                {"Name", this.Name},
            });
            return new ActionResult(new Bubble()
            {
                Id = this.Id + "-bubble",
                Type = BubbleType.Green,
                Text = game.Translations.ReachedCheckpoint
            });
        }
    }

    public class SetFlag : FableAction
    {
        public string Key { get; set; }

        protected override ActionResult Execute(Game game)
        {
            // The flag key is token-resolved and lower-cased, matching how SetVariable and
            // ApplyDelta build their keys.
            game.Variables.Set(this.Key.ReplaceTokens(game).ToLowerInvariant(), true);

            return ActionResult.Empty();
        }
    }

    public class SetItemLocation : FableAction
    {
        public string ItemReference { get; set; }
        public string Location { get; set; }
        public int AddAmount { get; set; } = 0;

        protected override ActionResult Execute(Game game)
        {
            // The item is matched case-insensitively on the token-resolved reference passed
            // through AsId; if none matches, nothing changes.
            Item item = game.Items.FirstOrDefault(i => i.Id.Equals(this.ItemReference.ReplaceTokens(game).AsId(), StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                string loc = this.Location.ReplaceTokens(game);
                int amount;
                // AddAmount 0 moves the whole stack and keeps its count; a non-zero AddAmount into
                // a different location replaces the count, e.g. 3 in "bag" moved with AddAmount 2
                // to "chest" leaves 2 in "chest".
                if (this.AddAmount == 0)
                {
                    amount = item.Count;
                }
                else
                {
                    amount = this.AddAmount;
                }
                // Within the same location AddAmount is added to the count instead, e.g. 3 in
                // "bag" with AddAmount -3 gives 0, and the item then goes to NoLocation.
                if (item.Location == loc)
                {
                    amount = item.Count += this.AddAmount;
                }

                if (amount <= 0)
                {
                    item.Location = Constants.NoLocation;
                }
                else
                {
                    item.Location = loc;
                }
                item.Count = amount;
            }
            return ActionResult.Empty();
        }
    }

    public class SetModifier : FableAction
    {
        public string ModifierId { get; set; }
        public string OwnerId { get; set; } = Constants.PlayerCharacterId;
        public string TargetId { get; set; }
        public string Expression { get; set; }
        public ModifierScope Scope { get; set; } = ModifierScope.Scene;

        protected override ActionResult Execute(Game game)
        {
            string resolvedId = this.HandleSmartKeys(this.ModifierId.ReplaceTokens(game).AsId(), game);
            // Any modifier with the same resolved id is removed first, so running this action
            // replaces rather than duplicates it.
            Modifier existing =
                game.Modifiers.FirstOrDefault(x => x.Id == resolvedId);
            if (existing != null)
            {
                game.Modifiers.Remove(existing);
            }

            // Expression and TargetId are stored as written, without token replacement; OwnerId
            // goes through AsId and the smart keys but not ReplaceTokens.
            game.Modifiers.Add(new Modifier()
            {
                Expression = this.Expression,
                Id = resolvedId,
                TargetOwner = this.HandleSmartKeys(this.OwnerId.AsId(), game),
                TargetId = this.TargetId,
                Scope = this.Scope
            });

            return ActionResult.Empty();
        }

        /// <summary>
        /// Maps "player" to the player character id in any state; "opponent" and "my" are mapped
        /// only while both a scene and a combat are current, and "my" can yield null when no
        /// combatant has the turn.
        /// </summary>
        private string HandleSmartKeys(string key, Game game)
        {
            if (key.ToLowerInvariant() == "player")
            {
                key = Constants.PlayerCharacterId;
            }

            if (game.CurrentScene != null && game.CurrentCombat != null)
            {
                if (key.ToLowerInvariant() == "opponent")
                {
                    key = game.Variables.GetAsString("opponent") ?? "xxnaxx";
                }

                if (key.ToLowerInvariant() == "my")
                {
                    key = game.CurrentCombat.CurrentTurnCombatant?.CharacterId;
                }
            }

            return key;
        }
    }

    public class SetVariable : FableAction
    {
        public string Key { get; set; }
        public string Value { get; set; }

        protected override ActionResult Execute(Game game)
        {
            string resolvedKey = this.Key.ReplaceTokens(game).ToLowerInvariant();
            // The value expression is evaluated once here, so the variable holds the result, not
            // the expression.
            CalculationExpression ce = new CalculationExpression(this.Value.ReplaceTokens(game));
            object result = ce.Evaluate(game, null, null);
            game.Variables.Set(resolvedKey, result);
            return ActionResult.Empty();
        }
    }

    /// <summary>
    /// Base for actions that change a numeric variable by an evaluated amount; ApplyDelta returns
    /// the amount actually applied so callers can display it.
    /// </summary>
    public abstract class VariableDelta : FableAction
    {
        public string Key { get; set; }
        public string DeltaExpression { get; set; }

        protected decimal ApplyDelta(Game game)
        {
            string resolvedKey = this.Key.ReplaceTokens(game).ToLowerInvariant();
            // A missing variable starts at 0 so the addition always has a base.
            if (game.Variables.Get(resolvedKey) == null)
            {
                game.Variables.Set(resolvedKey, 0m);
            }
            decimal current = game.Variables.GetAsDecimal(resolvedKey);
            CalculationExpression ce = new CalculationExpression(this.DeltaExpression.ReplaceTokens(game));
            decimal delta = ce.EvaluateAsDecimal(game, null, null);
            decimal originalDelta = delta;
            decimal newValue = current + delta;

            decimal max = game.Variables.GetAsDecimal($"{resolvedKey.ToLowerInvariant()}.currentmax");
            // Clamping applies only when a positive ".currentmax" exists; otherwise the value can
            // grow or go negative freely.
            if (max > 0)
            {
                // For example current 18, max 20, delta 5 gives 23, clamped to 20 with delta
                // reduced to 2.
                if (newValue > max)
                {
                    delta = max - current;
                    newValue = max;
                }

                // For example current 2, delta -5 gives -3; delta becomes -5 - (-3) = -2 and the
                // value 0.
                if (newValue < 0)
                {
                    delta -= newValue;
                    newValue = 0;
                }

                // Reaching the max with ".allowlevelup" set raises ".levelup" by one and restarts
                // from 0; continuing the first example, the 3 points cut by the clamp carry over,
                // the value becomes 3 and the full delta 5 is returned, and ".currentmax" grows by
                // ".increase" when that is positive.
                if (newValue == max && game.Variables.GetAsBool($"{resolvedKey}.allowlevelup"))
                {
                    int currentLevel = game.Variables.GetAsInt($"{resolvedKey}.levelup");
                    currentLevel = currentLevel + 1;
                    game.Variables.Set($"{resolvedKey}.levelup", currentLevel);
                    newValue = 0;
                    if (delta < originalDelta)
                    {
                        //Extra gain towards next level
                        newValue += (originalDelta - delta);
                        delta = originalDelta;
                    }

                    int statIncrease = game.Variables.GetAsInt($"{resolvedKey}.increase");
                    if (statIncrease > 0)
                    {
                        game.Variables.Set($"{resolvedKey}.currentmax", Convert.ToDecimal(game.Variables.GetAsDouble($"{resolvedKey}.currentmax") + statIncrease));
                    }
                }
            }
            game.Variables.Set(resolvedKey, newValue);
            return delta;
        }
    }

    public class Visit : Goto
    {
        protected override ActionResult Execute(Game game)
        {
            // An action not found in the current scene makes Visit return an empty result.
            FableAction target = game.CurrentScene.Find(this.ChoiceReference, game);

            if (target == null) return new ActionResult();

            int index = (Parent as ActionGroup).Actions.IndexOf(this);

            // The pointer records the parent group and this action's position in it before the
            // target runs.
            game.CallStack.Push(new FableActionPointer() { Id = this.Parent.Id, Index = index });

            ActionResult result = target.ExecuteOuter(game);

            // A terminating result returns with the pointer still on the call stack; only a
            // non-terminating one pops it.
            if (result.Terminating)
            {
                return result;
            }

            game.CallStack.Pop();

            return result;
        }
    }
}
