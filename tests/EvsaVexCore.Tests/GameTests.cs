/*
 * Runs whole games from end to end. Each test builds a story and its scenes with the Build
 * helpers, writes them to a fresh temporary folder through TestStorage.Write, starts a Game and
 * moves it on by picking choices by their shown text. The checks cover the narratives each step
 * yields, variable and score values after actions run, saves, checkpoints, nested visits across a
 * restore, and calculation functions evaluated against a running game.
 */
using System.Linq;
using EvsaVex.Core;
using EvsaVex.Core.Calculation;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Conditions;
using EvsaVex.Core.Model.Narratives;
using Xunit;
using static EvsaVexCore.Tests.Build;

namespace EvsaVexCore.Tests
{
    public class GameTests
    {
        [Fact]
        public void NewGameShowsTextAndChoicesAndChoosingGoesOn()
        {
            // {gold} in the text is expected to be replaced by the value 3 set just before it.
            var storage = TestStorage.Write(Story(), Scene("start",
                new SetVariable { Key = "gold", Value = "3" },
                Text("Hello {gold}"),
                Choices(Choice("go", "Go on", Text("You went."), Choices(Choice("stay", "Stay", Text("Stayed.")))))));
            var game = storage.NewGame();

            var res = game.Start();
            Assert.Equal(new[] { "Hello 3" }, res.Texts());
            var next = game.Pick(res, "Go on");
            Assert.Contains("You went.", next.Texts());
            // After Go on, only the Stay choice may be offered; Single fails on any other count.
            Assert.Equal("Stay", Assert.Single(next.Choices).GetText(game));
            // Picking a choice is expected to have written the save named current.
            Assert.True(storage.HasSaveGame("current"));
        }

        [Fact]
        public void BracketedVariablesAndStoryIntegersWorkInConditionsAndDeltas()
        {
            var story = Story();
            // This int initial variable is used by name as the increment, so gold goes from 3 + 2
            // to 5.
            story.InitialVariables["bonus"] = 2;
            var storage = TestStorage.Write(story, Scene("start",
                new SetVariable { Key = "gold", Value = "3" },
                new IncrementVariable { Key = "gold", IncrementBy = "bonus" },
                new NarrativeAction(new Textbox { Text = "rich", Condition = new ExpressionCondition("[gold] >= 5") }),
                new NarrativeAction(new Textbox { Text = "poor", Condition = new ExpressionCondition("gold < 5") }),
                Choices(Choice("x", "X", Text("x")))));
            var game = storage.NewGame();

            // Both the bracketed [gold] form and the bare gold form must read the variable. Since
            // gold is 5, only rich shows.
            Assert.Equal(new[] { "rich" }, game.Start().Texts());
            Assert.Equal(5m, game.Variables.GetAsDecimal("gold"));
        }

        [Fact]
        public void DecrementScoreLowersTheScoreAndSaysSo()
        {
            var storage = TestStorage.Write(Story(), Scene("start",
                new SetVariable { Key = "honour", Value = "10" },
                new DecrementScore { Id = "hit", Key = "honour", DecrementBy = "3" },
                Choices(Choice("x", "X", Text("x")))));
            var game = storage.NewGame();

            // Single requires exactly one Bubble. Here 10 - 3 leaves 7, and the bubble reports the
            // change.
            var bubble = game.Start().Narratives.OfType<Bubble>().Single();
            Assert.Equal(7m, game.Variables.GetAsDecimal("honour"));
            Assert.Equal("honour -3", bubble.Text);
        }

        [Fact]
        public void ScoresClampedAtZeroReportTheChangeApplied()
        {
            var storage = TestStorage.Write(Story(), Scene("start",
                new SetVariable { Key = "stamina", Value = "2" },
                new SetVariable { Key = "stamina.currentmax", Value = "10" },
                new DecrementScore { Id = "hit", Key = "stamina", DecrementBy = "5" },
                new Score { Id = "drain", Key = "stamina", DeltaExpression = "-4" },
                Choices(Choice("x", "X", Text("x")))));
            var game = storage.NewGame();

            // Only 2 of the 5 can be taken before stamina reaches zero, so the bubble says -2.
            // Single also requires that the -4 drain, applied at zero, adds no second bubble.
            var bubble = game.Start().Narratives.OfType<Bubble>().Single();
            Assert.Equal(0m, game.Variables.GetAsDecimal("stamina"));
            Assert.Equal("stamina -2", bubble.Text);
        }

