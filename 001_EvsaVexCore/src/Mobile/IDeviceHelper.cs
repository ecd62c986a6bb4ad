/*
 * Host services the core needs: an HTTP client and connectivity check, asset lookup and reading,
 * data and user folders, display scale, channel, a hook for new content files, and logging.
 */
using System.Net.Http;

namespace EvsaVex.Core.Mobile
{
    public interface IDeviceHelper
    {
        HttpClient GetHttpClient();
        bool HasInternetConnection();
        bool HasAsset(string assetPath);
        System.IO.Stream OpenAsset(string assetPath);

        string DataFolderPath { get; }
        string UserFolderPath { get; }

        int Scale { get; }

        string Channel { get; }
        void NewContentFileHook(string fullPath);
        void LogEvent(string text, System.Collections.Generic.Dictionary<string, string> properties = null);
        void LogException(System.Exception ex, System.Collections.Generic.Dictionary<string, string> properties = null);
    }
}
