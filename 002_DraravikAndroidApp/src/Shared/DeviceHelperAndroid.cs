/*
 * Android implementation of the core library's IDeviceHelper, giving the shared content code
 * folder paths, bundled asset lookup, an HTTP client, a connectivity check, language and culture
 * handling, version strings and logging. The fixed Scale of 2 and channel "prod" end up in content
 * requests, both here and in ContentFetchManager. GetContentVersion builds a ContentManager around
 * this same helper, so that core class reads back through these members while it works.
 */
using Android.App;
using Android.Content;
using Android.Net;
using EvsaVex.Core.Mobile;
using Java.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xamarin.Android.Net;

namespace Draravik.AndroidApp.Shared
{
    public class DeviceHelperAndroid : IDeviceHelper
    {
        public string DataFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public string UserFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// Turned into the "2x" scale string that content requests use.
        /// </summary>
        public int Scale => 2;
        public string Channel => "prod";

        public bool HasAsset(string assetPath)
        {
            // Only the root of the assets folder is listed, so a path inside a subfolder never
            // matches. The comparison ignores case.
            string[] array = Application.Context.Assets.List("");
            return array.Contains(assetPath, StringComparer.InvariantCultureIgnoreCase);
        }

        public Stream OpenAsset(string assetPath)
        {
            return Application.Context.Assets.Open(assetPath);
        }

        public HttpClient GetHttpClient()
        {
            // Each call returns a new client on Android's native network handler, and the caller
            // owns its disposal.
            return new HttpClient(new AndroidClientHandler());
        }

        public bool HasInternetConnection()
        {
            var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService);

            // From API level 29 the active network's capabilities are read. A cellular, Wi-Fi,
            // Bluetooth or Ethernet transport counts as online. No active network, or any other
            // transport, gives false.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Q)
            {
                var activeConnection = connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork);
                if (activeConnection != null)
                {
                    if (activeConnection.HasTransport(TransportType.Cellular))
                        return true;
                    else if (activeConnection.HasTransport(TransportType.Wifi))
                        return true;
                    else if (activeConnection.HasTransport(TransportType.Bluetooth))
                        return true;
                    else if (activeConnection.HasTransport(TransportType.Ethernet))
                        return true;
                }

                return false;
            }
            else
            {
                // Older API levels use the active NetworkInfo; an exception while reading it is
                // treated as offline.
                try
                {
                    var activeConnection = connectivityManager.ActiveNetworkInfo;
                    if (activeConnection != null && activeConnection.IsConnected)
                        return true;
                }
                catch
                {
                    return false;
                }

                return false;
            }
        }

        public string GetDeviceLanguage()
        {
            // Only the first two letters of the locale language are kept, and anything other than
            // "en" or "da" falls back to English, so "de" gives "en".
            var lang = Locale.Default.Language.Substring(0, 2).ToLowerInvariant();

            if (lang != "en" && lang != "da")
            {
                lang = "en";
            }

            return lang;
        }

        public void SetLanguage(string lang)
        {
            // Only "da" and "en" are accepted, the two values GetDeviceLanguage can return; any
            // other input throws.
            if (lang == "da")
            {
                lang = "da-DK";
            }
            else if (lang == "en")
            {
                lang = "en-US";
            }
            else
            {
                throw new Exception($"Language {lang} not supported.");
            }

            var culture = new CultureInfo(lang);
            // The culture is set for the current thread and as the default for new threads, so
            // later thread-pool work also formats with it.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        public string GetOsVersion()
        {
            // Spaces in the device model become underscores, so the model stays one token in the
            // string.
            return $"Android_API{Android.OS.Build.VERSION.SdkInt}-{Android.OS.Build.Model.Replace(" ", "_")}";
        }

        public string GetAppVersion()
        {
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        }

        public string GetContentVersion(string language)
        {
            // Versions are read for both the base and the full package, whichever of them were
            // actually downloaded.
            var cm = new ContentManager(this);
            return cm.GetCurrentContentVersions(Constants.StoryName, language, Channel, $"{Scale}x", new[]
            {
                Constants.BasePackageKey,
                Constants.FullPackageKey
            });
        }

        /// <summary>
        /// Nothing is done when a new content file arrives.
        /// </summary>
        public void NewContentFileHook(string fullPath)
        {
            // n/a
        }

        public void LogEvent(string text, Dictionary<string, string> properties = null)
        {
            // Events and errors are forwarded to App Center Analytics and Crashes with their
            // optional properties.
            Analytics.TrackEvent(text, properties);
        }

        public void LogException(Exception ex, Dictionary<string, string> properties = null)
        {
            Crashes.TrackError(ex, properties);
        }
    }
}
