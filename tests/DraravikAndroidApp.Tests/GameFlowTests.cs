/*
 * Plays the bundled story through the command interface and asserts on screen text, device log
 * lines and settings files. Most steps use Until, which pairs a command with the text expected
 * once it has run its course. LookAtTheFire and LeaveTheCamp are shared steps that ContentTests
 * also calls to reach later scenes. Some tests read static Device state directly, such as the
 * current activity, the media log and the track length. The audio test puts the track length back
 * in finally.
 */
using System.IO;
using Android.Host;
using Xunit;

namespace DraravikAndroidApp.Tests
{
    /// <summary>
    /// Playing the bundled story on the host: every narrative, the choices and the in-game buttons.
    /// </summary>
    public class GameFlowTests
    {
        [Fact]
        public void TextBoxesAndPausesPlayInTurn()
        {
            var phone = AppHost.Start();

            var screen = phone.Until("tap gogameButton", "TextView \"An X marks the pass.\"");
            // Carriage returns are stripped so the pause box can be matched right after the first
            // text across one line break.
            Assert.Contains("TextView \"The fire crackles. Night falls over the camp.\"\n    PauseBox \"...\"", screen.Replace("\r", ""));
            Assert.Contains("TextView \"The map shows the road north.\"", screen);
            // The camp picture, 2400x1600 scaled to 3420 px wide, pans until its right edge meets the screen's.
            Assert.Equal(3420 - Draravik.AndroidApp.Shared.ScreenUtil.WidthPixels, Device.CurrentActivity.FindViewById<Draravik.AndroidApp.Views.BackgroundView>(Draravik.AndroidApp.Resource.Id.backgroundView).ScrollX);
            // A second of waiting alone brings no choices; the story holds at its pause until
            // tapped.
            Assert.DoesNotContain("ChoiceButton", phone.Command("wait 1000"));
            Assert.Contains("ChoiceButton \"Look around\"", phone.Until("tap ...", "ChoiceButton"));
        }

        [Fact]
        public void TextIsTypedAtSlowSpeedsAndShownAtOnceAtTheFastest()
        {
            // Each run gets its own data folder with settings.json written before start, so only
            // the speed differs between the two timings.
            long TimeToFirstText(int speed)
            {
                var data = AppHost.NewDataFolder();
                Directory.CreateDirectory(AppHost.Documents(data));
                File.WriteAllText(Path.Combine(AppHost.Documents(data), "settings.json"), "{\"Speed\":" + speed + ",\"TextSize\":3,\"Sound\":true,\"Music\":true,\"Language\":\"en\"}");
                var phone = AppHost.Start(data);
                // The stopwatch starts after the app is up, so it measures only the time from
                // tapping new game until the map line shows with its pause.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                phone.Until("tap gogameButton", "TextView \"An X marks the pass.\"\n    PauseBox");
                return clock.ElapsedMilliseconds;
            }

            // About 120 letters: typed one by one they take seconds at speed 1, at speed 4 none.
            var slow = TimeToFirstText(1);
            var fast = TimeToFirstText(4);
            // The test compares the gap between the runs, not their absolute times, so host speed
            // affects both equally. The failure message carries both timings.
            Assert.True(slow - fast > 1000, $"speed 1 took {slow} ms, speed 4 {fast} ms");
        }

        [Fact]
        public void NestedChoicesOpenGoBackAndAChoiceIsEchoed()
        {
            var phone = AppHost.StartGame();

            // The first tap opens the nested choices, which hide the top-level gold choice.
            // Tapping Look around again goes back to the top level, where gold shows, and a third
            // tap reopens the nest.
            var screen = phone.Command("tap Look around");
            Assert.Contains("ChoiceButton \"Look at the fire\"", screen);
            Assert.DoesNotContain("ChoiceButton \"Count your gold\"", screen);
            screen = phone.Command("tap Look around");
            Assert.Contains("ChoiceButton \"Count your gold\"", screen);
            phone.Command("tap Look around");
            screen = phone.Until("tap Look at the sky", "\"The stars are out.\"");
            // The chosen option is echoed in a content box along with its outcome.
            Assert.Contains("ContentBox [Look at the sky ]", screen);
        }

