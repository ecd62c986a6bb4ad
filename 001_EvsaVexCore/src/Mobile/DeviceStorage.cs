/*
 * Stores save games, progress lists, the save list and user settings as JSON under the user
 * folder, and loads story and scene JSON from the data folder. Most paths get the current language
 * inserted before the extension, so "slot1.json" becomes "slot1.en.json". Writes always target the
 * localized name, while reads may fall back to the plain name: always for story and scenes, and
 * only in Danish ("da") for user saves. That Danish fallback is why clearing in Danish removes
 * both names. Subclasses supply the language and the purchase check.
 */
using EvsaVex.Core.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvsaVex.Core.Mobile
{
    public abstract class DeviceStorage
    {
        protected string DataPath { get; set; }
        protected string UserDataPath { get; set; }

        public DeviceStorage(string dataPath, string userDataPath)
        {
            DataPath = dataPath;
            UserDataPath = userDataPath;
        }

        public virtual void SaveGame(string name, SaveGame save)
        {
            var saveGamePath = GetLocalizedPath(Path.Combine(UserDataPath, name + ".json"), fallback: false);
            SaveDataToJson(save, saveGamePath);
        }

        public virtual SaveGame LoadGame(string name)
        {
            // In Danish a save without a language suffix is loaded when no "name.da.json" exists;
            // other languages read only their localized file.
            var saveGamePath = GetLocalizedPath(Path.Combine(UserDataPath, name + ".json"), fallback: GetCurrentLanguage() == "da");
            if (File.Exists(saveGamePath))
            {
                return LoadDataFromJson<SaveGame>(saveGamePath);
            }
            return null;
        }

        public virtual bool HasSaveGame(string name, string languageOverride = null)
        {
            var language = languageOverride ?? GetCurrentLanguage();
            // languageOverride lets callers check saves of a language other than the current one,
            // under the same Danish fallback rule.
            var saveGamePath = GetLocalizedPath(Path.Combine(UserDataPath, name + ".json"), language: language, fallback: language == "da");
            return (File.Exists(saveGamePath));
        }

        public virtual void ClearSave(string name)
        {
            var saveGamePath = GetLocalizedPath(Path.Combine(UserDataPath, name + ".json"), fallback: false);
            if (File.Exists(saveGamePath))
            {
                File.Delete(saveGamePath);
            }
            var progressPath = GetLocalizedPath(Path.Combine(UserDataPath, name + "-progress.json"), fallback: false);
            if (File.Exists(progressPath))
            {
                File.Delete(progressPath);
            }

            // Also clears the plain-named copies that Danish reads fall back to, so a cleared save
            // cannot reappear through the fallback.
            if (GetCurrentLanguage() == "da")
            {
                var fallbackSaveGamePath = GetLocalizedPath(Path.Combine(UserDataPath, name + ".json"), fallback: true);
                if (File.Exists(fallbackSaveGamePath))
                {
                    File.Delete(fallbackSaveGamePath);
                }
                var fallbackProgressPath = GetLocalizedPath(Path.Combine(UserDataPath, name + "-progress.json"), fallback: true);
                if (File.Exists(fallbackProgressPath))
                {
                    File.Delete(fallbackProgressPath);
                }
            }
        }

        public virtual List<SaveGameReference> GetSaveGameList()
        {
            // An absent list reads as empty rather than failing.
            var saveListPath = GetLocalizedPath(Path.Combine(UserDataPath, "__savelist.json"), fallback: GetCurrentLanguage() == "da");
            if (!File.Exists(saveListPath))
            {
                return new List<SaveGameReference>();
            }
            SaveGameReference[] saveGames = LoadDataFromJson<SaveGameReference[]>(saveListPath);

            return saveGames.ToList();
        }

        public virtual void StoreSaveGameList(List<SaveGameReference> saves)
        {
            var saveListPath = GetLocalizedPath(Path.Combine(UserDataPath, "__savelist.json"), fallback: false);
            SaveDataToJson(saves.ToArray(), saveListPath);
        }

        public virtual void ClearSaveGameList()
        {
            var saveListPath = GetLocalizedPath(Path.Combine(UserDataPath, "__savelist.json"), fallback: false);
            if (File.Exists(saveListPath))
            {
                File.Delete(saveListPath);
            }

            if (GetCurrentLanguage() == "da")
            {
                var fallbackSaveListPath = GetLocalizedPath(Path.Combine(UserDataPath, "__savelist.json"), fallback: true);
                if (File.Exists(fallbackSaveListPath))
                {
                    File.Delete(fallbackSaveListPath);
                }
            }
        }

        public virtual Story LoadStory()
        {
            // fallback defaults to true, so a language without its own story file loads the plain
            // story.json.
            return LoadDataFromJson<Story>(GetLocalizedPath(Path.Combine(DataPath, "story.json")));
        }

        public virtual Scene LoadScene(string id)
        {
            // Scenes live in a folder per id, so id "s1" loads "s1/scene-s1.en.json" or, when that
            // is missing, "s1/scene-s1.json".
            return LoadDataFromJson<Scene>(GetLocalizedPath(Path.Combine(DataPath, id + "/scene-" + id + ".json")));
        }

        public virtual UserSettings LoadUserSettings()
        {
            // Settings are not localized. A missing file is created with defaults and saved at
            // once, and a TextSize of 0 read from disk becomes 3.
            var userSettingsPath = Path.Combine(UserDataPath, "settings.json");
            if (!File.Exists(userSettingsPath))
            {
                var newSettings = new UserSettings();
                SaveUserSettings(newSettings);
                return newSettings;

            }
            var settings = LoadDataFromJson<UserSettings>(userSettingsPath);
            if (settings.TextSize == 0)
            {
                settings.TextSize = 3;
            }
            return settings;
        }

        public virtual void SaveUserSettings(UserSettings userSettings)
        {
            var userSettingsPath = Path.Combine(UserDataPath, "settings.json");
            SaveDataToJson(userSettings, userSettingsPath);
        }

        public virtual string[] LoadProgress(string name)
        {
            var progressPath = GetLocalizedPath(Path.Combine(UserDataPath, name + "-progress.json"), fallback: GetCurrentLanguage() == "da");
            if (File.Exists(progressPath))
            {
                return LoadDataFromJson<string[]>(progressPath);
            }
            return new string[] { };
        }

        public virtual void SaveProgress(string name, string[] progress)
        {
            var progressPath = GetLocalizedPath(Path.Combine(UserDataPath, name + "-progress.json"), fallback: false);
            SaveDataToJson(progress, progressPath);

        }

        public abstract bool HasPurchasedContent(string packName);

        protected static void SaveDataToJson<T>(T obj, string path)
        {
            // Creates the target folder first, then replaces any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            using var sw = File.CreateText(path);
            // $type names and $id/$ref references are written so polymorphic members and shared
            // objects come back as they were; the loader needs the same TypeNameHandling to use
            // them.
            var serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.All,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            };
            serializer.Serialize(sw, obj);
            sw.Flush();
        }

        protected static T LoadDataFromJson<T>(string path)
        {
            using var sr = File.OpenText(path);
            using var reader = new JsonTextReader(sr);
            var serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.All,
            };
            // Parse errors are printed and rethrown, so callers still see the failure.
            try
            {
                return serializer.Deserialize<T>(reader);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        protected abstract string GetCurrentLanguage();

        /// <summary>
        /// Inserts the language before the extension via Path.ChangeExtension. With fallback off,
        /// the localized path is returned even if absent, which is what writers need. With fallback
        /// on, the plain path is returned only when the localized file is missing.
        /// </summary>
        private string GetLocalizedPath(string path, string language = null, bool fallback = true)
        {
            language = language ?? GetCurrentLanguage();
            var languageExt = language + Path.GetExtension(path);
            var localizedPath = Path.ChangeExtension(path, languageExt);

            if (!fallback || File.Exists(localizedPath))
            {
                return localizedPath;
            }

            return path;
        }
    }
}
