/*
 * Extends the core DeviceStorage with three things: a list of purchased pack names kept as
 * packs.json in the user data folder, bitmap loading from the data folder, and the current
 * language from the app's settings. Each check, add or delete reads the whole list from disk,
 * changes it and writes it back; nothing is cached between calls.
 */
using Android.App;
using Android.Graphics;
using EvsaVex.Core.Mobile;
using System.Collections.Generic;
using System.IO;

namespace Draravik.AndroidApp.Shared
{
    public class DeviceStorageAndroid : DeviceStorage
    {
        public DeviceStorageAndroid(string dataFolderPath, string userDataFolderPath) : base(dataFolderPath, userDataFolderPath)
        {
        }

        public override bool HasPurchasedContent(string packName)
        {
            // Reading the list creates packs.json with an empty list if it is missing, so even a
            // first check writes the file.
            return GetPackList().Contains(packName);
        }

        public void SetPurchasedContent(string packName)
        {
            var packs = GetPackList();
            // A name already in the list is not added again, so the list holds no duplicates.
            if (!packs.Contains(packName))
                packs.Add(packName);
            SavePackList(packs);
        }

        public void DeletePurchasedContent(string packName)
        {
            var packs = GetPackList();
            // Remove drops only the first match, which is enough because adding never creates
            // duplicates.
            if (packs.Contains(packName))
                packs.Remove(packName);
            SavePackList(packs);
        }

        private List<string> GetPackList()
        {
            // The file lives in the user data folder, not the content data folder that LoadImage
            // reads from.
            var completedFilesPath = Path.Combine(UserDataPath, $"packs.json");

            List<string> packs;
            if (!File.Exists(completedFilesPath))
            {
                packs = new List<string>();
                SaveDataToJson(packs, completedFilesPath);
            }
            else
            {
                packs = LoadDataFromJson<List<string>>(completedFilesPath);
            }

            return packs;
        }

        private void SavePackList(List<string> packs)
        {
            var completedFilesPath = Path.Combine(UserDataPath, $"packs.json");
            SaveDataToJson(packs, completedFilesPath);
        }

        public Bitmap LoadImage(string imageUrl)
        {
            // A missing file gives null instead of being handed to the decoder.
            if(!File.Exists(Path.Combine(this.DataPath, imageUrl)))
            {
                return null;
            }

            return BitmapFactory.DecodeFile(Path.Combine(this.DataPath, imageUrl));
        }

        protected override string GetCurrentLanguage()
        {
            // The application object must be the app's Global class for this cast to work.
            return ((Global)Application.Context).UserSettings.Language;
        }
    }
}