        [Fact]
        public void NestedVisitsReturnInOrderAfterASaveAndRestore()
        {
            // outer and inner have false conditions, so they run only when visited. main visits
            // outer, outer visits inner, and the first run stops at inner's Return choice.
            var storage = TestStorage.Write(Story(), Scene("start",
                new ActionGroup(new FableAction[] { new Visit { ChoiceReference = "outer" }, Text("Back in main.") }) { Id = "main" },
                new ActionGroup(new FableAction[] { new Visit { ChoiceReference = "inner" }, Text("Back in outer."), Choices(Choice("r2", "Return again", new Return())) })
                    { Id = "outer", Condition = new ExpressionCondition("false") },
                new ActionGroup(new FableAction[] { Text("In inner."), Choices(Choice("r1", "Return", new Return())) })
                    { Id = "inner", Condition = new ExpressionCondition("false") }));
            Assert.Contains("In inner.", storage.NewGame().Start().Texts());

            // Restoring from the same storage reads the save left by that first run. Start replays
            // it, beginning with a ClearStage.
            var restored = Game.RestoreCurrent(storage, new DeviceHelperBasic(storage.Root, storage.Root, storage.Root));
            var replay = restored.Start();
            Assert.IsType<ClearStage>(replay.Narratives.First());
            Assert.Contains("In inner.", replay.Texts());
            // Each Return is expected to resume the group that made the visit, right after its
            // Visit: inner returns to outer, then outer returns to main.
            var res = restored.Pick(replay, "Return");
            Assert.Contains("Back in outer.", res.Texts());
            Assert.Contains("Back in main.", restored.Pick(res, "Return again").Texts());
        }

        [Fact]
        public void CheckpointIsSavedAtTheNextChoiceAndRestoresItsScene()
        {
            // Both scenes hold a hidden group with the id describe, and Look must run the one in
            // the current scene.
            var storage = TestStorage.Write(Story(),
                Scene("start",
                    new SetCheckpoint { Id = "cp", Key = "cp1", Name = "The start" },
                    new ActionGroup(new FableAction[] { Text("A field.") }) { Id = "describe", Condition = new ExpressionCondition("false") },
                    Choices(Choice("look", "Look", new Goto { ChoiceReference = "describe" }), Choice("go", "Go", new SceneChange { SceneId = "@cave" }))),
                Scene("cave",
                    new ActionGroup(new FableAction[] { Text("A cave.") }) { Id = "describe", Condition = new ExpressionCondition("false") },
                    Choices(Choice("look", "Look", new Goto { ChoiceReference = "describe" }), Choice("back", "Back to the checkpoint", new RestoreCheckpoint()))));
            var game = storage.NewGame();
            var res = game.Start();
            // The checkpoint must be listed by its key and name as soon as Start reaches the first
            // choice.
            Assert.Contains(storage.GetSaveGameList(), s => s.Key == "cp1" && s.Name == "The start");

            res = game.Pick(res, "Go");
            // The result of Look is not kept. The next pick reuses res, whose choices are the
            // cave's.
            Assert.Contains("A cave.", game.Pick(res, "Look").Texts());
            res = game.Pick(res, "Back to the checkpoint");
            Assert.Equal("start", game.CurrentScene.Id);
            // Restoring the checkpoint must also drop narratives that were shown after it.
            Assert.DoesNotContain(game.DisplayedNarratives, n => (n as Textbox)?.Text == "A cave.");
            Assert.Contains("A field.", game.Pick(res, "Look").Texts());
        }

        [Fact]
        public void RollsItemsHereAndHints()
        {
            var story = Story();
            story.Calculations.Add(new Calculation { Id = "attack", Expression = "2 + 3" });
            story.InitialItems.Add(new Item("lamp"));
            story.InitialVariables["lamp.location"] = "start";
            story.Tree.Actions.Add(new ActionGroup(new FableAction[] { Text("Try the lamp."), new NarrativeAction(new Pause()) }) { Id = "hints" });
            var storage = TestStorage.Write(story, Scene("start", Choices(Choice("x", "X", Text("x")))));
            var game = storage.NewGame();
            game.Start();

            // roll(@attack) evaluates the attack calculation, 2 + 3, and is expected to store the
            // result under roll.attack.
            Assert.Equal(5m, new CalculationExpression("roll(@attack)").EvaluateAsDecimal(game));
            Assert.Equal(5m, game.Variables.GetAsDecimal("roll.attack"));
            // The lamp's location is start, the current scene, so here matches it.
            Assert.Equal(true, new CalculationExpression("itematlocation(@lamp, 'here')").Evaluate(game));
            Assert.Equal(1m, new CalculationExpression("itemcount(@lamp, 'here')").EvaluateAsDecimal(game));
            // The hints group sits on the story tree rather than in a scene, and its hint text is
            // expected to hold only the Textbox line.
            Assert.Equal("Try the lamp.", game.Execute("hints").GetHintsText("none"));
        }
    }
}
