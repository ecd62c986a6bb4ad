/*
 * Implements IDeviceHelper on plain folders for use outside a device, where data, bundled assets
 * and user data each come from a constructor argument or a folder under the current directory.
 * App-data and data default to the same folder, so bundled zips and extracted content share it
 * unless set apart. Assets are ordinary files under the app-data root, and the connection check
 * always succeeds. Logging and the new-file hook do nothing, and scale and channel are fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace EvsaVex.Core.Mobile
{
    public class DeviceHelperBasic : IDeviceHelper
    {
        private readonly string _dataRoot;
        private readonly string _userRoot;
        private readonly string _appDataRoot;

        /// <summary>
        /// The data and app-data folders must exist or the constructor throws; only the user folder
        /// is created when missing.
        /// </summary>
        public DeviceHelperBasic(string appDataRoot, string dataRoot = null, string userRoot = null)
        {
            _appDataRoot = appDataRoot ?? Path.Combine(Environment.CurrentDirectory, "consoleRunnerData");
            _dataRoot = dataRoot ?? Path.Combine(Environment.CurrentDirectory, "consoleRunnerData");
            _userRoot = userRoot ?? Path.Combine(Environment.CurrentDirectory, "consoleRunnerUserdata");

            if (!Directory.Exists(_dataRoot))
            {
                throw new Exception("Data root folder '" + _dataRoot + "' was not found.");
            }

            if (!Directory.Exists(_appDataRoot))
            {
                throw new Exception("AppData root folder '" + _appDataRoot + "' was not found.");
            }

            if (!Directory.Exists(_userRoot))
            {
                Directory.CreateDirectory(_userRoot);
            }
        }

        public string DataFolderPath => _dataRoot;

        public string UserFolderPath => _userRoot;
        public int Scale => 2;
        public string Channel => "dev";

        public HttpClient GetHttpClient()
        {
            return new HttpClient();
        }

        public bool HasAsset(string assetPath)
        {
            return File.Exists(Path.Combine(_appDataRoot, assetPath));
        }

        public bool HasInternetConnection()
        {
            return true;
        }

        public void LogEvent(string text, Dictionary<string, string> properties = null)
        {
        }

        public void LogException(Exception ex, Dictionary<string, string> properties = null)
        {
        }

        public void NewContentFileHook(string fullPath)
        {
        }

        public Stream OpenAsset(string assetPath)
        {
            return File.OpenRead(Path.Combine(_appDataRoot, assetPath));
        }
    }
}
