/*
 * Downloads and unpacks versioned content packages into the device data folder, choosing for each
 * resource between bundled app assets and an internet content server. Prepare splits each package
 * into four resources: shared scripts, language scripts, shared binaries and language binaries.
 * For each one it reads the installed, bundled and online versions and stores a fetch plan in the
 * shared piece list. EnsureContent(progress) then walks that list, fetching each zip, extracting
 * it and writing the new version into a "<ident>_current_version.txt" file. A missing version file
 * reads as 0.0.0, meaning nothing installed, and Prepare must run first or EnsureContent(progress)
 * finds an empty list and returns true.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.Linq;

namespace EvsaVex.Core.Mobile
{
    public class ContentManager
    {
        /// <summary>
        /// Shared by every version, size and zip request; it comes from the helper and gets a
        /// no-cache request header in the constructor.
        /// </summary>
        HttpClient _httpClient;

        /// <summary>
        /// Base for all content requests; it is read on each access, so setting
        /// DRARAVIK_CONTENT_URL in the environment at run time overrides the default base.
        /// </summary>
        static string RootUrl => Environment.GetEnvironmentVariable("DRARAVIK_CONTENT_URL") ?? "https://content.example/draravik/";
        const string RootUrlSecondary = "https://content-mirror.example/draravik/";
        /// <summary>
        /// Query string appended after the file name in every request URL built below.
        /// </summary>
        const string Token = "?sv=2018-03-28&sr=c&sig=YOUR_SAS_SIGNATURE&st=2019-06-24T08%3A01%3A27Z&se=2519-06-24T13%3A01%3A27Z&sp=rl";

        readonly IDeviceHelper _helper;

        /// <summary>
        /// Fetch plan built by Prepare, with four entries per package in package order; it stays
        /// empty until Prepare runs.
        /// </summary>
        ContentReference[] _contentPieces;
        /// <summary>
        /// Package count from the last Prepare, used to split overall progress evenly between
        /// packages.
        /// </summary>
        string[] _packageIds;

        /// <summary>
        /// Sum of SizeToFetch for internet fetches that replace an already installed version
        /// (installed major above 0).
        /// </summary>
        public long PendingInternetUpdateBytes { get; set; }
        /// <summary>
        /// Sum of SizeToFetch for internet fetches of resources with nothing installed yet
        /// (installed major 0).
        /// </summary>
        public long PendingInternetFetchBytes { get; set; }

        public ContentManager(IDeviceHelper helper)
        {
            _helper = helper;
            _httpClient = helper.GetHttpClient();
            // Asks servers and caches not to answer from cache, so the small _latest.txt and
            // _size.txt files reflect the current online state.
            _httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
            _contentPieces = new ContentReference[] { };
        }

        /// <summary>
        /// Builds the fetch plan without downloading anything. Each package yields four resources,
        /// weighted shared scripts 0.05, language scripts 0.05 (the only mandatory one), shared
        /// binaries 0.8 and language binaries 0.1. The weights add to 1.0 per package and drive
        /// EnsureContent's progress. Returns false when a mandatory resource has no version
        /// installed, bundled or online; otherwise fills the pending byte counters and returns
        /// true.
        /// </summary>
        public async Task<bool> Prepare(string storyName, string language, string channel, string scale, bool allowMajorUpdate, ProgressCallback progress, params string[] packageIds)
        {
            // Ensure data folder
            if (!Directory.Exists(_helper.DataFolderPath))
            {
                Directory.CreateDirectory(_helper.DataFolderPath);
            }

            // Handle package prefix change
            UpgradeCurrentContentVersionFileNames();

            // Build list of content to get/check
            var contentPiecesToGet = packageIds.Select(p => new[]
            {
                new ContentReference(GetScriptResourceIdent(storyName, p, null, channel), false, 0.05),
                new ContentReference(GetScriptResourceIdent(storyName, p, language, channel), true, 0.05),
                new ContentReference(GetBinaryResourceIdent(storyName, p, null, channel, scale), false, 0.8),
                new ContentReference(GetBinaryResourceIdent(storyName, p, language, channel, scale), false, 0.1),
            }).SelectMany(x => x).ToList();

            // Fixed partial progress
            progress.Report(0.01, ProgressType.PreparingContent);

            // Figure out what's local and what's internet
            foreach (var contentRef in contentPiecesToGet)
            {
                // Each lookup yields 0.0.0 when that source has nothing, and
                // DetermineFetchStrategy treats major 0 as absent.
                var currentVersion = GetCurrentContentVersion(contentRef.Ident);
                var latestAppDataVersion = GetAppDataPackageVersion(contentRef.Ident);
                // Resources are checked one at a time, so each makes its own network round trip;
                // without a connection this returns 0.0.0 at once.
                var latestInternetVersion = await GetInternetPackageVersion(contentRef.Ident);

                var fetchStrategy = DetermineFetchStrategy(currentVersion, latestAppDataVersion, latestInternetVersion, allowMajorUpdate);
                contentRef.FetchStrategy = fetchStrategy;
                if (fetchStrategy == FetchStrategy.KeepCurrent || fetchStrategy == FetchStrategy.UpToDate)
                {
                    contentRef.TargetVersion = currentVersion;
                }
                else if (fetchStrategy == FetchStrategy.FetchLocal)
                {
                    contentRef.TargetVersion = latestAppDataVersion;
                }
                else if (fetchStrategy == FetchStrategy.FetchInternet)
                {
                    contentRef.TargetVersion = latestInternetVersion;
                    // The download size is only requested when the plan uses the internet; other
                    // strategies keep SizeToFetch at 0.
                    contentRef.SizeToFetch = await GetInternetPackageSize(contentRef.Ident);
                }
                contentRef.CurrentVersion = currentVersion;
            }

            // Stored before the mandatory check, so after a false result the plan still reflects
            // what was found.
            _packageIds = packageIds;
            _contentPieces = contentPiecesToGet.ToArray();

            // None only arises when nothing is installed and neither source has a version, so this
            // fails Prepare when the language scripts are available nowhere.
            if (contentPiecesToGet.Any(x => x.Mandatory && x.FetchStrategy == FetchStrategy.None))
            {
                return false;
            }

            // Example: a first download of binaries sized 5,000,000 bytes plus an update of
            // installed scripts sized 200,000 bytes gives fetch bytes 5,000,000 and update bytes
            // 200,000.
            PendingInternetFetchBytes = contentPiecesToGet.Where(x => x.CurrentVersion.Major == 0 && x.FetchStrategy == FetchStrategy.FetchInternet).Sum(c => c.SizeToFetch);
            PendingInternetUpdateBytes = contentPiecesToGet.Where(x => x.CurrentVersion.Major > 0 && x.FetchStrategy == FetchStrategy.FetchInternet).Sum(c => c.SizeToFetch);

            return true;
        }

        /// <summary>
        /// Chooses where, if anywhere, a resource's next version comes from. Installed content at
        /// or above both sources is UpToDate, and with nothing installed the bundle wins over the
        /// internet whatever their versions. Otherwise the internet is used only when strictly
        /// newer than the bundle. Example: installed 1.2, bundled 1.3, online 1.5 gives
        /// FetchInternet, while installed 1.2, bundled 1.4, online 1.4 gives FetchLocal.
        /// </summary>
        FetchStrategy DetermineFetchStrategy(Version currentVersion, Version latestAppDataVersion, Version latestInternetVersion, bool allowMajorUpdate)
        {
            FetchStrategy fetchStrategy;
            // Determine: Should keep, update or replace current local data?
            if (currentVersion.Major > 0 && currentVersion >= latestAppDataVersion && currentVersion >= latestInternetVersion)
            {
                fetchStrategy = FetchStrategy.UpToDate;
            }
            else if (currentVersion.Major == 0)
            {
                // Need anything we can find..
                if (latestAppDataVersion.Major > 0)
                {
                    fetchStrategy = FetchStrategy.FetchLocal;
                }
                else if (latestInternetVersion.Major > 0)
                {
                    fetchStrategy = FetchStrategy.FetchInternet;
                }
                else
                {
                    fetchStrategy = FetchStrategy.None;
                }
            }
            else if (latestInternetVersion > latestAppDataVersion)
            {
                fetchStrategy = FetchStrategy.FetchInternet;
            }
            else if (latestAppDataVersion.Major > 0)
            {
                // Update from app data
                fetchStrategy = FetchStrategy.FetchLocal;
            }
            else
            {
                // Nothing to change to
                fetchStrategy = FetchStrategy.KeepCurrent;
            }

            // Version the chosen strategy would install, compared below against the installed
            // major.
            var fetchedVersion = fetchStrategy == FetchStrategy.UpToDate ? currentVersion
                : fetchStrategy == FetchStrategy.FetchLocal ? latestAppDataVersion
                : latestInternetVersion;
            // Blocks major upgrades of installed content unless allowed; first installs are never
            // blocked. Example: installed 1.4, online 2.0 and allowMajorUpdate false turn
            // FetchInternet into KeepCurrent, so Prepare targets 1.4.
            if (fetchedVersion.Major > currentVersion.Major && currentVersion.Major > 0 && !allowMajorUpdate)
            {
                // If major version change and no update allowed: Keep what we got
                fetchStrategy = FetchStrategy.KeepCurrent;
            }

            return fetchStrategy;
        }

        /// <summary>
        /// Runs the plan from the last Prepare in order, reporting one overall progress value from
        /// 0 to 1. A failed optional piece is skipped and still counts as done for progress. The
        /// first failed mandatory piece stops the run with false, leaving later pieces untouched.
        /// </summary>
        public async Task<bool> EnsureContent(ProgressCallback progress)
        {
            // Get what we must and what we can, fail if what we must is not possible
            double totalProgress = 0.0;
            // Label sent with each report, shared across all pieces. Whichever download kind
            // appears first switches it to updating or to downloading extra content, and it then
            // stays that way for the rest of the run.
            var progressType = ProgressType.PreparingContent;
            foreach (var contentPiece in _contentPieces)
            {
                double lastProgress = 0.0;
                bool contentOk = await EnsureContent(contentPiece, new VerboseProgressCallback((percent, id, type) =>
                {
                    if (type == VerboseProgressType.FetchingUpdateInternet && progressType == ProgressType.PreparingContent)
                    {
                        progressType = ProgressType.UpdatingContent;
                    }
                    if (type == VerboseProgressType.FetchingInternet && progressType != ProgressType.UpdatingContent)
                    {
                        progressType = ProgressType.DownloadingExtraContent;
                    }
                    // Scales the piece's 0-1 progress by its weight and the package count.
                    // Example: with two packages, shared binaries at 0.5 add 0.5 * 0.8 / 2 = 0.2
                    // to the progress already finished.
                    var pieceProgress = percent * contentPiece.ProgressScale / _packageIds.Length;
                    // Only increases are reported, so the value never goes backwards, even when a
                    // retried piece restarts from 0.01.
                    if (pieceProgress > lastProgress)
                    {
                        lastProgress = pieceProgress;
                        progress.Report(totalProgress + pieceProgress, progressType);
                    }

                }));

                if (!contentOk && contentPiece.Mandatory)
                {
                    return false;
                }

                // Adds the piece's full share whether it succeeded, failed optionally or had
                // nothing to do, so the total reaches 1.0 after the last piece.
                totalProgress += contentPiece.ProgressScale / _packageIds.Length;
            }
            return true;
        }

        // Convenience: Prepare & Ensure
        public async Task<bool> EnsureContent(string storyName, string language, string channel, string scale, bool allowMajorUpdate, ProgressCallback progress, params string[] packageIds)
        {
            // Returns false straight away when Prepare finds a mandatory resource unavailable;
            // nothing is downloaded in that case.
            var c = await Prepare(storyName, language, channel, scale, allowMajorUpdate, progress, packageIds);
            if (!c)
            {
                return c;
            }

            return await EnsureContent(progress);
        }

        // API: Ensure specific content
        private async Task<bool> EnsureContent(ContentReference contentRef, VerboseProgressCallback progress, bool allowRecoveryAttempt = true)
        {
            // Retrieve from local app data
            progress.Report(0.01, contentRef.Ident, VerboseProgressType.CheckingForUpdatedContent);
            // Fetches and installs one resource according to its plan, reporting 0.01 at the
            // start, up to 0.7 while fetching and 0.7 to 1.0 while unzipping. UpToDate,
            // KeepCurrent and None leave the stream null and return true without touching any
            // file.
            Stream zipStream = null;
            if (contentRef.FetchStrategy == FetchStrategy.FetchLocal)
            {
                progress.Report(0.01, contentRef.Ident, VerboseProgressType.FetchingLocal);
                // Opens the bundled zip for the target major and minor; for example, version 1.3
                // reads "<ident>_1-3.zip".
                zipStream = RetrieveContentFromLocal(contentRef.Ident, contentRef.TargetVersion.Major, contentRef.TargetVersion.Minor);
                progress.Report(0.7, contentRef.Ident, VerboseProgressType.FetchingLocal);
            }
            // Retrieve from internet
            else if (contentRef.FetchStrategy == FetchStrategy.FetchInternet)
            {
                progress.Report(0.01, contentRef.Ident, contentRef.CurrentVersion.Major == 0 ? VerboseProgressType.FetchingInternet : VerboseProgressType.FetchingUpdateInternet);
                zipStream = await RetrieveContentFromInternet(contentRef.Ident, contentRef.TargetVersion.Major, contentRef.TargetVersion.Minor, fetchProgress =>
                {
                    // Download percent 0-100 maps into the 0-0.7 band, so 50 percent reports 0.35.
                    progress.Report(0.7 * fetchProgress / 100.0, contentRef.Ident, contentRef.CurrentVersion.Major == 0 ? VerboseProgressType.FetchingInternet : VerboseProgressType.FetchingUpdateInternet);
                });

                // All download attempts failed or there is no connection; the installed version
                // stays recorded as it was.
                if (zipStream == null)
                {
                    return false;
                }
            }

            // Unzip
            if (zipStream != null)
            {
                // The version file is written only after every entry has been extracted. An
                // interrupted or failed unzip therefore leaves the old version recorded, and the
                // resource is fetched again next time.
                try
                {
                    await UnZip(zipStream, unzipProgress =>
                    {
                        progress.Report(0.7 + (0.3 * (unzipProgress / 100.0)), contentRef.Ident, VerboseProgressType.Unzipping);
                    });
                }
                catch
                {
                    _helper.LogEvent("ZipFileCorruptWarning");
                    // Reset current content version to make sure
                    ResetCurrentContentVersion(contentRef.Ident);
                    // Deleting the version file marks the resource as not installed, then the same
                    // plan is fetched and unpacked once more. A second failure returns false
                    // without another retry. Zip entries that resolve outside the data folder also
                    // land here.
                    return allowRecoveryAttempt && await EnsureContent(contentRef, progress, allowRecoveryAttempt: false);
                }

                if (contentRef.FetchStrategy == FetchStrategy.FetchInternet)
                {
                    // The downloaded file is removed once UnZip has disposed its stream; bundled
                    // assets are left alone.
                    File.Delete(Path.Combine(_helper.DataFolderPath, "dl_content.zip"));
                }

                // Persist new content version
                SetContentVersion(contentRef.Ident, contentRef.TargetVersion);
            }

            return true;
        }


        /// <summary>
        /// Builds a readable summary of installed versions for the four resources of each package,
        /// in Prepare's order. Example: package "main" with only shared scripts 1.2 installed gives
        /// "main:1.2-0-0-0", and packages are joined by ", ".
        /// </summary>
        public string GetCurrentContentVersions(string storyName, string language, string channel, string scale, params string[] packageIds)
        {
            var parts = new List<string>();

            var d = delegate (Version v)
            {
                // Major 0 means not installed and prints as "0"; otherwise only major and minor
                // are shown.
                return v.Major == 0 ? "0" : $"{v.Major}.{v.Minor}";
            };

            foreach (var packageId in packageIds)
            {
                var p = new List<string>();
                var v = GetCurrentContentVersion(GetScriptResourceIdent(storyName, packageId, null, channel)); p.Add(d(v));
                v = GetCurrentContentVersion(GetScriptResourceIdent( storyName, packageId, language, channel)); p.Add(d(v));
                v = GetCurrentContentVersion(GetBinaryResourceIdent( storyName, packageId, null, channel, scale)); p.Add(d(v));
                v = GetCurrentContentVersion(GetBinaryResourceIdent( storyName, packageId, language, channel, scale)); p.Add(d(v));

                parts.Add(packageId + ":" + string.Join("-", p));
            }

            return string.Join(", ", parts);
        }

        /// <summary>
        /// Deletes the version files of all four resources per package, so the next Prepare treats
        /// them as not installed; extracted content files stay in place.
        /// </summary>
        public void ResetCurrentContentVersions(string storyName, string language, string channel, string scale, params string[] packageIds)
        {
            foreach (var packageId in packageIds)
            {
                ResetCurrentContentVersion(GetScriptResourceIdent( storyName, packageId, null, channel));
                ResetCurrentContentVersion(GetScriptResourceIdent( storyName, packageId, language, channel));
                ResetCurrentContentVersion(GetBinaryResourceIdent( storyName, packageId, null, channel, scale));
                ResetCurrentContentVersion(GetBinaryResourceIdent( storyName, packageId, language, channel, scale));
            }
        }

        /// <summary>
        /// Renames version files from the "draravik_" prefix to "draravik-1_", and Prepare calls it
        /// first so old files are found under current idents. Renamed files no longer match the
        /// search pattern, so repeated calls change nothing more.
        /// </summary>
        public void UpgradeCurrentContentVersionFileNames()
        {
            if (Directory.Exists(_helper.DataFolderPath))
            {
                var versionFilePaths = Directory.GetFiles(_helper.DataFolderPath, "draravik_*_current_version.txt");
                foreach (var versionFilePath in versionFilePaths)
                {
                    // Substring(9) drops the 9-character "draravik_" prefix, so
                    // "draravik_x_current_version.txt" becomes "draravik-1_x_current_version.txt".
                    var newPath = Path.Combine(Path.GetDirectoryName(versionFilePath), "draravik-1_" + Path.GetFileName(versionFilePath).Substring(9));
                    File.Move(versionFilePath, newPath);
                }
            }
        }

        // Versions

        public Version GetCurrentContentVersion(string ident)
        {
            // The file holds text written by SetContentVersion, such as "1.3"; a missing file
            // reads as 0.0.0.
            var fileName = ident + "_current_version.txt";
            var path = Path.Combine(_helper.DataFolderPath, fileName);
            if (File.Exists(path))
            {
                // Text that is not a valid version makes the Version constructor throw, and the
                // exception reaches Prepare's caller.
                return new Version(File.ReadAllText(path));
            }
            else
            {
                return new Version(0, 0, 0);
            }
        }

        public void ResetCurrentContentVersion(string ident)
        {
            var fileName = ident + "_current_version.txt";
            var path = Path.Combine(_helper.DataFolderPath, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Reads the version of the zip bundled as an app asset from "&lt;ident&gt;_latest.txt", or
        /// 0.0.0 when that asset is absent.
        /// </summary>
        Version GetAppDataPackageVersion(string ident)
        {
            var path = ident + "_latest.txt";
            if (_helper.HasAsset(path))
            {
                using (var sr = new StreamReader(_helper.OpenAsset(path)))
                {
                    return new Version(sr.ReadToEnd());
                }
            }
            else
            {
                return new Version(0, 0, 0);
            }
        }

        /// <summary>
        /// Reads "&lt;ident&gt;_latest.txt" from the content server. No connection, a 404 or two
        /// failed attempts all give 0.0.0, so an unreachable server looks the same as one without
        /// that resource.
        /// </summary>
        async Task<Version> GetInternetPackageVersion(string ident)
        {
            if (!_helper.HasInternetConnection())
            {
                return new Version(0, 0, 0);
            }

            var retries = 0;
            Version resultVersion = null;
            while (resultVersion == null)
            {
                try
                {
                    var v = await _httpClient.GetStringAsync(RootUrl + ident + "_latest.txt" + Token);
                    resultVersion = new Version(v);
                }
                catch (Exception ex)
                {
                    // A missing file is detected from the exception text and ends the loop at once
                    // with 0.0.0, without counting as a retry.
                    if (ex.Message.Contains("404"))
                    {
                        resultVersion = new Version(0, 0, 0);
                        continue;
                    }
                    // Only the first failure is logged, and the second sets 0.0.0 and ends the
                    // loop, so there are at most two attempts. Unparsable version text counts as a
                    // failure too.
                    if (retries == 0)
                    {
                        _helper.LogEvent("ContentVersionFetchWarning");
                    }
                    retries++;
                    if (retries > 1)
                    {
                        resultVersion = new Version(0, 0, 0);
                    }
                }
            }

            return resultVersion;
        }

        /// <summary>
        /// Reads the download size in bytes from "&lt;ident&gt;_size.txt" under the same rules as
        /// the version lookup: no connection, a 404 or two failures give 0.
        /// </summary>
        async Task<long> GetInternetPackageSize(string ident)
        {
            if (!_helper.HasInternetConnection())
            {
                return 0;
            }

            var retries = 0;
            // -1 marks a size not known yet and keeps the loop running.
            long size = -1;
            while (size == -1)
            {
                try
                {
                    var v = await _httpClient.GetStringAsync(RootUrl + ident + "_size.txt" + Token);
                    size = long.Parse(v);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("404"))
                    {
                        size = 0;
                        continue;
                    }
                    if (retries == 0)
                    {
                        _helper.LogEvent("ContentSizeFetchWarning");
                    }

                    retries++;
                    if (retries > 1)
                    {
                        size = 0;
                    }
                }
            }

            return size;
        }

        /// <summary>
        /// Records the installed version; Version.ToString keeps only the parsed components, so
        /// "1.3" is written back as "1.3".
        /// </summary>
        void SetContentVersion(string ident, Version version)
        {
            var fileName = ident + "_current_version.txt";
            var path = Path.Combine(_helper.DataFolderPath, fileName);
            File.WriteAllText(path, version.ToString());
        }

        // Local or internet

        Stream RetrieveContentFromLocal(string ident, int ver, int rev)
        {
            // Get from app data
            var fileName = ident + "_" + ver + "-" + rev + ".zip";
            return _helper.OpenAsset(fileName);
        }

        /// <summary>
        /// Downloads "&lt;ident&gt;_&lt;ver&gt;-&lt;rev&gt;.zip" to dl_content.zip in the data
        /// folder and returns a read stream over that file, which the caller owns and must dispose.
        /// Up to three attempts are made, 200 ms apart. Returns null when all attempts fail or
        /// there is no connection.
        /// </summary>
        async Task<Stream> RetrieveContentFromInternet(string ident, int ver, int rev, Action<int> progress)
        {
            if (!_helper.HasInternetConnection())
            {
                return null;
            }

            var retries = 0;
            while (retries < 3)
            {
                try
                {
                    progress?.Invoke(1);
                    long receivedBytes = 0;
                    long totalBytes = 0;
                    // One fixed file name is reused, so downloads must not run concurrently for
                    // the same data folder; leftovers from an earlier attempt are deleted first.
                    var zipPath = Path.Combine(_helper.DataFolderPath, "dl_content.zip");
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                    var url = RootUrl + ident + "_" + ver + "-" + rev + ".zip" + Token;
                    // ResponseHeadersRead returns once headers arrive, so the body is streamed to
                    // disk in 8 KB chunks instead of being buffered in memory.
                    using (var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // Any status other than 200 is thrown so it goes through the retry path
                        // below.
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            throw new Exception($"Content fetch non-200: {response.StatusCode} - {response.ReasonPhrase}");
                        }
                        // Without a Content-Length header the total stays 0, and progress stays at
                        // 1 until the download ends.
                        totalBytes = response.Content.Headers.ContentLength ?? 0;
                        using (var fs = new FileStream(zipPath, FileMode.Create))
                        {
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {

                                // Copy
                                var totalRead = 0L;
                                var bufferSize = 8192;
                                var buffer = new byte[bufferSize];
                                int resSoFar = 0;
                                while (true)
                                {
                                    var read = await stream.ReadAsync(buffer, 0, buffer.Length);

                                    if (read == 0)
                                    {
                                        await Task.Yield(); // Allow for snappy cancellation
                                        break;
                                    }

                                    fs.Write(buffer, 0, read);
                                    totalRead += read;
                                    receivedBytes = totalRead;

                                    // Report progress
                                    if (progress != null)
                                    {
                                        int res = 1;
                                        if (totalBytes > 0)
                                        {
                                            // Percent of bytes received, rounded; for example,
                                            // 4,096 of 10,000 bytes gives 41, and only higher
                                            // values than before are reported.
                                            res = (int)Math.Round(((decimal)receivedBytes / totalBytes * 100));
                                        }
                                        if (res > resSoFar)
                                        {
                                            progress?.Invoke(res);
                                            resSoFar = res;
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // Success
                    return File.OpenRead(zipPath);
                }
                catch (Exception ex)
                {
                    // The first failure logs a warning, and the third logs the exception and skips
                    // the delay because the loop then ends.
                    if (retries < 1)
                    {
                        _helper.LogEvent("ContentFetchWarning");
                    }
                    if (retries == 2)
                    {
                        // Final fail: Log error
                        _helper.LogException(ex, new Dictionary<string, string> { { "note", "Content fetch gave up retrying, last error attached." } });
                    }
                    else
                    {
                        await Task.Delay(200);
                    }
                }
                retries++;
            }

            return null;
        }

        /// <summary>
        /// Extracts every entry of the zip into the data folder, overwriting existing files, and
        /// disposes the stream when done. Progress is the share of entries processed, not of bytes.
        /// A zip with no entries extracts nothing and reports no progress.
        /// </summary>
        async Task UnZip(Stream zipStream, Action<int> progress)
        {
            using (zipStream)
            using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                int totalEntries = zip.Entries.Count;
                int unzippedEntries = 0;
                var dataFolder = _helper.DataFolderPath;
                // The base gets a trailing separator so the prefix test below cannot accept a
                // sibling folder such as "data2" when the base is "data".
                var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(dataFolder) ? "." : dataFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                foreach (var entry in zip.Entries)
                {
                    // Backslashes in entry names become the platform separator, so entries stored
                    // with them still extract into folders.
                    var fullPath = Path.Combine(_helper.DataFolderPath, entry.FullName.Replace('\\', Path.DirectorySeparatorChar));
                    // Rejects entries whose resolved path leaves the data folder, such as
                    // "../x.txt"; the exception makes EnsureContent treat the zip as corrupt.
                    if (!Path.GetFullPath(fullPath).StartsWith(baseFolder, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException($"Zip entry '{entry.FullName}' resolves outside the data folder.");
                    }
                    var fullPathFolder = Path.GetDirectoryName(fullPath);

                    if (!Directory.Exists(fullPathFolder))
                    {
                        Directory.CreateDirectory(fullPathFolder);
                    }

                    // Unzip; a folder entry only needs its folder
                    if (entry.Name.Length > 0)
                    {
                        await Task.Run(() => entry.ExtractToFile(fullPath, true));
                        // Lets the device helper act on each newly written file.
                        _helper.NewContentFileHook(fullPath);
                    }
                    unzippedEntries++;
                    // Example: 3 of 8 entries gives 37.5, which rounds to 38.
                    progress?.Invoke((int)Math.Round(((decimal)unzippedEntries / totalEntries * 100)));
                }
            }
        }


        // Build ident
        public static string GetScriptResourceIdent(string name, string packageName, string language, string channel)
        {
            // Script idents never carry a scale, so without a language they look like
            // "tale_main_scripts_live".
            return GetIdent(name, language, channel, null, packageName + "_scripts");
        }

        public static string GetBinaryResourceIdent(string name, string packageName, string language, string channel, string scale)
        {
            return GetIdent(name, language, channel, scale, packageName + "_binaries");
        }

        /// <summary>
        /// Joins story, package id, optional language, optional scale and channel with underscores,
        /// leaving out null or empty parts together with their separator. Example: ("tale", "en",
        /// "live", "2", "main_binaries") gives "tale_main_binaries_en_2_live".
        /// </summary>
        public static string GetIdent(string storyName, string language, string channel, string scale, string packageId)
        {
            return storyName
                + "_" + packageId
                + (string.IsNullOrEmpty(language) ? "" : ("_" + language))
                + (string.IsNullOrEmpty(scale) ? "" : ("_" + scale))
                + "_" + channel
                ;
        }

        /// <summary>
        /// One resource in the fetch plan. Its ident, mandatory flag and weight come from Prepare's
        /// list, and the remaining properties are filled in by Prepare's version checks.
        /// </summary>
        private class ContentReference
        {
            public string Ident { get; set; }
            public bool Mandatory { get; set; }
            public double ProgressScale { get; set; } // relative = of what is being prepared concurrently
            public FetchStrategy FetchStrategy { get; set; }
            public Version CurrentVersion { get; set; }
            public Version TargetVersion { get; set; }

            /// <summary>
            /// Bytes to download, read from "&lt;ident&gt;_size.txt"; it stays 0 unless the
            /// strategy is FetchInternet.
            /// </summary>
            public long SizeToFetch {get;set;}

            public ContentReference(string ident, bool mandatory, double progressScale)
            {
                Ident = ident;
                Mandatory = mandatory;
                ProgressScale = progressScale;
            }
        }

        /// <summary>
        /// None means nothing is installed and nothing is available. UpToDate and KeepCurrent leave
        /// installed files as they are. FetchLocal and FetchInternet install TargetVersion from the
        /// bundle or the server.
        /// </summary>
        private enum FetchStrategy
        {
            None,
            UpToDate,
            FetchLocal,
            FetchInternet,
            KeepCurrent,
        }
    }
}
