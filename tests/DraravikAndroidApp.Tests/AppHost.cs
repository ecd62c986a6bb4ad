using System;
using System.IO;
using Android.Host;
using AndroidHost;
using Xunit;

// One phone at a time: the platform stand-in is one device per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraravikAndroidApp.Tests
{
    /// <summary>Starts the app on the host with its own storage, as a person would.</summary>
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

        /// <summary>The content server stand-in with the packages it is built with, or the given folder.</summary>
        public static ContentServer.ContentServer Serve(string folder = null)
        {
            var server = ContentServer.ContentServer.Start(folder ?? ContentServer.ContentServer.BuiltPackages);
            System.Environment.SetEnvironmentVariable("DRARAVIK_CONTENT_URL", server.Url);
            return server;
        }
    }
}
