using System;
using System.IO;
using Android.Host;
using AndroidHost;
using Xunit;

// One phone at a time: the platform stand-in is one device per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraravikAndroidApp.Tests
{
    /// <summary>
    /// Starts the app on the host with its own storage, as a person would.
    /// </summary>
    public static class AppHost
    {
        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "draravik-" + Guid.NewGuid().ToString("N"));

        public static Phone Start(string data = null, string language = "en")
        {
            Device.Language = language;
            Device.TouchExploration = false;
            var phone = new Phone(data ?? NewDataFolder());
            phone.Start(typeof(Draravik.AndroidApp.MainActivity).Assembly);
            return phone;
        }

        public static string Documents(string data) => Path.Combine(data, "Documents");

        /// <summary>
        /// The content server stand-in with the packages it is built with, or the given folder; the
        /// phone is online while it runs.
        /// </summary>
        public static IDisposable Serve(string folder = null)
        {
            var server = ContentServer.ContentServer.Start(folder ?? ContentServer.ContentServer.BuiltPackages);
            Environment.SetEnvironmentVariable("DRARAVIK_CONTENT_URL", server.Url);
            return new Served(server);
        }

        /// <summary>
        /// Runs the command, then waits until the screen shows the expected text; returns all that
        /// was shown.
        /// </summary>
        public static string Until(this Phone phone, string command, string expected, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            var result = phone.Command(command);
            var seen = result;
            // A tap on something not on screen yet, or not listening yet, is tried again.
            while ((result.StartsWith("nothing to tap") || result.Contains("does not react to a tap")) && DateTime.UtcNow < end)
            {
                seen += Environment.NewLine + phone.Command("wait 200");
                result = phone.Command(command);
                seen += Environment.NewLine + result;
            }

            while (!seen.Contains(expected) && DateTime.UtcNow < end)
                seen += Environment.NewLine + phone.Command("wait 200");
            Assert.Contains(expected, seen);
            return seen;
        }

        /// <summary>
        /// A new game of the bundled story, played up to its first choices.
        /// </summary>
        public static Phone StartGame(string data = null, bool talkback = false)
        {
            var phone = Start(data);
            Device.TouchExploration = talkback;
            phone.Until("tap gogameButton", "TextView \"An X marks the pass.\"\n    PauseBox \"...\"");
            phone.Until("tap ...", "ChoiceButton \"Look around\"");
            return phone;
        }

        private class Served : IDisposable
        {
            private readonly ContentServer.ContentServer _server;

            public Served(ContentServer.ContentServer server)
            {
                _server = server;
            }

            public void Dispose()
            {
                _server.Dispose();
                Environment.SetEnvironmentVariable("DRARAVIK_CONTENT_URL", null);
            }
        }
    }
}
