/*
 * Turns a response dictionary into a snapshot of update status. It reads a nested plugin-settings
 * dictionary and a nested game-settings dictionary, compares the installed build version with a
 * reported store version, decides whether a forced update applies, and keeps a what's-new text.
 * The results are exposed through read-only properties. All of the work runs from the constructor
 * in a fixed order: version comparison, force-flag evaluation, a second comparison, a check
 * against a saved version preference, the what's-new read, and a preference save. The two nested
 * dictionaries are static, so they are shared across instances and replaced by every construction
 * that gets non-null input.
 */
using ZalreLia.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

namespace ZalreLia.GameUpdate
{
    [System.Serializable]
    public class AppStoreData
    {
        /// <summary>
        /// Keys of the two nested sections inside the top-level response.
        /// </summary>
        private const string PLUGIN_SETTING_KEY = "pluginSetting";
        private const string GAME_SETTING_KEY = "gameSettings";

        /// <summary>
        /// The version keys name both response entries and the preference entries written in
        /// CheckBuildVersionUpdate. The force-update key is read from game settings and the
        /// track-id key from plugin settings.
        /// </summary>
        internal const string CURRENT_VERSION_KEY = "currentVersion";
        internal const string APPSTORE_VERSION_KEY = "version";
        internal const string FORCE_UPDATE_STATUS_KEY = "isForceUpdate";
        internal const string APPSTORE_TRACK_ID_KEY = "trackId";
        private const string WHATS_NEW_KEY = "whatsNew";

        /// <summary>
        /// Build version that is uploaded on App Store
        /// </summary>
        private string appStoreBuildVersion;

        /// <summary>
        /// Current version / Build version that is installed on device
        /// </summary>
        private string currentBuildVersion;

        /// <summary>
        /// Track ID of App that is assigned to game on App Store
        /// </summary>
        private string trackId;



        //==============================================//
        //          Internal Referencing Variables      //
        //==============================================//
        internal bool isVersionChanged;
        /// <summary>
        /// True only when the server flag parses as true and the installed and store versions
        /// differ.
        /// </summary>
        private bool isForceUpdateEnable;
        private string whatsNewString;

        //==============================================//
        //          Variables From Dictionary (JSON)    //
        //==============================================//

        private static Dictionary<string, object> pluginSettingDictionary;
        /// <summary>
        /// Static storage, so a newer construction changes what every instance would see here.
        /// </summary>
        private static Dictionary<string, object> gameSettingDictionary;

        /// <summary>
        /// Failures during parsing are caught inside, so construction itself does not throw. Fields
        /// that were not reached keep their defaults: null strings and false bools.
        /// </summary>
        public AppStoreData(Dictionary<string, object> appStoreMetaInfoDicationary)
        {
            PrepareDataFromResponseDictionary(appStoreMetaInfoDicationary);
        }

