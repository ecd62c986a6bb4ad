/*
 * Runs the engine on small stories built with the Build helpers and written through TestStorage,
 * then reads results from game variables, expressions and returned narratives. Play appends a
 * single-option choice to the given actions in a start scene before starting the game. The nested
 * Renderer, Audio and Track classes take the place of real renderers and audio handlers. They
 * record what the rendering queue and FableAudioManager call on them, so tests can compare the
 * call lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core;
using EvsaVex.Core.Calculation;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Narratives;
using Xunit;
using static EvsaVexCore.Tests.Build;

namespace EvsaVexCore.Tests
{
    /// <summary>
    /// Flags, modifiers, items, round robins, tokens, the rendering queue and the audio manager.
    /// </summary>
    public class EngineTests
    {
        private static Game Play(Story story, params FableAction[] actions)
        {
            var game = TestStorage.Write(story, Scene("start", actions.Append(Choices(Choice("x", "X", Text("x")))).ToArray())).NewGame();
            game.Start();
            return game;
        }

        /// <summary>
        /// Returns the untyped result of the expression against the game's current state; the flag
        /// test compares it with a boolean.
        /// </summary>
        private static object Eval(Game game, string expression) => new CalculationExpression(expression).Evaluate(game);

        [Fact]
        public void FlagsVariablesAndInlineRolls()
        {
            // Tired is set and then reset, so "brave and not tired" holds. Gold is set to 5 and
            // lowered by 1 + 1, giving 3. The inline roll's result is stored under roll.r.
            var game = Play(Story(),
                new SetFlag { Key = "brave" },
                new SetFlag { Key = "tired" },
                new ResetFlag { Key = "tired" },
                new SetVariable { Key = "gold", Value = "5" },
                new DecrementVariable { Key = "gold", DecrementBy = "1 + 1" },
                new RunInlineRoll { RollId = "r", Expression = "dice(1) + 2" });

            Assert.Equal(true, Eval(game, "brave and not tired"));
            Assert.Equal(3m, game.Variables.GetAsDecimal("gold"));
            Assert.Equal(3m, game.Variables.GetAsDecimal("roll.r"));
        }

        [Fact]
        public void ModifiersAddUpUntilRemoved()
        {
            // Modifiers are keyed by id, so the second sword replaces the first. Attack is then
            // blessing 2 plus sword 3, giving 5, and removing the blessing leaves 3.
            var game = Play(Story(),
                new SetModifier { ModifierId = "blessing", TargetId = "attack", Expression = "2" },
                new SetModifier { ModifierId = "sword", TargetId = "attack", Expression = "1 + 1" },
                new SetModifier { ModifierId = "sword", TargetId = "attack", Expression = "3" });

            Assert.Equal(5m, new CalculationExpression("modifiers('attack', 'player')").EvaluateAsDecimal(game));
            // Choose takes the result of ExecuteOuter, which is how these tests run a single
            // action on a live game.
            game.Choose(new RemoveModifier { ModifierId = "blessing" }.ExecuteOuter(game));
            Assert.Equal(3m, new CalculationExpression("modifiers('attack', 'player')").EvaluateAsDecimal(game));
        }

        [Fact]
        public void ItemsMoveIntoTheInventory()
        {
            var story = Story();
            // Both items start at the start location. Only the lamp moves to the inventory, so it
            // alone is listed and counted.
            story.InitialItems.Add(new Item("lamp"));
            story.InitialItems.Add(new Item("rope") { Definite = "the captain's rope" });
            story.InitialVariables["lamp.location"] = "start";
            story.InitialVariables["rope.location"] = "start";
            var game = Play(story, new SetItemLocation { ItemReference = "@lamp", Location = Constants.InventoryLocation });

            Assert.Equal(new[] { "lamp" }, game.GetUserItems().Select(i => i.Id));
            Assert.Equal(1m, new CalculationExpression("itemcount(@lamp)").EvaluateAsDecimal(game));
            // The items choice yields exactly one sub-choice. Running that sub-choice's first
            // entry sets itemdefinite to the rope's Definite text.
            var examine = new EvsaVex.Core.Model.Choices.ItemsChoice().GetSubChoices(game).Single().SubChoices.First();
            game.Choose(examine.ExecuteOuter(game));
            Assert.Equal("the captain's rope", game.Variables.GetAsString("itemdefinite"));
        }

        [Fact]
        public void RoundRobinTakesItsActionsInTurnAndCycles()
        {
            var story = Story();
            // Cycle mode goes back to the first action after the last, so three calls give Hello,
            // Hi, Hello.
            story.Tree.Actions.Add(new RoundRobin { Id = "greeting", Repeat = RoundRobinRepeat.Cycle, Actions = { Text("Hello."), Text("Hi.") } });
            var game = Play(story);

            // Each Execute of the round robin's id must return exactly one text.
            var said = Enumerable.Range(0, 3).Select(_ => game.Execute("greeting").Texts().Single()).ToArray();
            Assert.Equal(new[] { "Hello.", "Hi.", "Hello." }, said);
        }

        [Fact]
        public void TokensAndTranslatedScoreNames()
        {
            var story = Story();
            story.Translations.Gold = "Gold";
            // The name is stored as a quoted literal. The capitalised Name token renders it with a
            // capital first letter, and gold renders as stored.
            var game = Play(story, new SetVariable { Key = "name", Value = "'rowan'" }, new SetVariable { Key = "gold", Value = "7" });

            Assert.Equal("Rowan has 7 gold.", "{Name} has {gold} gold.".ReplaceTokens(game));
            // Adding 3 to gold yields a bubble labelled with the translated name Gold from
            // story.Translations.
            var bubble = new Score { Id = "pay", Key = "gold", DeltaExpression = "3" }.ExecuteOuter(game).Narratives.OfType<Bubble>().Single();
            Assert.Equal("Gold +3", bubble.Text);
        }

        /// <summary>
        /// A player faces a wolf; the player, quicker, takes the first turn.
        /// </summary>
        private static Story WolfStory()
        {
            // Life and its current maximum are set for both sides. The wolf's 5 life equals one
            // strike in the combat test.
            var story = Story();
            story.InitialCharacters.Add(new EvsaVex.Core.Model.Actions.Combat.Character("player") { IsPlayer = true });
            story.InitialCharacters.Add(new EvsaVex.Core.Model.Actions.Combat.Character("wolf"));
            foreach (var (key, value) in new[] { ("player.life", 10), ("player.life.currentmax", 10), ("player.dexterity", 9), ("wolf.life", 5), ("wolf.life.currentmax", 5), ("wolf.dexterity", 3) })
                story.InitialVariables[key] = value;
            return story;
        }

        [Fact]
        public void CombatRunsTurnsUntilOneSideIsDown()
        {
            var story = WolfStory();
            // The player's strike takes 5 life, all of the wolf's, so a single pick ends the fight
            // with the win text and clears in_combat.
            var combat = new CombatAction { Id = "fight", PlayerWin = new ActionGroup(new FableAction[] { Text("The wolf flees.") }) };
            combat.Combatants.Add(new EvsaVex.Core.Model.Actions.Combat.Combatant { CharacterId = "player", Team = "us", PrimaryItem = new Item("sword"),
                Choices = Choices(Choice("strike", "Strike", new DecrementVariable { Key = "wolf.life", DecrementBy = "5" }, new EndTurn())) });
            combat.Combatants.Add(new EvsaVex.Core.Model.Actions.Combat.Combatant { CharacterId = "wolf", Team = "them", PrimaryItem = new Item("teeth"),
                Choices = Choices(Choice("bite", "Bite", new DecrementVariable { Key = "player.life", DecrementBy = "1" }, new EndTurn())) });
            var game = TestStorage.Write(story, Scene("start", Text("A wolf!"), combat)).NewGame();

            var res = game.Start();
            // Starting the scene enters combat and stops at the player's choices.
            Assert.True(game.Variables.GetAsBool("in_combat"));
            Assert.Contains("The wolf flees.", game.Pick(res, "Strike").Texts());
            Assert.False(game.Variables.GetAsBool("in_combat"));
        }

        [Fact]
        public void AStoredWeaponChoiceAsksAfreshInEachFightAndIdleFightsEnd()
        {
            var story = WolfStory();
            // Both weapons are single combat items, and the player starts carrying only the sword.
            story.InitialItems.Add(new Item("sword") { CombatItemType = CombatItemType.Single });
            story.InitialItems.Add(new Item("axe") { CombatItemType = CombatItemType.Single });
            story.InitialVariables["sword.location"] = Constants.InventoryLocation;
            var game = Play(story);
            var arm = new ChooseCombatItem();
            CombatAction Fight(params EvsaVex.Core.Model.Choices.Choice[] playerChoices)
            {
                var fight = new CombatAction { PlayerWin = new ActionGroup(new FableAction[] { Text("Quiet again.") }) };
                fight.Combatants.Add(new EvsaVex.Core.Model.Actions.Combat.Combatant { CharacterId = "player", Team = "us", Choices = Choices(playerChoices) });
                fight.Combatants.Add(new EvsaVex.Core.Model.Actions.Combat.Combatant { CharacterId = "wolf", Team = "them", PrimaryItem = new Item("teeth"), Choices = Choices() });
                return fight;
            }
            void Carry(string id, string other)
            {
                game.Items.Single(i => i.Id == id).Location = Constants.InventoryLocation;
                game.Items.Single(i => i.Id == other).Location = "nowhere";
            }

            // held is bound to the first fight's player combatant. arm has no combatant set and is
            // shared by the second and third fights.
            var held = new ChooseCombatItem();
            var first = Fight(Choice("arm", "Arm yourself", held));
            held.Combatant = first.Combatants[0];
            // In the first fight the player arms once with the sword, swaps to the axe and arms
            // again from the same result, so the primary weapon becomes the axe.
            var res = game.Pick(first.ExecuteOuter(game), "Arm yourself");
            Carry("axe", "sword");
            game.Pick(res, "Arm yourself");
            Assert.Equal("axe", first.PlayerCombatant().PrimaryItem.Id);

            // The second fight makes and stores a weapon choice. The third must still ask afresh,
            // so swapping to the sword before picking makes the sword its weapon.
            game.Pick(Fight(Choice("arm", "Arm yourself", arm)).ExecuteOuter(game), "Arm yourself");
            var third = Fight(Choice("arm", "Arm yourself", arm));
            res = third.ExecuteOuter(game);
            Carry("sword", "axe");
            game.Pick(res, "Arm yourself");
            Assert.Equal("sword", third.PlayerCombatant().PrimaryItem.Id);

            // A fight with no player choices, against an opponent with none, ends with the win
            // text and no current combat.
            Assert.Contains("Quiet again.", Fight().ExecuteOuter(game).Texts());
            Assert.Null(game.CurrentCombat);
        }

        [Fact]
        public void RenderingQueueRunsEachNarrativeAndRecordsProgress()
        {
            var storage = TestStorage.Write(Story(), Scene("start", Text("One."), Text("Two."), Choices(Choice("x", "X", Text("x")))));
            var game = storage.NewGame();
            var rendered = new List<object>();
            // The factory gives each Textbox a Renderer that finishes as soon as it runs, and
            // every other narrative a DummNarrativeRenderer. One RenderNext call then reaches all
            // three queued items.
            var queue = new SequentialRenderingQueue(game, (n, replay) =>
            {
                rendered.Add(n);
                return n is Textbox ? new Renderer(((Textbox)n).Id) : (INarrativeRenderer)new DummNarrativeRenderer();
            });

            var res = game.Start();
            queue.Enqueue(res.Narratives.Select(n => new EnquedNarrative { Narrative = n }));
            queue.Enqueue(new EnquedNarrative { Narrative = res.Choices });
            queue.RenderNext();

            Assert.Equal(3, rendered.Count);
            // Progress saved under current lists the ids of the scene's narratives in order.
            Assert.Equal(res.Narratives.Select(n => n.Id), storage.LoadProgress("current"));
        }

        [Fact]
        public void AudioManagerFollowsTheMusicAndEffectsSwitches()
        {
            var audio = new Audio();
            audio.PlayBackgroundMusic("Theme.MP3", 1f, "music");
            audio.PlaySound("step.mp3", 1f, "sfx", LoopMode.None);
            audio.ApplyUserSettings(true, false);
            audio.PlayBackgroundMusic("other.mp3", 1f, "music");
            audio.Stop(onlyBackground: true);
            audio.Pause();

            // Music plays the name lowercased as theme.mp3, looping in Cycle mode.
            // ApplyUserSettings(true, false) then mutes it, and other.mp3 is never played. Stop
            // with onlyBackground reaches only the music track, while Pause reaches both.
            Assert.Equal(new[] { "play theme.mp3 Cycle", "mute", "stop", "pause" }, audio.Tracks["music"].Calls);
            Assert.Equal(new[] { "play step.mp3 None", "pause" }, audio.Tracks["sfx"].Calls);
        }

        private class Renderer : INarrativeRenderer
        {
            private readonly string _id;

            public Renderer(string id)
            {
                _id = id;
            }

            public event EventHandler<string> Finished;

            public void Run(bool isReplay) => Finished?.Invoke(this, _id);
        }

        private class Audio : FableAudioManager
        {
            public Dictionary<string, Track> Tracks { get; } = new Dictionary<string, Track>();

            /// <summary>
            /// Each new handler replaces the previous one under its key, so Tracks holds the latest
            /// music handler and the latest effects handler.
            /// </summary>
            protected override AudioTrackHandler CreatePlayHandler(bool isBackgroundMusic)
            {
                var track = new Track(isBackgroundMusic);
                Tracks[isBackgroundMusic ? "music" : "sfx"] = track;
                return track;
            }
        }

        private class Track : AudioTrackHandler
        {
            public Track(bool isBackgroundMusic) : base(isBackgroundMusic)
            {
            }

            public List<string> Calls { get; } = new List<string>();

            /// <summary>
            /// Records only the file name and loop mode, the two parts the assertions check.
            /// </summary>
            public override void Play(string filename, LoopMode loop = LoopMode.None, float volume = 1, ReplaceMode replace = ReplaceMode.Replace, int? fadeTime = null) => Calls.Add($"play {filename} {loop}");
            public override void Stop(int fadeTime = 0, bool popQueueOnComplete = true) => Calls.Add("stop");
            public override void Pause() => Calls.Add("pause");
            public override void Resume() => Calls.Add("resume");
            public override void Mute() => Calls.Add("mute");
            public override void UnMute() => Calls.Add("unmute");
        }
    }
}
