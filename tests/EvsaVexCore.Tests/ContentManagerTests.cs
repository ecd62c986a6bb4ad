/*
 * Exercises ContentManager with package zips placed in an assets folder, read through the Helper's
 * asset methods, and in a server folder served by ContentServer. The server's address reaches the
 * manager through the DRARAVIK_CONTENT_URL environment variable. Each test instance gets its own
 * temp root with assets, server and data folders. The constructor starts the server and sets the
 * variable, and Dispose clears the variable and stops the server. Tests in the content server
 * collection do not run in parallel with each other, since they share that process-wide variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using EvsaVex.Core.Mobile;
using Xunit;

namespace EvsaVexCore.Tests
{
    /// <summary>
    /// Content packages from the app's bundle and from the content server stand-in.
    /// </summary>
    [Collection("content server")]
    public class ContentManagerTests : IDisposable
    {
        /// <summary>
        /// Must match the identifier the manager forms from Ensure's arguments, because the package
        /// zips and the latest-version file are named from it.
        /// </summary>
        private const string Ident = "tale_base_scripts_en_dev";
        /// <summary>
        /// A new GUID for each test instance keeps the instances' files apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "evsavex-content-" + Guid.NewGuid().ToString("N"));
        private readonly Helper _helper;
        private readonly ContentServer.ContentServer _server;

        public ContentManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "assets"));
            Directory.CreateDirectory(Path.Combine(_root, "server"));
            _helper = new Helper(_root);
            _server = ContentServer.ContentServer.Start(Path.Combine(_root, "server"));
            Environment.SetEnvironmentVariable("DRARAVIK_CONTENT_URL", _server.Url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DRARAVIK_CONTENT_URL", null);
            _server.Dispose();
        }

        /// <summary>
        /// Writes a zip named from the identifier and the version's major and minor parts, then the
        /// latest-version file beside it. For "1.1" that gives a file ending _1-1.zip and a latest
        /// file holding 1.1. An entry name ending in a slash is written with empty text, which zip
        /// readers treat as a folder.
        /// </summary>
        private void Package(string folder, string version, params (string name, string text)[] entries)
        {
            var v = new Version(version);
            using (var zip = ZipFile.Open(Path.Combine(_root, folder, $"{Ident}_{v.Major}-{v.Minor}.zip"), ZipArchiveMode.Create))
            {
                foreach (var (name, text) in entries)
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                        w.Write(text);
            }
            File.WriteAllText(Path.Combine(_root, folder, Ident + "_latest.txt"), version);
        }

        /// <summary>
        /// Runs one full content check for the base package at 2x, passing a progress callback that
        /// ignores every update.
        /// </summary>
        private Task<bool> Ensure() => new ContentManager(_helper).EnsureContent("tale", "en", "dev", "2x", true, new ProgressCallback((p, t) => { }), "base");

        [Fact]
        public async Task BundledPackageIsUnpackedAndItsVersionKept()
        {
            Package("assets", "1.0", ("story.json", "bundled"), ("camp/", ""), ("camp/scene-camp.json", "camp"));

            Assert.True(await Ensure());
            Assert.Equal("bundled", File.ReadAllText(Path.Combine(_helper.DataFolderPath, "story.json")));
            Assert.Equal("camp", File.ReadAllText(Path.Combine(_helper.DataFolderPath, "camp", "scene-camp.json")));
            var manager = new ContentManager(_helper);
            // After unpacking, the bundled 1.0 sits in the second slot of the base version string.
            // A reset zeroes that slot.
            Assert.Equal("base:0-1.0-0-0", manager.GetCurrentContentVersions("tale", "en", "dev", "2x", "base"));
            manager.ResetCurrentContentVersions("tale", "en", "dev", "2x", "base");
            Assert.Equal("base:0-0-0-0", manager.GetCurrentContentVersions("tale", "en", "dev", "2x", "base"));
        }

        [Fact]
        public async Task NewerServerVersionReplacesTheBundledOne()
        {
            Package("assets", "1.0", ("story.json", "bundled"));
            Assert.True(await Ensure());
            // The server's 1.1 is published only after the bundle is installed, so the second
            // Ensure must replace story.json with the update.
            Package("server", "1.1", ("story.json", "updated"));

            Assert.True(await Ensure());
            Assert.Equal("updated", File.ReadAllText(Path.Combine(_helper.DataFolderPath, "story.json")));
            Assert.Equal(new Version(1, 1), new ContentManager(_helper).GetCurrentContentVersion(Ident));
        }

        [Fact]
        public async Task MissingEverywhereMeansNoContent()
        {
            // With no package in the assets or on the server, the check fails and writes no
            // current-version file.
            Assert.False(await Ensure());
            Assert.False(File.Exists(Path.Combine(_helper.DataFolderPath, Ident + "_current_version.txt")));
        }

        [Fact]
        public async Task ConnectionLostAfterPreparingMeansNoContent()
        {
            Package("server", "1.0", ("story.json", "served"));
            var manager = new ContentManager(_helper);
            var progress = new ProgressCallback((p, t) => { });
            // Prepare reaches the server while online. Going offline afterwards makes the later
            // EnsureContent fail, so that step still needs the connection.
            Assert.True(await manager.Prepare("tale", "en", "dev", "2x", true, progress, "base"));

            _helper.Online = false;
            Assert.False(await manager.EnsureContent(progress));
        }

        [Fact]
        public async Task CorruptPackageIsTriedTwiceThenRefused()
        {
            // A file with a package's zip name but no zip content, listed as latest 1.0.
            File.WriteAllText(Path.Combine(_root, "assets", Ident + "_1-0.zip"), "not a zip");
            File.WriteAllText(Path.Combine(_root, "assets", Ident + "_latest.txt"), "1.0");

            Assert.False(await Ensure());
            // The corrupt-zip warning is logged exactly twice, once for each attempt.
            Assert.Equal(2, _helper.Events.FindAll(e => e == "ZipFileCorruptWarning").Count);
        }

        [Fact]
        public async Task EntryLeadingOutsideTheDataFolderIsRefused()
        {
            // The entry's relative path climbs out of the data folder. The package is refused, and
            // nothing lands in the temp root above the data folder.
            Package("assets", "1.0", ("../escaped.txt", "outside"));

            Assert.False(await Ensure());
            Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
        }

        /// <summary>
        /// Device helper for these tests. Its folders sit under the temp root, and assets are read
        /// from the assets folder. It has a switchable online flag, and it keeps every logged event
        /// text or exception message in Events for assertions.
        /// </summary>
        private class Helper : IDeviceHelper
        {
            private readonly string _root;

            public Helper(string root)
            {
                _root = root;
                Directory.CreateDirectory(DataFolderPath);
            }

            public List<string> Events { get; } = new List<string>();
            public string DataFolderPath => Path.Combine(_root, "data");
            public string UserFolderPath => Path.Combine(_root, "user");
            /// <summary>
            /// Scale 2 agrees with the 2x that Ensure passes.
            /// </summary>
            public int Scale => 2;
            public string Channel => "dev";
            public HttpClient GetHttpClient() => new HttpClient();
            public bool Online { get; set; } = true;
            public bool HasInternetConnection() => Online;
            public bool HasAsset(string assetPath) => File.Exists(Path.Combine(_root, "assets", assetPath));
            public Stream OpenAsset(string assetPath) => File.OpenRead(Path.Combine(_root, "assets", assetPath));
            public void NewContentFileHook(string fullPath) { }
            public void LogEvent(string text, Dictionary<string, string> properties = null) => Events.Add(text);
            public void LogException(Exception ex, Dictionary<string, string> properties = null) => Events.Add(ex.Message);
        }
    }
}