        private void PrepareDataFromResponseDictionary(Dictionary<string, object> appStoreMetaInfoDicationary) 
        {
            try
            {
                // On null input only a log entry is written and every field stays at its default.
                if (appStoreMetaInfoDicationary != null)
                {
                    // Starting from empty dictionaries lets the ContainsKey checks below run when
                    // a section key is absent.
                    pluginSettingDictionary = new Dictionary<string, object>();
                    gameSettingDictionary = new Dictionary<string, object>();

                    if (appStoreMetaInfoDicationary.ContainsKey(PLUGIN_SETTING_KEY))
                    {
                        ZalreLiaLogs.Log("Plugin Setting Dict Found !! ");
                        // If the value is not a Dictionary<string, object>, the as cast yields
                        // null, the later ContainsKey throws, and the catch below ends processing.
                        pluginSettingDictionary = appStoreMetaInfoDicationary[PLUGIN_SETTING_KEY] as Dictionary<string, object>;
                    }

                    if (appStoreMetaInfoDicationary.ContainsKey(GAME_SETTING_KEY))
                    {
                        ZalreLiaLogs.Log("Game Setting Dict Found !! ");
                        gameSettingDictionary = appStoreMetaInfoDicationary[GAME_SETTING_KEY] as Dictionary<string, object>;
                    }

                    // A missing track id becomes an empty string, not null.
                    if (pluginSettingDictionary.ContainsKey(AppStoreData.APPSTORE_TRACK_ID_KEY))
                    {
                        trackId = pluginSettingDictionary[AppStoreData.APPSTORE_TRACK_ID_KEY].ToString();
                    }
                    else 
                    {
                        trackId = "";
                    }


                    // Besides returning the comparison, this call sets isVersionChanged and writes
                    // both versions to preferences.
                    bool IsDifferentVersion = CheckBuildVersionUpdate(appStoreMetaInfoDicationary);

                    if (gameSettingDictionary.ContainsKey(AppStoreData.FORCE_UPDATE_STATUS_KEY))
                    {
                        // Boolean.Parse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace. Any other text throws FormatException, which the
                        // catch below handles.
                        bool isUpdateForce = System.Boolean.Parse(gameSettingDictionary[AppStoreData.FORCE_UPDATE_STATUS_KEY].ToString());

                        ZalreLiaLogs.Log("Force Update Server Status : " + isUpdateForce);
                        // Example: a flag of "true" with an installed "1.2.0" and a store "1.3.0"
                        // gives true. The same flag with both versions at "1.3.0" gives false.
                        if (isUpdateForce)
                        {
                            if (IsDifferentVersion)
                            {
                                isForceUpdateEnable = true;
                            }
                            else
                            {
                                isForceUpdateEnable = false;
                            }
                        }
                        else 
                        {
                            isForceUpdateEnable = false;
                        }
                    }
                    else {
                        ZalreLiaLogs.Log(" Force Update Key Not Found In Response !!");
                        isForceUpdateEnable = false;
                    }

                    ZalreLiaLogs.Log("Force Update Status Saved : " + isForceUpdateEnable);

                    // Recomputes isVersionChanged from the same input, so the preference check
                    // below starts from the raw comparison result.
                    CheckBuildVersionUpdate(appStoreMetaInfoDicationary);
                    CheckVersionChangeFromPref();

                    PrepareWhatsNewList(gameSettingDictionary);

                    // Persists the preference strings written during the comparisons.
                    RGPlayerPref.Save();
                }
                else
                {
                    ZalreLiaLogs.Log("Empty Dictionary to Create Json");
                }
            }
            catch (Exception e)
            {
                // Outside debug builds the exception is swallowed with no log.
                if (Debug.isDebugBuild) {
                    ZalreLiaLogs.Log(" Error in create AppStoreData Object : " + e.Message);
                }
            }
        }

        /// <summary>
        /// If the key is absent, whatsNewString keeps its previous value, which is null on a new
        /// instance.
        /// </summary>
        private void PrepareWhatsNewList(Dictionary<string, object> gameSettingDictionary)
        {
            if (gameSettingDictionary.ContainsKey(AppStoreData.WHATS_NEW_KEY))
            {
                whatsNewString = gameSettingDictionary[AppStoreData.WHATS_NEW_KEY].ToString();
            }
        }

        /// <summary>
        /// Only spaces and tabs are trimmed from the store version, and Equals compares exactly and
        /// case-sensitively. Example: " 1.4 " trims to "1.4" and matches an installed "1.4", giving
        /// false. "1.4" against "1.4.0" gives true. A missing store version becomes "", which
        /// differs from any non-empty installed version.
        /// </summary>
        private bool CheckBuildVersionUpdate(Dictionary<string, object> appStoreMetaInfoDicationary)
        {
            currentBuildVersion = DeviceInfoManager.GetBuildVersion();

            if (appStoreMetaInfoDicationary.ContainsKey(AppStoreData.APPSTORE_VERSION_KEY))
            {
                appStoreBuildVersion = appStoreMetaInfoDicationary[AppStoreData.APPSTORE_VERSION_KEY].ToString();
                appStoreBuildVersion = appStoreBuildVersion.Trim(' ', '\t');
            }
            else {
                appStoreBuildVersion = "";
            }

            ZalreLiaLogs.Log("Current Build Version : " + currentBuildVersion);
            ZalreLiaLogs.Log("App Store Build Version : " + appStoreBuildVersion);

            // Both strings are stored under the same key names used in the response.
            Util.putStringInPref(AppStoreData.APPSTORE_VERSION_KEY, appStoreBuildVersion);
            Util.putStringInPref(AppStoreData.CURRENT_VERSION_KEY, currentBuildVersion);

            if (currentBuildVersion.Equals(appStoreBuildVersion))
            {
                ZalreLiaLogs.Log("Same Version !!");
                isVersionChanged = false;
            }
            else
            {
                ZalreLiaLogs.Log("Different Version !!");
                isVersionChanged = true;
            }

            return isVersionChanged;
        }

