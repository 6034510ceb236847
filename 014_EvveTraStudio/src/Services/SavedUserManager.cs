using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace EvveTra.Studio.Services
{
    /// <summary>
    /// The last signed-in user, kept in the user folder so that the Studio can be used for a few
    /// starts without the authorisation service (offline use).
    /// </summary>
    public class SavedUserManager
    {
        private readonly IStorageAdapter _storageAdapter;
        private readonly IStoragePaths _storagePaths;

        public SavedUserManager(IStorageAdapter storageAdapter, IStoragePaths storagePaths)
        {
            _storageAdapter = storageAdapter;
            _storagePaths = storagePaths;
        }

        private string FilePath => Path.Combine(_storagePaths.UserFolderPath, "saveduser.json");

        /// <summary>
        /// The saved user; an empty one when none is saved.
        /// </summary>
        public UserInfo GetUserInfo()
        {
            if (!_storageAdapter.FileExists(FilePath))
            {
                return new UserInfo();
            }

            return JsonConvert.DeserializeObject<UserInfo>(Encoding.UTF8.GetString(_storageAdapter.ReadAllBytes(FilePath))) ?? new UserInfo();
        }

        public void SaveUserInfo(UserInfo userInfo)
        {
            _storageAdapter.SaveFile(FilePath, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(userInfo, Formatting.Indented)), true);
        }
    }

    public class UserInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool HasValidLicense { get; set; }
        public int RemainingOfflineUsages { get; set; }
        public DateTime? LastOnlineSignIn { get; set; }
    }
}