        [Fact]
        public void ScoreBubbleAndProfileNotificationShowAndASceneChangeClearsTheStageAndSounds()
        {
            var phone = AppHost.StartGame();
            // Before any action, the profile button already shows the Rested state beneath it.
            Assert.Contains("ProfileButton #profileButton [Profile]\n    TextView \"Rested\"", phone.Command("screen").Replace("\r", ""));

            var screen = LookAtTheFire(phone);
            Assert.Contains("BubbleText \"Experience +1 (0/5)\"", screen);
            Assert.Contains("TextView \"Training ↑\"", screen);
            screen = LeaveTheCamp(phone);
            // Only the part after the last game screen header is checked, because the returned
            // text also holds the camp screen shown before the scene change.
            var road = screen.Substring(screen.LastIndexOf("== GameFlowActivity"));
            Assert.DoesNotContain("Training ↑", road);
            Assert.DoesNotContain("Night falls", road);
            // The scene change logs a media stop, and the log names steps.mp3.
            Assert.Contains("> media: stop ", screen);
            Assert.Contains("steps.mp3", screen);
        }

        [Fact]
        public void AudioQueuesLoopsAndFadesOut()
        {
            var data = AppHost.NewDataFolder();
            var phone = AppHost.Start(data);
            // Empty files in the share folder give the player something to open. With every track
            // 300 ms long, a second is enough for a.mp3 to finish and b.mp3 to follow from the
            // queue, and for the loop to wrap.
            foreach (var name in new[] { "a.mp3", "b.mp3", "loop.mp3" })
                File.WriteAllText(Path.Combine(data, ".local", "share", name), "");
            var audio = ((Draravik.AndroidApp.Shared.Global)Device.Application).Audio;
            Device.TrackLengthMs = 300;
            try
            {
                audio.PlaySound("a.mp3", 1f, "sfx", EvsaVex.Core.Model.Narratives.LoopMode.None);
                audio.PlaySound("b.mp3", 1f, "sfx", EvsaVex.Core.Model.Narratives.LoopMode.None, EvsaVex.Core.Model.Narratives.ReplaceMode.Queue);
                audio.PlayBackgroundMusic("loop.mp3", 1f, "story-music");
                Device.Wait(1000);
                var log = string.Join("\n", Device.TakeLog());
                var folder = Path.Combine(data, ".local", "share");
                // The completion of a.mp3 followed directly by the start of b.mp3 shows that Queue
                // waited for the first sound instead of replacing it.
                Assert.Contains($"completed {folder}/a.mp3\nmedia: play {folder}/b.mp3", log);
                Assert.Contains($"completed {folder}/loop.mp3\nmedia: play {folder}/loop.mp3", log);

                // The loop's later wraps are long, so the playing track can't end during the fade.
                Device.TrackLengthMs = 180000;
                Device.Wait(1000);
                Device.TakeLog();
                // A 300 ms fade, given the next second, must end in a stop of the loop track.
                audio.Stop("story-music", 300);
                Device.Wait(1000);
                Assert.Contains($"media: stop {folder}/loop.mp3", string.Join("\n", Device.TakeLog()));
            }
            finally
            {
                // Track length is static device state, so it goes back to 180000 for later tests.
                Device.TrackLengthMs = 180000;
            }
        }

        [Fact]
        public void RoadPromptsForThePurchaseAndARating()
        {
            var phone = AppHost.StartGame();
            LookAtTheFire(phone);
            LeaveTheCamp(phone);

            // After the road, taps go on until the buy-full popup appears. The text gathered on
            // the way also holds a market view intent for the app's own id.
            var screen = phone.Until("tap ...", "== popup BuyFullPopup ==");
            Assert.Contains("> intent: android.intent.action.VIEW market://details?id=com.evsavex.draravik", screen);
            // Turning down the purchase returns to the road's choice to go back to the camp.
            Assert.Contains("ChoiceButton \"Go back to the camp\"", phone.Until("tap No thanks", "Go back to the camp"));
        }