        /// <summary>
        /// Can only clear the flag, never set it. When the saved version equals the store version,
        /// the flag becomes false whatever the installed version is. Example: saved "2.0", store
        /// "2.0", installed "1.9" gives false. A missing preference reads as "0.0.0".
        /// </summary>
        private void CheckVersionChangeFromPref() {
            string savedVersion = RGPlayerPref.GetString("GameUpdate_SavedVersion", "0.0.0");

            if (!savedVersion.Equals(AppStoreBuildVersion))
            {
                if (isVersionChanged == true)
                {
                    isVersionChanged = true;
                }
                else {
                    isVersionChanged = false;
                }
            }
            else {
                isVersionChanged = false;
            }
        }

        /// <summary>
        /// Builds a response with empty versions, a "false" force flag, and empty track id and
        /// what's-new text, then runs it through the normal constructor. Because of that,
        /// preferences are still written and saved, and force update always comes out false.
        /// </summary>
        internal static AppStoreData GetDefaultAppStoreData() {

            var dictionary = new Dictionary<string, object>();
            dictionary.Add(CURRENT_VERSION_KEY, "");
            dictionary.Add(APPSTORE_VERSION_KEY, "");

            var gameSettings = new Dictionary<string, object>();
            gameSettings.Add(FORCE_UPDATE_STATUS_KEY, "false");
            gameSettings.Add(WHATS_NEW_KEY, "");
            dictionary.Add(GAME_SETTING_KEY, gameSettings);

            var pluginSettings = new Dictionary<string, object>();
            pluginSettings.Add(APPSTORE_TRACK_ID_KEY, "");
            dictionary.Add(PLUGIN_SETTING_KEY, pluginSettings);

            return new AppStoreData(dictionary);
        }

        /// <summary>
        /// Builds a one-line summary of every derived value, logs it and returns it.
        /// </summary>
        public string Print() {
            string stringResult = " AppStoreBuildVersion : " + appStoreBuildVersion + " , CurrentBuildVersion : " + currentBuildVersion + " , TrackId : " + trackId + " , WhatsNew : " + whatsNewString + " , IsForceUpdateEnable : " + isForceUpdateEnable + " , IsVersionChanged : " + isVersionChanged;
            ZalreLiaLogs.Log(stringResult);
            return stringResult;
        }

        /// <summary>
        /// Returns appstore version
        /// </summary>
        public string AppStoreBuildVersion
        {
            get { return appStoreBuildVersion; }
        }

        /// <summary>
        /// Returns current version of App in Device
        /// </summary>
        public string CurrentBuildVersion
        {
            get { return currentBuildVersion; }
        }

        /// <summary>
        /// returns Track Id of App for tmp game
        /// </summary>
        public string TrackId
        {
            get { return trackId; }
        }

        /// <summary>
        /// returns if Force/Optional Update is selected
        /// </summary>
        public bool IsForceUpdateEnable
        {
            get { return isForceUpdateEnable; }
        }

        /// <summary>
        /// Returns if version is changed from Appstore
        /// </summary>
        public bool IsAppStoreVersionChanged
        {
            // Reports the value after the saved-version check, not the raw comparison from
            // CheckBuildVersionUpdate.
            get { return isVersionChanged; }
        }

        /// <summary>
        /// Return Whats new string, that will display changes of new build
        /// </summary>
        public string WhatsNew {
            // Null when the game settings carried no what's-new entry.
            get { return whatsNewString; }
        }
    }
}
