/*
 * Checks the main menu: its buttons and labels, the about popup, the link buttons, language
 * switching and the theme music. The language tests share one data folder across several
 * AppHost.Start calls. The chosen language, and any save file written between starts, therefore
 * carries into the next app instance.
 */
using System.IO;
using Xunit;

namespace DraravikAndroidApp.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void MenuShowsItsButtonsTheVersionAndPlaysTheTheme()
        {
            var screen = AppHost.Start().Screen();

            // The theme plays from an android.resource URI of the app package as soon as the menu
            // shows.
            Assert.Contains("media: play android.resource://com.evsavex.draravik/", screen);
            Assert.Contains("#mainTitle \"Draravik\"", screen);
            Assert.Contains("#mainSubtitle \"An interactive story\"", screen);
            Assert.Contains("#gogameButton \"New game\"", screen);
            // On a fresh data folder, with no checkpoint saved yet, Load checkpoint is shown
            // disabled.
            Assert.Contains("#todoButton \"Load checkpoint\" (disabled)", screen);
            Assert.Contains("#buyButton \"Buy the full story\"", screen);
            Assert.Contains("#changeLanguageButton \"Change language\"", screen);
            Assert.Contains("#aboutButton \"About the game\"", screen);
            Assert.Contains("#btnDiscord [Discord]", screen);
            Assert.Contains("#copyrightLabel \"v1.0,", screen);
        }

        [Fact]
        public void AboutOpensWithItsDetailsFilledInAndCloses()
        {
            var phone = AppHost.Start();

            var screen = phone.Command("tap aboutButton");
            Assert.Contains("== popup AboutPopup ==", screen);
            Assert.Contains("App version: 1.0", screen);
            Assert.Contains("Language: en", screen);
            Assert.Contains("System: Android_API", screen);
            // No brace may remain in the about text, so every placeholder in it has been filled
            // in.
            Assert.DoesNotContain("{", screen);
            Assert.DoesNotContain("== popup", phone.Command("tap closeButton"));
        }

        [Fact]
        public void LinkButtonsSendViewIntentsWithTheirUrls()
        {
            var phone = AppHost.Start();

            // Each link button sends a VIEW intent carrying its own address.
            Assert.Contains("> intent: android.intent.action.VIEW https://www.draravik.example/", phone.Command("tap btnWeb"));
            Assert.Contains("> intent: android.intent.action.VIEW https://discord.draravik.example/", phone.Command("tap btnDiscord"));
            Assert.Contains("> intent: android.intent.action.VIEW https://facebook.draravik.example/", phone.Command("tap btnFacebook"));
            Assert.Contains("> intent: android.intent.action.VIEW https://twitter.draravik.example/", phone.Command("tap btnTwitter"));
        }

        [Fact]
        public void LanguageChangesEveryTextAndHoldsAfterARestart()
        {
            var data = AppHost.NewDataFolder();
            var phone = AppHost.Start(data);

            Assert.Contains("== popup ChangeLanguagePopup ==", phone.Command("tap changeLanguageButton"));
            // Choosing Dansk changes the menu texts at once and closes the popup.
            var screen = phone.Command("tap Dansk");
            Assert.Contains("#gogameButton \"Nyt spil\"", screen);
            Assert.Contains("#aboutButton \"Om spillet\"", screen);
            Assert.DoesNotContain("== popup", screen);

            // A new start on the same data folder still shows Danish, so the choice was saved.
            Assert.Contains("#buyButton \"Køb hele fortællingen\"", AppHost.Start(data).Screen());

            // Switching back to English from a restarted app shows that the choice works in both
            // directions.
            var back = AppHost.Start(data);
            back.Command("tap changeLanguageButton");
            Assert.Contains("#buyButton \"Buy the full story\"", back.Command("tap English"));
        }

        [Fact]
        public void ChangingLanguageWithASaveInTheOldLanguageWarns()
        {
            var data = AppHost.NewDataFolder();
            AppHost.Start(data);
            // An English save file is written between starts, so switching to Danish finds a game
            // in the old language and shows the warning in Danish.
            File.WriteAllText(Path.Combine(AppHost.Documents(data), "current.en.json"), "{}");
            var phone = AppHost.Start(data);

            phone.Command("tap changeLanguageButton");
            var screen = phone.Command("tap Dansk");
            Assert.Contains("== popup GenericPopup ==", screen);
            Assert.Contains("Sproget er skiftet", screen);
        }

        [Fact]
        public void MusicPausesAndResumesWithTheMenu()
        {
            var phone = AppHost.Start();

            // Going home pauses the menu theme, and resuming plays it again.
            Assert.Contains("> media: pause android.resource://", phone.Command("home"));
            Assert.Contains("> media: play android.resource://", phone.Command("resume"));
        }
    }
}