        /// <summary>
        /// Opens Look around, chooses the fire and taps through to the sky choice. It returns the
        /// text of the final Until call, which callers check for the experience bubble and the
        /// training notice.
        /// </summary>
        internal static string LookAtTheFire(AndroidHost.Phone phone)
        {
            phone.Command("tap Look around");
            phone.Until("tap Look at the fire", "You feel braver.\"\n    PauseBox");
            return phone.Until("tap ...", "ChoiceButton \"Look at the sky\"");
        }

        /// <summary>
        /// Expects to start where tapping Look around leads back to the top-level choices, as after
        /// LookAtTheFire. It returns the text of the leave tap plus the road up to its pause, so
        /// callers see the scene change and what followed it.
        /// </summary>
        internal static string LeaveTheCamp(AndroidHost.Phone phone)
        {
            phone.Until("tap Look around", "ChoiceButton \"Leave the camp\"");
            // The road waits for a tap on the story before it goes on.
            return phone.Command("tap Leave the camp") + phone.Until("tap scrollView", "towards the pass.\"\n    PauseBox");
        }

        [Fact]
        public void AboutChoiceOpensTheAboutPopup()
        {
            var phone = AppHost.StartGame();

            // About this story is a choice inside the game, and tapping it opens the about popup
            // instead of story text.
            Assert.Contains("== popup AboutPopup ==", phone.Until("tap About this story", "== popup"));
        }

        [Fact]
        public void HintsPopupShowsHintsAndHelpAndSavesTheSwitch()
        {
            var data = AppHost.NewDataFolder();
            var phone = AppHost.StartGame(data);

            var screen = phone.Command("tap btnHints");
            Assert.Contains("== popup HelpPopup ==", screen);
            // Hints start switched off, so the hint text is absent until the switch is turned on.
            Assert.Contains("#showHints (off)", screen);
            Assert.DoesNotContain("Look around the camp before you leave.", screen);
            screen = phone.Command("switch showHints on");
            Assert.Contains("#hintsText \"Look around the camp before you leave.\\n\\nSit by the fire", screen);
            // The help button shows the content version line, starting with the base package.
            Assert.Contains("Content version: base:", phone.Command("tap helpButton"));
            phone.Command("tap closeButton");
            // After the popup closes, settings.json records the switch as on.
            Assert.Contains("\"ShowHints\":true", File.ReadAllText(Path.Combine(AppHost.Documents(data), "settings.json")));
        }

        [Fact]
        public void HintBubbleShowsWhenAHintIsDue()
        {
            var phone = AppHost.StartGame();
            phone.Command("tap btnHints");
            phone.Command("switch showHints on");
            phone.Command("tap closeButton");
            // The hints on show when the popup opens count as seen: the bubble comes for the next.
            LookAtTheFire(phone);
            phone.Command("tap Look around");

            // The hint bubble is not tied to one known tap, so the gold choice is repeated up to
            // nine times, collecting each screen, until the bubble shows.
            var seen = "";
            for (var i = 0; i < 9 && !seen.Contains("A hint is available"); i++)
            {
                seen += phone.Until("tap Count your gold", "gold.\"\n    PauseBox");
                seen += phone.Until("tap ...", "ChoiceButton \"Count your gold\"");
            }
            Assert.Contains("BubbleText \"A hint is available\"", seen);
        }

