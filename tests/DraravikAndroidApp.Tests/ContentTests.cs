/*
 * Covers how the app gets its story: from the bundle, from a content server opened with
 * AppHost.Serve, or from neither. Tests that need a server hold it in a using declaration, so it
 * stops when the test ends. CountGold plays to a fixed point that the continue test builds on. The
 * load-checkpoint test reuses GameFlowTests' step helpers to pass the camp and reach the road.
 */
using System.IO;
using Xunit;

namespace DraravikAndroidApp.Tests
{
    /// <summary>
    /// Starting, continuing and restoring games, with the story bundled and on the content server.
    /// </summary>
    public class ContentTests
    {
        [Fact]
        public void NewGameFetchesTheStoryAndOpensIt()
        {
            using var server = AppHost.Serve();
            var phone = AppHost.Start();

            // A new game first shows the download popup, which closes before the game screen opens
            // with the story's first line.
            var screen = phone.Command("tap gogameButton");
            Assert.Contains("> popup closed: PopupBox \"Downloading the story... | Preparing the story...\"", screen);
            Assert.Contains("== GameFlowActivity ==", screen);
            Assert.Contains("\"The fire crackles. Night falls over the camp.\"", screen);
        }

        /// <summary>
        /// Starts a game and taps until the gold count has been shown with its pause box, so a game
        /// in progress exists to continue from.
        /// </summary>
        private static AndroidHost.Phone CountGold()
        {
            var phone = AppHost.StartGame();
            phone.Until("tap Count your gold", "You have 3 gold.\"\n    PauseBox");
            return phone;
        }

        [Fact]
        public void DanishPhonePlaysTheDanishStory()
        {
            var phone = AppHost.Start(language: "da");

            // With the phone's language set to Danish, the Danish text is played up to its
            // checkpoint bubble.
            var screen = phone.Until("tap gogameButton", "BubbleText \"Checkpoint nået\"");
            Assert.Contains("TextView \"Ilden knitrer. Natten falder over lejren.\"", screen);
            Assert.Contains("TextView \"Kortet viser vejen mod nord.\"", screen);
        }

        [Fact]
        public void ContinueResumesWhereTheGameWas()
        {
            using var server = AppHost.Serve();
            var phone = CountGold();

            // Going back to the menu turns the new-game button into Continue, which resumes with
            // the last text already on screen.
            var menu = phone.Command("tap btnBackToMain");
            Assert.Contains("#gogameButton \"Continue\"", menu);
            var screen = phone.Command("tap Continue");
            Assert.Contains("> analytics: Start game from current", screen);
            Assert.Contains("\"You have 3 gold.\"", screen);
            // The resumed game still plays on: taps go on until the gold choice is offered again.
            phone.Until("tap ...", "ChoiceButton \"Count your gold\"");
        }

        [Fact]
        public void LoadCheckpointRestartsFromIt()
        {
            using var server = AppHost.Serve();
            var phone = AppHost.StartGame();
            GameFlowTests.LookAtTheFire(phone);
            GameFlowTests.LeaveTheCamp(phone);
            // Back leaves the game after the road, and the load list then offers the camp
            // checkpoint.
            phone.Command("back");

            Assert.Contains("ChoiceButton \"The camp\"", phone.Command("tap todoButton"));
            phone.Command("tap The camp");
            // The analytics line and the missing road text show that the game restarted at the
            // camp instead of continuing from the road.
            var screen = phone.Until("tap OK", "\"A map lies beside you.\"");
            Assert.Contains("> analytics: Start game from camp", screen);
            Assert.DoesNotContain("towards the pass.", screen);
        }

        [Fact]
        public void NewerBaseVersionOnTheServerIsFetchedAndShown()
        {
            using var server = AppHost.Serve();
            var phone = AppHost.Start();
            phone.Command("tap gogameButton");
            phone.Command("back");
            phone.Command("tap todoButton");
            phone.Command("tap The beginning");

            // Loading the beginning while the server is up brings the updating popup and the
            // server's changed first line.
            var screen = phone.Command("tap OK");
            Assert.Contains("> popup closed: PopupBox \"Downloading the story... | Updating the story...\"", screen);
            Assert.Contains("\"The fire crackles. Snow falls over the camp.\"", screen);
        }

        [Fact]
        public void ContentThatCantBeHadShowsTheErrorAndTheMenuComesBack()
        {
            var data = AppHost.NewDataFolder();
            var phone = AppHost.Start(data);
            phone.Until("tap gogameButton", "== GameFlowActivity ==");
            phone.Command("back");
            // The server names a newer base version that it does not hold.
            var folder = Directory.CreateDirectory(Path.Combine(data, "server")).FullName;
            // Only the latest-version file is written, with no package beside it, so fetching
            // version 1.2 must fail.
            File.WriteAllText(Path.Combine(folder, "draravik-1_base_scripts_en_prod_latest.txt"), "1.2");
            using var server = AppHost.Serve(folder);

            var screen = phone.Command("tap gogameButton");
            Assert.Contains("> analytics: Download error", screen);
            // Carriage returns are removed so the popup header and its first text match across a
            // single line break.
            Assert.Contains("== popup PopupBox ==\nTextView \"Download failed\"", screen.Replace("\r", ""));
            // Dismissing the error returns to the menu with no popup or transparent overlay left
            // behind.
            screen = phone.Command("tap OK");
            Assert.DoesNotContain("== popup", screen);
            Assert.Contains("== MainActivity ==", screen);
            Assert.DoesNotContain("(transparent)", screen);
        }
    }
}
