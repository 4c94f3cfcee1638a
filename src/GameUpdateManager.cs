using ZalreLia.Utilities;

namespace ZalreLia.GameUpdate
{
    /// <summary>
    /// The plug-in's public entry: the class a game calls.
    /// </summary>
    public static class GameUpdateManager
    {
        public delegate void OnGameUpdateDataReceived(AppStoreData data);

        /// <summary>
        /// True when the installed build differs from the one saved; the new one is saved then.
        /// </summary>
        internal static bool IsBuildVersionUpdated()
        {
            string buildVersion = DeviceInfoManager.GetBuildVersion();
            if (buildVersion == RGPlayerPref.GetString(GameUpdateController.KEY_BUILD_VERSION, null))
            {
                return false;
            }
            ZalreLiaLogs.Log("Build Version Updated : " + buildVersion);
            Util.putStringInPref(GameUpdateController.KEY_BUILD_VERSION, buildVersion);
            return true;
        }

        /// <summary>
        /// Asks the store for its version; the callback gets the result. Returns the data of the
        /// last saved store page, or null when there is none yet.
        /// </summary>
        public static AppStoreData CheckForGameUpdate(OnGameUpdateDataReceived callback = null, string filePath = null, string data = null)
        {
            return GameUpdateController.CheckForGameUpdate(callback, filePath, data);
        }

        public static bool GetForceUpdateStatus()
        {
            return GameUpdateController.GetForceUpdateStatus();
        }

        /// <summary>
        /// Marks the store version as seen, so later checks report no change for it.
        /// </summary>
        public static void UpdateVersionChangeState()
        {
            GameUpdateController.UpdateVersionChangeState();
        }

        public static void OpenAppStore()
        {
            GameUpdateController.OpenAppStore();
        }
    }
}