        [Fact]
        public void ProfilePopupShowsTheStatsAndTheTrainingHelp()
        {
            var phone = AppHost.StartGame();
            phone.Command("tap Look around");
            phone.Until("tap Look at the fire", "You feel braver.\"\n    PauseBox");

            var screen = phone.Command("tap profileButton");
            Assert.Contains("== popup ProfilePopup ==", screen);
            // After the fire, the health bar reads 60/100 and the experience label shows the +1
            // just gained.
            Assert.Contains("#healthBar (60/100)", screen);
            Assert.Contains("#expText \"Experience (+1)\"", screen);
            Assert.Contains("Rest at a camp to train", phone.Command("tap expHelpButton"));
        }

        [Fact]
        public void SettingsAreSavedAndApplied()
        {
            var data = AppHost.NewDataFolder();
            var phone = AppHost.StartGame(data);

            // btnTopRight opens the settings. The saved values are one above the seek bar
            // positions: position 3 is stored as Speed 4 and position 4 as TextSize 5.
            phone.Command("tap btnTopRight");
            phone.Command("seek textspeed_seekbar 3");
            phone.Command("seek textsize_seekbar 4");
            phone.Command("switch music_switch off");
            phone.Command("switch immersive_switch on");
            // Closing the settings shows the game again in immersive mode, with the opening text
            // on screen.
            var screen = phone.Until("tap closeButton", "ChoiceButton \"Look around\"");
            Assert.Contains("== GameFlowActivity (immersive) ==", screen);
            Assert.Contains("TextView \"The fire crackles. Night falls over the camp.\"", screen);
            var settings = File.ReadAllText(Path.Combine(AppHost.Documents(data), "settings.json"));
            Assert.Contains("\"Speed\":4", settings);
            Assert.Contains("\"TextSize\":5", settings);
            Assert.Contains("\"Music\":false", settings);
            Assert.Contains("\"ImmersiveMode\":true", settings);
        }

        [Fact]
        public void BackToTheMenuSchedulesHintRemindersAndReturningCancelsThem()
        {
            var phone = AppHost.StartGame();

            Assert.Contains("== MainActivity ==", phone.Command("tap btnBackToMain"));
            var reminders = phone.Command("notifications");
            // The listing has three lines, and two of them are the hint reminders checked below.
            Assert.Equal(3, reminders.Split('\n').Length);
            Assert.Contains("Draravik is waiting: Look around the camp before you leave.", reminders);
            Assert.Contains("Draravik is waiting: Count your gold before you set out.", reminders);
            Assert.Contains("== GameFlowActivity ==", phone.Until("tap Continue", "ChoiceButton"));
            // Continuing the game leaves no reminder scheduled.
            Assert.Equal("no notifications scheduled", phone.Command("notifications"));
            // Closing the settings refreshes the background the restored game showed, pan and all.
            phone.Command("tap btnTopRight");
            phone.Command("tap closeButton");
            // The pan again equals the picture's 3420 px width minus the screen width, as when the
            // camp was first shown.
            Assert.Equal(3420 - Draravik.AndroidApp.Shared.ScreenUtil.WidthPixels, Device.CurrentActivity.FindViewById<Draravik.AndroidApp.Views.BackgroundView>(Draravik.AndroidApp.Resource.Id.backgroundView).ScrollX);
            Assert.Contains("== MainActivity ==", phone.Command("back"));
        }

        [Fact]
        public void WithTouchExplorationBubblesAreReadAsTextAndPausesWaitForATap()
        {
            var phone = AppHost.Start();
            // Touch exploration is turned on after start but before the game opens, so the game
            // plays in that mode from its first text.
            Device.TouchExploration = true;
            phone.Until("tap gogameButton", "Night falls over the camp.\"\n    PauseBox");
            // Two seconds pass without the next line, so pauses wait for a tap instead of timing
            // out.
            Assert.DoesNotContain("A map lies beside you.", phone.Command("wait 2000"));

            var screen = phone.Until("tap ...", "TextView \"Checkpoint reached \"\n    PauseBox");
            // The checkpoint appears as a text line with a pause, not as a bubble.
            Assert.DoesNotContain("BubbleText", screen);
        }
    }
}
